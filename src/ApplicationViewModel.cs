/*
 * Application-wide view model for a phone app: it keeps a feed store and a tweet store, drives the
 * imported DownloadManager from them, and persists settings and stores on lifecycle events. The
 * constructor publishes the static Instance, satisfies imports, loads Settings and wires commands,
 * network events and error forwarding. Launching loads both stores asynchronously. Activated
 * reuses the stores found in state, or falls back to Launching when there is no feed store.
 * Closing and Deactivated save settings, a dirty feed store and non-empty tweets. Helper methods
 * open links or email on the UI dispatcher and copy bundled assets into isolated storage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using NExtensions;
using NExtensions.Phone;
using Microsoft.Phone.Shell;
using System.IO;
using System.Windows.Resources;
using System.IO.IsolatedStorage;
using System.Net.NetworkInformation;
using System.ComponentModel.Composition;
using NExtensions.ViewModel;
using NExtensions.Input;
using Microsoft.Phone.Tasks;
using EvsaVia.Composition;
using EvsaVia.ErrorMessaging;
using GalaSoft.MvvmLight.Messaging;
using EvsaVia.Messaging;
using NExtensions.Navigation;
using System.Windows.Media;
using System.Threading.Tasks;

namespace EvsaVia
{
    public class ApplicationViewModel : PhoneViewModel
    {
        /// <summary>
        /// Key shared by CreateFromStorage in the constructor and SaveToStorage in SaveSettings, so
        /// both must keep using this same constant.
        /// </summary>
        private const string settingsKey = "settings";

        private static Color defaultColor = (Color)Application.Current.Resources["PhoneAccentColor"];

        private bool isLightTheme;
        private NavigationService navigationService;

        private WeakErrorListener errorListener;


        public ApplicationViewModel()
        {
            // Inside the designer the constructor stops here, so Instance, the imports, Settings
            // and both commands stay null.
            if (System.ComponentModel.DesignerProperties.IsInDesignTool)
                return;

            Instance = this;
            // Imports must be satisfied before anything assigns RssStore or TweetStore, because
            // their setters call DownloadManager.
            IoC.SatisfyImports(this);

            Settings = ApplicationSettings.CreateFromStorage<Settings>(settingsKey);

            BrowseTo = new Command<string>(DoBrowseTo);
            EmailTo = new Command<string>(DoEmailTo);

            var clr = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            // The theme counts as light only when all three channels of the background are
            // nonzero. White (255,255,255) gives true, black (0,0,0) gives false, and any colour
            // with a zero channel is treated as dark.
            IsLightTheme = clr.B != 0 && clr.R != 0 && clr.G != 0;

           

            // IsOnline has no backing field, so this event is what makes bindings and commands
            // re-read it.
            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new NetworkAddressChangedEventHandler(NetworkChange_NetworkAddressChanged);

            // The listener holds this object only weakly, so its messenger registration does not
            // keep the view model alive.
            errorListener = new WeakErrorListener(this);
        }

        public event EventHandler ItemStoreRead;

        public static ApplicationViewModel Instance { get; private set; }

        public Command<string> BrowseTo { get; private set; }

        [Import]
        public IErrorHandler ErrorHandler { get; set; }

        [Import]
        public DownloadManager DownloadManager { get; set; }

        public Command<string> EmailTo { get; private set; }

        /// <summary>
        /// A DateTime that was never set has year 1, so year &gt; 1 means at least one check has
        /// been recorded.
        /// </summary>
        public bool HasLastCheck { get { return RssStore != null && RssStore.LastCheck.Year > 1; } }
        public bool IsLightTheme
        {
            get { return isLightTheme; }
            set { this.RaiseAndUpdateValueChangedProperty(ref isLightTheme, value, n => n.IsLightTheme); }
        }

        public bool IsOnline { get { return NetworkInterface.GetIsNetworkAvailable(); } }

        public NavigationService NavigationService
        {
            get
            {
                return navigationService;
            }
            set
            {
                this.RaiseAndUpdateValueChangedProperty(ref navigationService, value, n => n.NavigationService);
            }
        }

        public Brush PhoneAccentBrush { get { return Application.Current.Resources["PhoneAccentBrush"] as Brush; } }

        public Model.RssStore RssStore
        {
            get
            {
                // Read through LoadState from the State dictionary rather than a field. Activated
                // relies on a null result to decide whether a full load is needed.
                return this.LoadState(_ => _.RssStore);
            }
            set
            {
                // Assigning the same reference does nothing, so the download manager is not
                // restarted.
                if (RssStore != value)
                {
                    this.SaveState(_ => _.RssStore, value);
                    if (value != null)
                        DownloadManager.Start(value);
                    else
                        DownloadManager.Stop();
                    OnItemStoreRead();
                    this.RaisePropertyChanged(n => n.RssStore);
                    // Each newly assigned store gets its own handler, so HasLastCheck refreshes
                    // whenever that store's LastCheck changes.
                    if (RssStore != null)
                        RssStore.AddChangedHandler(_ => _.LastCheck, () => this.RaisePropertyChanged(n => n.HasLastCheck));
                    this.RaisePropertyChanged(n => n.HasLastCheck);
                }
            }
        }

        public Settings Settings { get; set; }

        [Import]
        public Model.Stats Stats { get; set; }

        public Model.TweetStore TweetStore
        {
            get
            {
                return this.LoadState(_ => _.TweetStore);
            }
            set
            {
                if (TweetStore != value)
                {
                    this.SaveState(_ => _.TweetStore, value);
                    // Unlike RssStore, assigning null here stops nothing in the download manager.
                    if (value != null)
                        DownloadManager.StartTweets(value);
                    this.RaisePropertyChanged(n => n.TweetStore);
                }
            }
        }

        /// <summary>
        /// Assembly.ToString gives the full name, for example "Name, Version=a.b.c.d, Culture=…".
        /// Element 1 is " Version=a.b.c.d", which becomes " Version a.b.c.d" with its leading space
        /// kept.
        /// </summary>
        public string Version { get { return typeof(ApplicationViewModel).Assembly.ToString().Split(',')[1].Replace('=', ' '); } }

        public void Activated()
        {
            // State is refreshed from the current service before RssStore is read, because
            // RssStore is loaded from State.
            State = PhoneApplicationService.Current.State;
            if (RssStore == null)
            {
                // Launching is async void, so Activated returns before the stores are loaded.
                Launching();
                return;
            }
            DownloadManager.Start(RssStore, TweetStore);
        }

        public void ApplySettings(bool removeOldItems = true)
        {
            try
            {
                // Any exception from setting the idle mode is swallowed, so old-item removal and
                // the timer still run.
                PhoneApplicationService.Current.ApplicationIdleDetectionMode = Settings.RunUnderLockScreen ? IdleDetectionMode.Disabled : IdleDetectionMode.Enabled;
            }
            catch { }

            if (RssStore != null)
            {
                // Old items are removed only when a feed store exists and the caller did not pass
                // false. The timer starts in every case.
                if (removeOldItems)
                    DownloadManager.RemoveOldItems();
            }
            DownloadManager.StartTimer();
        }

        public void Closing()
        {
            SaveSettings();
            SaveDirtyState();
            SaveTweets();
        }

        public void Deactivated()
        {
            SaveSettings();
            SaveDirtyState();
            SaveTweets();
        }

        public void DeleteStore()
        {
            // Setting both stores to null first stops downloads and raises ItemStoreRead before
            // the queue and posts are cleared.
            RssStore = null;
            TweetStore = null;
            DownloadManager.ClearQueue();
            // Called with an empty Guid array as the ids argument.
            FeedManager.DeletePostsButIds(new Guid[0]);
            // The new stores restart downloads through the setters, and the two messages then tell
            // listeners to refresh.
            RssStore = new Model.RssStore();
            TweetStore = new Model.TweetStore();
            Messenger.Default.Send<ItemsRefreshedNotification>(new ItemsRefreshedNotification());
            Messenger.Default.Send<TweetsRefreshedNotification>(new TweetsRefreshedNotification());
        }

        public async void Launching()
        {
            State = PhoneApplicationService.Current.State;
            await Load();
            var clr = (Color)Application.Current.Resources["PhoneBackgroundColor"];
            // The theme is recomputed after loading, with the same all-channels-nonzero rule as
            // the constructor.
            IsLightTheme = clr.B != 0 && clr.R != 0 && clr.G != 0;

        }

        public async Task Load()
        {
            var rssStore = await FeedManager.ReadRssStoreAsync();
            // A store of any other version, including a fresh one with no version, is replaced by
            // an empty store of the compatible version.
            if (rssStore.Version != Model.Configuration.ItemStoreCompatibleVersion)
            {
                rssStore = new Model.RssStore();
                rssStore.Version = Model.Configuration.ItemStoreCompatibleVersion;
            }

            // The feed store is assigned, and its downloads started, before the tweet store is
            // read, so feed downloads begin first.
            RssStore = rssStore;
            TweetStore = await TweetsManager.ReadTweetStoreAsync();
        }

        public void SaveDirtyState()
        {
            // The feed store is written only when it reports changes.
            if (RssStore != null && RssStore.IsDirty)
                FeedManager.SaveRssStore(RssStore);
        }

        public void SaveSettings()
        {
            Settings.SaveToStorage(settingsKey);
        }

        public void SaveTweets()
        {
            // A missing store, a null collection list or an empty one skips the write.
            if (TweetStore != null && TweetStore.TweetCollections != null && TweetStore.TweetCollections.Count > 0)
                TweetsManager.SaveTweetStore(TweetStore);
        }

        protected virtual void OnItemStoreRead()
        {
            if (ItemStoreRead != null)
                ItemStoreRead(this, EventArgs.Empty);
        }

        private void DoBrowseTo(string url)
        {

            Action action = () =>
            {
                try
                {
                    // A null or relative url makes this throw. The empty catch then swallows it
                    // and nothing opens.
                    Uri uri = new Uri(url);
                    // The extension comes from the path without the query. For example, a path
                    // ending in clip.MP4 followed by "?x=1" gives ".MP4", which lowers to ".mp4"
                    // and picks the media player. A path with no extension gives "" and falls to
                    // the browser.
                    string extension = Path.GetExtension(uri.LocalPath);
                    switch (extension.ToLower())
                    {
                        // MediaPlayerLauncher supports h264/mpeg4, wmv, and mp3 files
                        case ".h264":
                        case ".avi":
                        case ".wmv":
                        case ".wma":
                        case ".mp3":
                        case ".mp4":
                            // Launch MediaPlayerLauncher to watch video
                            new MediaPlayerLauncher
                            {
                                Controls = MediaPlaybackControls.Pause | MediaPlaybackControls.Stop
                                                | MediaPlaybackControls.Volume | MediaPlaybackControls.Skip,
                                Media = uri
                            }.Show();
                            break;
                        default:
                            // Launch normal web browser
                            new WebBrowserTask { URL = url }.Show();
                            break;
                    }
                }
                catch
                {
                }
            };
            // The launchers are shown on the UI dispatcher, so the command can be executed from
            // any thread.
            action.BeginInvokeOnUIDispatcher();
        }

        private void DoEmailTo(string email)
        {
            Action action = () =>
            {
                try
                {
                    // Any failure to show the composer is swallowed.
                    new EmailComposeTask { To = email }.Show();
                }
                catch
                {
                }
            };
            action.BeginInvokeOnUIDispatcher();
        }

        private void NetworkChange_NetworkAddressChanged(object sender, EventArgs e)
        {
            this.RaisePropertyChanged(_ => _.IsOnline);
            // Commands re-evaluate CanExecute, for example ones that depend on IsOnline.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Text asset copy: the whole resource is read as a string, and each literal placeholder
        /// word is replaced in order (bgColor, then fgColor, then accentColor). The result
        /// overwrites the target in isolated storage. Because the replacements are chained, a
        /// bgColor value that contains the word accentColor is itself replaced later.
        /// </summary>
        private void SaveApplicationStreamToStorage(string source, string target, string bgColor, string fgColor, string accentColor)
        {
            StreamResourceInfo info = Application.GetResourceStream(new Uri(source, UriKind.Relative));
            // A resource that cannot be found is skipped silently.
            if (info == null || info.Stream == null)
                return;

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // For "/Assets/post.js" this gives "/Assets", which is created on first use.
                var directoryName = Path.GetDirectoryName(target);
                if (!storage.DirectoryExists(directoryName))
                    storage.CreateDirectory(directoryName);
                // FileMode.Create truncates any copy left by an earlier run.
                using (var file = storage.OpenFile(target, FileMode.Create, FileAccess.Write))
                using (var sReader = new StreamReader(info.Stream))
                {
                    string content = sReader.ReadToEnd();
                    content = content.Replace("bgColor", bgColor).Replace("fgColor", fgColor).Replace("accentColor", accentColor);
                    var writer = new StreamWriter(file);
                    writer.Write(content);
                    // The writer's buffer is pushed into the file before the file itself is
                    // flushed. Without this the text could stay in the writer.
                    writer.Flush();
                    file.Flush();
                    file.Dispose();
                }
            }

        }

        /// <summary>
        /// Binary asset copy: bytes are copied unchanged with no placeholder substitution, which
        /// suits images.
        /// </summary>
        private void SaveApplicationStreamToStorage(string source, string target)
        {
            StreamResourceInfo info = Application.GetResourceStream(new Uri(source, UriKind.Relative));
            if (info == null || info.Stream == null)
                return;

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                var directoryName = Path.GetDirectoryName(target);
                if (!storage.DirectoryExists(directoryName))
                    storage.CreateDirectory(directoryName);
                using (var file = storage.OpenFile(target, FileMode.Create, FileAccess.Write))
                using (info.Stream)
                {
                    info.Stream.CopyTo(file);
                    file.Flush();
                }
            }

        }

        public void SaveAssetsToStorage(string bgColor, string fgColor, string accentColor)
        {
            // The script, jQuery and HTML assets go through placeholder substitution. Only the PNG
            // is copied byte for byte.
            SaveApplicationStreamToStorage("Assets/post.js", "/Assets/post.js", bgColor, fgColor, accentColor);
            SaveApplicationStreamToStorage("Assets/jquery-1.5.1.min.js", "/Assets/jquery-1.5.1.min.js", bgColor, fgColor, accentColor);
            SaveApplicationStreamToStorage("Assets/ShadowedPlayButton.png", "/Assets/ShadowedPlayButton.png");
            SaveApplicationStreamToStorage("Assets/empty.html", "/Assets/empty.html", bgColor, fgColor, accentColor);
        }

        /// <summary>
        /// Forwards each ErrorNotification to the live view model's ErrorHandler. The first message
        /// received after the view model has been collected unregisters the listener instead.
        /// </summary>
        private class WeakErrorListener
        {
            private WeakReference wr;
            public WeakErrorListener(object o)
            {
                wr = new WeakReference(o);
                Messenger.Default.Register<ErrorNotification>(this, a =>
                {
                    var viewModel = wr.Target as ApplicationViewModel;
                    if (viewModel != null)
                        viewModel.ErrorHandler.HandleError(a);
                    else
                        Messenger.Default.Unregister(this);
                });
            }
        } // WeakErrorListener
    }
}
