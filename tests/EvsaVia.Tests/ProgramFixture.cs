using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using EvsaVia;
using EvsaVia.Model;
using PhoneHost;
using Xunit;

namespace EvsaVia.Tests
{
    [CollectionDefinition("Program", DisableParallelization = true)]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }

    /// <summary>
    /// Starts the program once, as the start does, with the remote servers served by a copy of
    /// the web stand-in's data on this machine.
    /// </summary>
    public sealed class ProgramFixture : IDisposable
    {
        public ProgramFixture()
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "EvsaVia.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            WebData = Path.Combine(Path.GetTempPath(), "evsavia-web-" + Guid.NewGuid().ToString("N"));
            Copy(Path.Combine(root, "stubs", "WebStandIn", "data"), WebData);
            Server = new WebStandIn.Server(WebData) { Log = null };
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Server.Start(0));

            // The stats read what an earlier run left in the store.
            ProgramTest.ClearStore();
            Phone.Start(Path.Combine(root, "stubs", "PhoneHost", "example-configuration.xml"));
            Example = Configuration.Instance;
        }

        /// <summary>
        /// The configuration read from the package at start.
        /// </summary>
        public Configuration Example { get; private set; }

        public WebStandIn.Server Server { get; private set; }

        /// <summary>
        /// Serves a file at http://test.example/NAME.
        /// </summary>
        public Uri Serve(string name, string content)
        {
            var path = Path.Combine(WebData, "test.example", name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return new Uri("http://test.example/" + name);
        }

        public string WebData { get; private set; }

        public void Dispose()
        {
            Server.Dispose();
            Directory.Delete(WebData, true);
            ProgramTest.ClearStore();
        }

        static void Copy(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            foreach (var directory in Directory.GetDirectories(source))
                Copy(directory, Path.Combine(target, Path.GetFileName(directory)));
        }
    }

    /// <summary>
    /// Each test starts from an empty store, no running downloads, the example configuration and
    /// fresh settings.
    /// </summary>
    [Collection("Program")]
    public abstract class ProgramTest : IDisposable
    {
        protected ProgramTest(ProgramFixture fixture)
        {
            Fixture = fixture;
            Reset();
        }

        protected static ApplicationViewModel App
        {
            get { return Phone.AppViewModel; }
        }

        protected ProgramFixture Fixture { get; private set; }

        public void Dispose()
        {
            Reset();
        }

        /// <param name="keepAssets">Keeps the post page assets that the start wrote.</param>
        public static void ClearStore(bool keepAssets = false)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                Clear(store, "", keepAssets ? "Assets" : null);
        }

        protected static void OnUI(Action action)
        {
            Phone.OnUIThread(action);
        }

        /// <summary>
        /// Waits until the condition holds, with the UI thread's queue run through each time.
        /// </summary>
        protected static void WaitFor(Func<bool> condition, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var holds = false;
                OnUI(() => holds = condition());
                if (holds)
                    return;
                Assert.True(DateTime.UtcNow < until, "timed out waiting");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// The example configuration with other feeds.
        /// </summary>
        protected void UseFeeds(params Uri[] feeds)
        {
            var example = Fixture.Example;
            Configuration.Instance = new Configuration
            {
                AppId = example.AppId,
                Title = example.Title,
                DisplayFeeds = true,
                Refresh = example.Refresh,
                TwitterRefresh = example.TwitterRefresh,
                StatsErrorUrl = example.StatsErrorUrl,
                RssFeeds = feeds.Select((f, i) => new RssFeed { FeedUri = f, Name = "Feed " + (i + 1), Rank = i + 1 }).ToArray()
            };
        }

        protected static string Rss(params string[] items)
        {
            return "<rss version='2.0'><channel>" + string.Concat(items) + "</channel></rss>";
        }

        protected static string RssItem(string title, DateTime date, string category = null, string description = "text")
        {
            return "<item><title>" + title + "</title><guid>" + title + "</guid><pubDate>" + date.ToUniversalTime().ToString("r")
                + "</pubDate>" + (category == null ? "" : "<category>" + category + "</category>")
                + "<description>" + description + "</description></item>";
        }

        protected static string[] TakeMessages()
        {
            lock (MessageBox.Shown)
            {
                var shown = MessageBox.Shown.ToArray();
                MessageBox.Shown.Clear();
                return shown;
            }
        }

        /// <summary>
        /// Fetches the configured feeds into a new store through the download manager, as a
        /// launch does, and waits until the posts and their pictures are in.
        /// </summary>
        protected static RssStore Refresh(int expectedPosts)
        {
            var store = new RssStore { Version = "4" };
            OnUI(() => App.RssStore = store);
            WaitUntilOffline(store, expectedPosts);
            return store;
        }

        /// <summary>
        /// Waits until the store holds the posts and each one is offline with its pictures.
        /// </summary>
        protected static void WaitUntilOffline(RssStore store, int expectedPosts)
        {
            WaitFor(() => store.ItemStores.Sum(s => s.Items.Count) == expectedPosts && !App.DownloadManager.IsRefreshingFeed
                && store.ItemStores.SelectMany(s => s.Items).All(i => i.Parsed && i.RemainingDownloads == 0) && !App.DownloadManager.IsDownloadingFiles);
        }

        void Reset()
        {
            // The timers stop and the running refresh ends before the stores go.
            OnUI(() => App.DownloadManager.StopTimer());
            Thread.Sleep(100);
            WaitFor(() => !App.DownloadManager.IsRefreshingFeed && !App.DownloadManager.IsDownloadingFiles);
            OnUI(() =>
            {
                App.RssStore = null;
                App.TweetStore = null;
                App.DownloadManager.ClearQueue();
                App.Settings = new Settings();
                App.NavigationService = new NExtensions.Navigation.NavigationService();
            });
            // View models of earlier tests still listen to the messenger until they are collected.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            Configuration.Instance = Fixture.Example;
            ClearStore(true);
            TakeMessages();
            MessageBox.Answer = MessageBoxResult.OK;
        }

        static void Clear(IsolatedStorageFile store, string folder, string keep = null)
        {
            foreach (var file in store.GetFileNames(folder + "*"))
                store.DeleteFile(folder + file);
            foreach (var directory in store.GetDirectoryNames(folder + "*").Where(d => d != keep))
            {
                Clear(store, folder + directory + "/");
                store.DeleteDirectory(folder + directory);
            }
        }
    }
}
