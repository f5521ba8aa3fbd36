// Stand-in for the Silverlight Media Framework (the video player is not rebuilt): the player's
// events, the playlist item and the play states that the video page follows.
using System;

namespace Microsoft.SilverlightMediaFramework.Plugins.Primitives
{
    public enum MediaPluginState
    {
        Closed,
        Opening,
        Buffering,
        Playing,
        Paused,
        Stopped,
        Individualizing,
        AcquiringLicense,
        ClipPlaying
    }
}

namespace Microsoft.SilverlightMediaFramework.Core
{
    using Microsoft.SilverlightMediaFramework.Plugins.Primitives;

    public class CustomEventArgs<T> : EventArgs
    {
        public CustomEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }

    /// <summary>
    /// The player plays nothing here, so it raises none of its events.
    /// </summary>
    public class SMFPlayer
    {
        public event EventHandler<CustomEventArgs<MediaPluginState>> PlayStateChanged;
        public event EventHandler MediaOpened;
        public event EventHandler<CustomEventArgs<Exception>> MediaFailed;
    }
}

namespace Microsoft.SilverlightMediaFramework.Core.Media
{
    public class PlaylistItem
    {
        public Uri MediaSource { get; set; }
    }
}
