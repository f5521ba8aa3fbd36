// The start (stand-in for the phone that runs the app): does the phone's part as App.xaml and the
// app manifest declare it. It sets the device theme, serves the app package from a folder with the
// configuration encrypted as the app's packager does, runs the UI thread, creates the IoC lifetime
// service and the application view model, writes the post page assets, records unhandled errors
// and raises Launching and Closing as App.xaml.cs does, and prints what the stores hold.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using EvsaVia;
using EvsaVia.Composition;
using EvsaVia.Core;
using EvsaVia.Model;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Phone
    {
        /// <summary>
        /// The key that Configuration.ReadStream decrypts configuration.xml with.
        /// </summary>
        const string configurationKey = "CONFIG_HASH_KEY_PLACEHOLDER";

        public static ApplicationViewModel AppViewModel { get; private set; }

        /// <summary>
        /// Starts the phone side and the app up to the point where the phone raises Launching.
        /// </summary>
        /// <param name="plainConfiguration">The configuration in plain text, as the packager gets it.</param>
        public static void Start(string plainConfiguration)
        {
            var package = Path.Combine(AppContext.BaseDirectory, "package");
            Directory.CreateDirectory(package);
            var key = CryptoHelper.GetHashKey(configurationKey);
            File.WriteAllBytes(Path.Combine(package, "configuration.xml"), CryptoHelper.Encrypt(key, File.ReadAllBytes(plainConfiguration)));

            var application = new Application(package);
            var accent = Color.FromArgb(0xFF, 0x1B, 0xA1, 0xE2);
            application.Resources.Add("PhoneAccentColor", accent);
            application.Resources.Add("PhoneBackgroundColor", Color.FromArgb(0xFF, 0, 0, 0));
            application.Resources.Add("PhoneForegroundColor", Color.FromArgb(0xFF, 0xFF, 0xFF, 0xFF));
            application.Resources.Add("PhoneAccentBrush", new SolidColorBrush(accent));

            // As App.Application_UnhandledException.
            application.UnhandledException += (sender, e) =>
            {
                AppViewModel.Stats.ErrorTriggered(e.ExceptionObject.ToString());
                AppViewModel.Stats.SaveToStorage();
                AppViewModel.SaveDirtyState();
                e.Handled = true;
            };

            var assembly = typeof(ApplicationViewModel).Assembly.GetName().Name;
            Deployment.Current.EntryPointAssembly = assembly;
            Deployment.Current.Parts.Add(new AssemblyPart { Source = assembly + ".dll" });

            OnUIThread(() =>
            {
                new PhoneApplicationService();
                var ioc = new IoC();
                AppViewModel = new ApplicationViewModel();
                application.Resources.Add("appvm", AppViewModel);
                // As App's constructor: the post page assets get the theme colours.
                Func<string, string> css = key =>
                {
                    var color = (Color)application.Resources[key];
                    return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
                };
                AppViewModel.SaveAssetsToStorage(css("PhoneBackgroundColor"), css("PhoneForegroundColor"), css("PhoneAccentColor"));
                ioc.StartService(new ApplicationServiceContext());
            });
        }

        /// <summary>
        /// As App.Application_Launching.
        /// </summary>
        public static void Launch()
        {
            OnUIThread(() =>
            {
                AppViewModel.Stats.ActionTriggered(Stats.LaunchAction);
                AppViewModel.Stats.SendErrors();
                Configuration.Instance.Ensure();
                AppViewModel.Launching();
            });
        }

        /// <summary>
        /// As App.Application_Closing.
        /// </summary>
        public static void Close()
        {
            OnUIThread(() =>
            {
                AppViewModel.Closing();
                AppViewModel.DownloadManager.StopTimer();
            });
        }

        public static void OnUIThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            done.Task.GetAwaiter().GetResult();
        }

        public static void Print(TextWriter output)
        {
            OnUIThread(() =>
            {
                var rssStore = AppViewModel.RssStore;
                output.WriteLine("Last check: " + (AppViewModel.HasLastCheck ? rssStore.LastCheckString : "never"));
                output.WriteLine("Categories: " + string.Join(", ", rssStore.Categories));
                foreach (var store in rssStore.ItemStores)
                {
                    output.WriteLine("Feed " + store.Name + ": " + store.Items.Count + " posts");
                    foreach (var summary in store.Items)
                    {
                        output.WriteLine("  " + summary.PubDate.ToString("u") + " " + summary.Title
                            + (summary.IsRead ? " [read]" : "") + (summary.IsFavorite ? " [favourite]" : "")
                            + (summary.FirstImage != ItemSummary.DefaultFirstImage ? " first image " + summary.FirstImage : ""));
                        foreach (var attachment in FeedManager.ReadItem(summary).Attachments)
                            output.WriteLine("    " + attachment.Type + " " + attachment.State + " " + attachment.Link + " -> " + attachment.IsolatedStoragePath
                                + (FeedManager.Store.FileExists(attachment.IsolatedStoragePath) ? " (file saved)" : ""));
                    }
                }
                foreach (var collection in AppViewModel.TweetStore.TweetCollections)
                {
                    output.WriteLine("Tweets " + collection.Name + ": " + collection.Tweets.Count);
                    foreach (var tweet in collection.Tweets)
                        output.WriteLine("  " + tweet.Id + " " + tweet.Author + ": " + tweet.Message + (tweet.IsRead ? " [read]" : ""));
                }
            });
        }
    }
}
