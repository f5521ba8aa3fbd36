namespace EvsaVia.Model
  {
  /// <summary>
  /// Format of a feed
  /// </summary>
  public enum ItemFormat
    {
    /// <summary>
    /// None marks a feed whose format is not known yet.
    /// </summary>
    None,
    Rss,
    Atom
    }
  }
