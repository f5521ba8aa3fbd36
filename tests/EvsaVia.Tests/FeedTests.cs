using System;
using System.Linq;
using System.Text.RegularExpressions;
using EvsaVia.Model;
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

            WaitFor(() => store.ItemStores.Sum(s => s.Items.Count) == 5 && !App.DownloadManager.IsRefreshingFeed);
        }
    }
}
