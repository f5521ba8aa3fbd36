namespace EvsaVia
  {
  /// <summary>
  /// Define how much to keep in the db
  /// </summary>
  public enum KeepDuration
    {
    /// <summary>
    /// Keep forever
    /// </summary>
    Always = -1,
    /// <summary>
    /// Fresh
    /// </summary>
    None,
    /// <summary>
    /// Older then 3 days
    /// </summary>
    Days3,
    /// <summary>
    /// Older then 7 days
    /// </summary>
    Days7,
    /// <summary>
    /// Older then 2 weeks
    /// </summary>
    Weeks2,
    /// <summary>
    /// Older then 1 month
    /// </summary>
    Month1
    }
  }
