namespace EvsaVia.Model
  {
  /// <summary>
  /// Kind of attachment found in a feed item
  /// </summary>
  public enum AttachmentType
    {
    /// <summary>
    /// Kinds of content an item can carry, from images to video links and files.
    /// </summary>
    Image,
    EnclosureImage,
    IgnoredImage,
    Silverlight,
    Youtube,
    VideoLink,
    File,
    Vimeo,
    Facebook
    }
  }
