using System;
using System.Linq;
using System.Text.RegularExpressions;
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
            var store = Refresh(5);

            Assert.Equal(new[] { "News", "Blog" }, store.ItemStores.Select(s => s.Name));
            Assert.Equal(3, store.ItemStores[0].Items.Count);
            Assert.Equal(new[] { "Culture", "Local" }, store.ItemStores[0].Categories);
            Assert.Equal(new[] { "culture", "local", "opinion", "tips" }, store.Categories);
            Assert.All(store.ItemStores.SelectMany(s => s.Items), i => Assert.True(i.Parsed));

            var summary = store.ItemStores[0].Items.Single(i => i.Title == "City library opens a photo exhibition");
            var item = FeedManager.ReadItem(summary);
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
            UseFeeds(Fixture.Serve("ages.rss", Rss(RssItem("Recent", DateTime.Now.AddDays(-1)), RssItem("Old", DateTime.Now.AddDays(-5)))));
            var store = Refresh(2);
            var old = store.ItemStores[0].Items.Single(i => i.Title == "Old");
            Assert.True(FeedManager.Store.DirectoryExists(FeedManager.GetStoreFullPath(old)));

            App.Settings.KeepDuration = KeepDuration.Days3;
            OnUI(() => App.ApplySettings());

            Assert.Equal(new[] { "Recent" }, store.ItemStores[0].Items.Select(i => i.Title));
            WaitFor(() => !FeedManager.Store.DirectoryExists(FeedManager.GetStoreFullPath(old)));
        }

        [Fact]
        public void AnUnreachableOrBrokenFeedIsReportedAndTheOthersStillRefresh()
        {
            UseFeeds(new Uri("http://test.example/missing.rss"), Fixture.Serve("broken.rss", "not a feed"), Fixture.Serve("good.rss", Rss(RssItem("Good", DateTime.Now))));

            var store = Refresh(1);

            Assert.Equal(new[] { "Feed 3" }, store.ItemStores.Select(s => s.Name));
            WaitFor(() => MessageBox.Shown.Count == 2);
            Assert.Equal(new[] { Resx.Instance.Error_WrongUrl, Resx.Instance.Error_ParsingFormat }, TakeMessages());
        }

        [Fact]
        public void ASavedStoreReadsBackWithItsItemsAndFlags()
        {
            var store = Refresh(5);
            var news = store.ItemStores[0].Items;
            news[0].IsRead = true;
            news[1].IsFavorite = true;
            store.IsDirty = true;

            OnUI(() => App.Closing());
            OnUI(() => App.RssStore = null);
            OnUI(() => App.Launching());
            WaitFor(() => App.RssStore != null);

            var read = App.RssStore.ItemStores.SelectMany(s => s.Items).ToArray();
            Assert.NotSame(store, App.RssStore);
            Assert.Equal(store.ItemStores.SelectMany(s => s.Items).Select(i => i.Title), read.Select(i => i.Title));
            Assert.Equal(new[] { news[0].Id }, read.Where(i => i.IsRead).Select(i => i.Id));
            Assert.Equal(new[] { news[1].Id }, read.Where(i => i.IsFavorite).Select(i => i.Id));
            Assert.Equal(new[] { "culture", "local", "opinion", "tips" }, App.RssStore.Categories);
        }
    }
}
