using System.Collections.Concurrent;
using System.IO.IsolatedStorage;
using ProtoBuf;

namespace EvsaVia.Model
  {
  /// <summary>
  /// Image download state used with isolated storage to know we shouldn't try to download it, or we
  /// have already downloaded or had an error
  /// </summary>
  public enum AttachmentDownloadState
    {
    /// <summary>
    /// Not already downloaded
    /// </summary>
    ToDownload,
    /// <summary>
    /// Already downloaded
    /// </summary>
    Downloaded,
    /// <summary>
    /// Download failed, so no further attempt is made.
    /// </summary>
    Error,
    /// <summary>
    /// Skipped on purpose, never downloaded.
    /// </summary>
    Ignore,
    /// <summary>
    /// Video link that we shouldn't claim to be downloaded or error
    /// </summary>
    Link
    }
  }
