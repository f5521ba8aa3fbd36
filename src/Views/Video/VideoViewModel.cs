/*
 * Resolves a video id from one of three providers into a playable URI, exposes it as Source and as
 * a one-item Playlist, and keeps IsLoading and Message in line with the player's events. Each Load
 * method sets IsLoading, records Provider and checks that the app is online. It then calls the
 * provider's Decrypt, with SelectSource as the success callback and VideoParsingFailed as the
 * failure callback. SelectSource takes the entry with the smallest key. The Player setter moves
 * the event subscriptions from the old player to the new one, and those events then update
 * IsLoading and Message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.SilverlightMediaFramework.Core;
using Microsoft.SilverlightMediaFramework.Core.Media;
using NExtensions.Collections.ObjectModel;
using NExtensions.ViewModel;

namespace EvsaVia.Views.Video
{
    public class VideoViewModel : NotifyingObject
    {
        bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                if (isLoading != value)
                {
                    isLoading = value;
                    this.RaisePropertyChanged(n => n.IsLoading);
                }
            }
        }

        string message;
        public string Message
        {
            get { return message; }
            set
            {
                if (message != value)
                {
                    message = value;
                    this.RaisePropertyChanged(n => n.Message);
                }
            }
        }

        SMFPlayer player;
        public SMFPlayer Player
        {
            get { return player; }
            set
            {
                if (player != value)
                {
                    // Unsubscribing from the old player stops its events from changing this
                    // model's state.
                    if (player != null)
                    {
                        player.PlayStateChanged -= player_PlayStateChanged;
                        player.MediaOpened -= player_MediaOpened;
                        player.MediaFailed -= player_MediaFailed;
                    }
                    player = value;
                    // Subscribes to the new player's state, open and failure events.
                    PlayerChanged();
                }
            }
        }

        /// <summary>
        /// Builds a new single-item collection around Source on every read, so each get returns a
        /// different instance.
        /// </summary>
        public ObservableCollection<PlaylistItem> Playlist
        {
            get 
            {
                var item = new PlaylistItem();
                item.MediaSource = source;
                var playlist = new ObservableCollection<PlaylistItem>();
                playlist.Add(item);

                return playlist; 
            }
        }

        VideoProvider provider;
        public VideoProvider Provider
        {
            get { return provider; }
            set
            {
                if (provider != value)
                {
                    provider = value;
                    this.RaisePropertyChanged(n => n.Provider);
                }
            }
        }

        Uri source;
        public Uri Source
        {
            get { return source; }
            set
            {
                if (source != value)
                {
                    source = value;
                    this.RaisePropertyChanged(n => n.Source);
                    // Playlist is derived from source, so its change is raised too, and bindings
                    // read it again.
                    this.RaisePropertyChanged(n => n.Playlist);
                }
            }
        }

        public void LoadDailymotion(string id)
        {
            // IsLoading is set before the connectivity check and cleared again when offline, with
            // only Message set.
            IsLoading = true;
            // Provider is set before the connectivity check, so it is recorded even when offline.
            Provider = VideoProvider.Dailymotion;

            if (!ApplicationViewModel.Instance.IsOnline)
            {
                IsLoading = false;
                Message = Resx.Instance.Video_NoConnection;
                return;
            }

            // Decrypt reports the result through the callbacks; IsLoading stays true until
            // SelectSource, VideoParsingFailed or a player event changes it.
            DailymotionDecrypter.Decrypt(id,
                uris => { SelectSource(uris); },
                VideoParsingFailed);
        }

        public void LoadVimeo(string id)
        {
            IsLoading = true;
            Provider = VideoProvider.Vimeo;

            if (!ApplicationViewModel.Instance.IsOnline)
            {
                IsLoading = false;
                Message = Resx.Instance.Video_NoConnection;
                return;
            }

            VimeoDecrypter.Decrypt(id,
                uris => { SelectSource(uris); },
                VideoParsingFailed);
        }

        public void LoadYoutube(string id)
        {
            IsLoading = true;
            Provider = VideoProvider.Youtube;

            if (!ApplicationViewModel.Instance.IsOnline)
            {
                IsLoading = false;
                Message = Resx.Instance.Video_NoConnection;
                return;
            }

            YoutubeDecrypter.Decrypt(id, 
                uris => { SelectSource(uris); },
                VideoParsingFailed);
        }

        /// <summary>
        /// Sets Source directly, skipping IsLoading, Provider and the connectivity check.
        /// UriKind.Absolute makes a relative string throw UriFormatException.
        /// </summary>
        internal void LoadDirectUrl(string s)
        {
            Source = new Uri(s, UriKind.Absolute);
        }

        #region Private methods

        #region Player

        private void PlayerChanged()
        {
            player.PlayStateChanged += new EventHandler<CustomEventArgs<Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState>>(player_PlayStateChanged);
            player.MediaOpened += new EventHandler(player_MediaOpened);
            player.MediaFailed += new EventHandler<CustomEventArgs<Exception>>(player_MediaFailed);
        }

        private void player_MediaFailed(object sender, CustomEventArgs<Exception> e)
        {
            IsLoading = false;

            // An Ethernet interface type selects the Video_ZuneConnected text. Any other type
            // shows the Video_MediaFailed text.
            if (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                Message = Resx.Instance.Video_ZuneConnected;
            else
                Message = Resx.Instance.Video_MediaFailed;
        }

        private void player_MediaOpened(object sender, EventArgs e)
        {
            // Clears any message left by an earlier failure once media opens.
            IsLoading = false;
            Message = string.Empty;
        }


        private void player_PlayStateChanged(object sender, CustomEventArgs<Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState> e)
        {
            // States not listed here leave IsLoading unchanged.
            switch (e.Value)
            {
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Opening:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Buffering:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Individualizing:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.AcquiringLicense:
                    IsLoading = true;
                    break;

                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Closed:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Playing:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Paused:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.Stopped:
                case Microsoft.SilverlightMediaFramework.Plugins.Primitives.MediaPluginState.ClipPlaying:
                    IsLoading = false;
                    break;
            }
        }

        #endregion


        private void SelectSource(Dictionary<int, Uri> uris)
        {
            // Connectivity is checked again when results arrive. With no interface, loading ends
            // with only Message set, and Source stays as it was.
            if (NetworkInterface.NetworkInterfaceType == NetworkInterfaceType.None)
            {
                IsLoading = false;
                Message = Resx.Instance.Video_NoConnection;
                return;
            }

            // The pair with the lowest key wins: keys {18, 22, 34} select the URI under 18. An
            // empty dictionary makes First throw InvalidOperationException.
            var pair = uris.OrderBy(d => d.Key).First();
            Source = pair.Value;
        }

        /// <summary>
        /// The exception detail is not used; only a fixed parsing-failed text is shown.
        /// </summary>
        private void VideoParsingFailed(Exception e)
        {
            IsLoading = false;
            Message = Resx.Instance.Video_ParsingFailed;
        }

        #endregion

    }
}
