namespace EvsaVia.Model
  {
  /// <summary>
  /// Override for the theme
  /// </summary>
  public enum ThemeOverride
    {
    /// <summary>
    /// None keeps the phone's own theme, while Dark and Light force one.
    /// </summary>
    None,
    Dark,
    Light
    }
  }
