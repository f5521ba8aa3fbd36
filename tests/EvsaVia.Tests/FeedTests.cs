/*
 * Runs the whole refresh through App.DownloadManager. Assigning App.RssStore on the UI thread
 * starts the fetch of the configured feeds. The tests then wait until the posts are parsed and
 * their pictures stored, and check the store, the isolated-storage files and the message boxes
 * shown. To hold a request open, a test points WebRequest.DefaultWebProxy at a TcpListener that
 * never accepts and restores the old proxy in finally. Dropping the listener then makes the held
 * request fail. Error reports are read in order from MessageBox.Shown through TakeMessages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using EvsaVia.Model;
using System.Windows;
using EvsaVia.Views;
using Xunit;

namespace EvsaVia.Tests
{
    public class FeedTests : ProgramTest
    {
        public FeedTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void RefreshFetchesBothFeedsAndMakesThePostsOffline()
        {
            // The example configuration's two feeds give five posts in all, three of them in News.
            var store = Refresh(5);

            Assert.Equal(new[] { "News", "Blog" }, store.ItemStores.Select(s => s.Name));
            Assert.Equal(3, store.ItemStores[0].Items.Count);
            Assert.Equal(new[] { "Culture", "Local" }, store.ItemStores[0].Categories);
            // The store-wide list is lower-cased and alphabetical, and spans both feeds.
            Assert.Equal(new[] { "culture", "local", "opinion", "tips" }, store.Categories);
            Assert.All(store.ItemStores.SelectMany(s => s.Items), i => Assert.True(i.Parsed));

            var summary = store.ItemStores[0].Items.Single(i => i.Title == "City library opens a photo exhibition");
            var item = FeedManager.ReadItem(summary);
            // The offline HTML carries the picture's local path in a tmpsrc attribute. It must
            // match the attachment's HtmlPath, and the stored file must be the summary's first
            // image.
            var tmpsrc = Regex.Match(item.OfflineDescription, "tmpsrc='(?<path>[^']*)'").Groups["path"].Value;
            var attachment = item.Attachments.Single();
            Assert.Equal(attachment.HtmlPath, tmpsrc);
            Assert.True(FeedManager.Store.FileExists(attachment.IsolatedStoragePath));
            Assert.Equal(attachment.IsolatedStoragePath, summary.FirstImage);
            Assert.Equal(0, summary.RemainingDownloads);
        }

        [Fact]
        public void ManualRefreshFetchesAtOnce()
        {
            // With LastCheck at now, assigning the store leaves it empty, as the next assert
            // shows, so only the command can fetch the posts.
            var store = new RssStore { LastCheck = DateTime.Now };
            OnUI(() => App.RssStore = store);
            Assert.Empty(store.ItemStores);

            var posts = new PostsViewModel();
            posts.Refresh.Execute(null);

            WaitUntilOffline(store, 5);
        }
    
        [Fact]
        public void OldPostsAreRemovedWithTheirFoldersWhenSettingsApply()
        {
            // One post a day old and one five days old; the three-day keep setting applied below
            // removes only the second.
            UseFeeds(Fixture.Serve("ages.rss", Rss(RssItem("Recent", DateTime.Now.AddDays(-1)), RssItem("Old", DateTime.Now.AddDays(-5)))));
            var store = Refresh(2);
            var old = store.ItemStores[0].Items.Single(i => i.Title == "Old");
            // Each post has its own folder in the store, and that folder goes with the post.
            Assert.True(FeedManager.Store.DirectoryExists(FeedManager.GetStoreFullPath(old)));

            App.Settings.KeepDuration = KeepDuration.Days3;
            OnUI(() => App.ApplySettings());

            // The list is trimmed as soon as ApplySettings returns. The folder is only awaited,
            // since its deletion can end later.
            Assert.Equal(new[] { "Recent" }, store.ItemStores[0].Items.Select(i => i.Title));
            WaitFor(() => !FeedManager.Store.DirectoryExists(FeedManager.GetStoreFullPath(old)));
        }

        [Fact]
        public void ATickDuringARefreshLeavesItRunning()
        {
            UseFeeds(new Uri("http://test.example/slow.rss"));
            // A proxy that answers nothing holds the refresh on its feed.
            var held = new TcpListener(IPAddress.Loopback, 0);
            held.Start();
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)held.LocalEndpoint).Port);
            try
            {
                OnUI(() => App.RssStore = new RssStore { Version = "4" });
                // Pending turns true once the refresh has connected, so the refresh is surely
                // running before the tick.
                WaitFor(() => held.Pending());
                OnUI(() => App.DownloadManager.Refresh());
                Thread.Sleep(1000);
                // One second after the tick the first refresh is still running; the tick neither
                // ended nor replaced it.
                Assert.True(App.DownloadManager.IsRefreshingFeed);
            }
            finally
            {
                // Restoring the proxy and stopping the listener closes the held connection, so the
                // refresh fails and reports one wrong-URL error.
                WebRequest.DefaultWebProxy = proxy;
                held.Stop();
            }
            WaitFor(() => MessageBox.Shown.Count == 1);
            Assert.Equal(new[] { Resx.Instance.Error_WrongUrl }, TakeMessages());
        }

        [Fact]
        public async Task APictureCancelledByATimerRestartIsDownloadedAfterwards()
        {
            UseFeeds(new Uri("http://test.example/1.rss"));
            // The description holds one escaped img tag, so the summary has one picture still to
            // download.
            var summary = (await FeedManager.ParseStreamAsync(new MemoryStream(Encoding.UTF8.GetBytes(
                Rss(RssItem("Held", DateTime.Now, description: "&lt;img src='http://news.example/images/photo.png'/&gt;"))))))[0].Item2;
            // The store already holds the post and both LastCheck values are now, so the request
            // held at the listener is the picture's.
            var store = new RssStore { Version = "4", LastCheck = DateTime.Now };
            store.ItemStores.Add(new ItemStore { Name = "Feed 1", LastCheck = DateTime.Now });
            store.ItemStores[0].Items.Add(summary);
            var held = new TcpListener(IPAddress.Loopback, 0);
            held.Start();
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)held.LocalEndpoint).Port);
            try
            {
                OnUI(() => App.RssStore = store);
                WaitFor(() => held.Pending());
                OnUI(() =>
                {
                    // Stopping the timer cancels the held download. The proxy is restored before
                    // the restart, so the download that follows reaches the server.
                    App.DownloadManager.StopTimer();
                    WebRequest.DefaultWebProxy = proxy;
                    App.DownloadManager.StartTimer();
                });
                WaitUntilOffline(store, 1);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                held.Stop();
            }
            // The picture cancelled earlier must now be a file in the store.
            Assert.True(FeedManager.Store.FileExists(FeedManager.ReadItem(summary).Attachments.Single().IsolatedStoragePath));
        }

        [Fact]
        public void AnUnreachableOrBrokenFeedIsReportedAndTheOthersStillRefresh()
        {
            // An unreachable address, a file that is not a feed and a valid feed, named Feed 1 to
            // Feed 3 in this order by UseFeeds.
            UseFeeds(new Uri("http://test.example/missing.rss"), Fixture.Serve("broken.rss", "not a feed"), Fixture.Serve("good.rss", Rss(RssItem("Good", DateTime.Now))));

            var store = Refresh(1);

            // The failing feeds add no item store, and the valid one still refreshes.
            Assert.Equal(new[] { "Feed 3" }, store.ItemStores.Select(s => s.Name));
            WaitFor(() => MessageBox.Shown.Count == 2);
            // One message for each failing feed, in feed order: the unreachable one first, then
            // the broken one.
            Assert.Equal(new[] { Resx.Instance.Error_WrongUrl, Resx.Instance.Error_ParsingFormat }, TakeMessages());
        }

        [Fact]
        public void ASavedStoreReadsBackWithItsItemsAndFlags()
        {
            var store = Refresh(5);
            var news = store.ItemStores[0].Items;
            news[0].IsRead = true;
            news[1].IsFavorite = true;
            // The flags are changed and the store is marked dirty, so Closing has changes to
            // write.
            store.IsDirty = true;

            // Closing saves the store, null drops the copy in memory, and Launching reads it back
            // from storage asynchronously, hence the wait.
            OnUI(() => App.Closing());
            OnUI(() => App.RssStore = null);
            OnUI(() => App.Launching());
            WaitFor(() => App.RssStore != null);

            var read = App.RssStore.ItemStores.SelectMany(s => s.Items).ToArray();
            // A different instance proves the store was read back and not kept in memory.
            Assert.NotSame(store, App.RssStore);
            Assert.Equal(store.ItemStores.SelectMany(s => s.Items).Select(i => i.Title), read.Select(i => i.Title));
            Assert.Equal(new[] { news[0].Id }, read.Where(i => i.IsRead).Select(i => i.Id));
            Assert.Equal(new[] { news[1].Id }, read.Where(i => i.IsFavorite).Select(i => i.Id));
            Assert.Equal(new[] { "culture", "local", "opinion", "tips" }, App.RssStore.Categories);
        }
    }
}
