namespace EvsaVia.ErrorMessaging
  {
  /// <summary>
  /// Kind of error reported to the error handler
  /// </summary>
  public enum ErrorType
    {
    /// <summary>
    /// The feed could not be parsed
    /// </summary>
    ParsingError,
    /// <summary>
    /// The feed url could not be reached
    /// </summary>
    UrlError
    }
  }
