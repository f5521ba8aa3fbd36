namespace EvsaVia.ErrorMessaging
  {
  /// <summary>
  /// Receives error notifications
  /// </summary>
  public interface IErrorHandler
    {
    /// <summary>
    /// Handles the error.
    /// </summary>
    /// <param name="notification">The notification.</param>
    void HandleError (ErrorNotification notification);
    }
  }
