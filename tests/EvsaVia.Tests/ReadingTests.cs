/*
 * Tests the reading flow of the posts page, the post page and the home page. The store is either
 * built by hand or downloaded through the app's refresh, and it is always assigned to App.RssStore
 * inside OnUI before any view model is loaded. Each posts view model is prepared in a fixed order:
 * InitItemCollection builds the tabs, LoadTitle picks the page's scope and Load chooses the tab.
 * The effects of commands are then read back from the post summaries themselves, from
 * App.NavigationService.Navigations and from TaskLog.Shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVia.Model;
using EvsaVia.Views;
using Microsoft.Phone.Tasks;
using Xunit;

namespace EvsaVia.Tests
{
    public class ReadingTests : ProgramTest
    {
        public ReadingTests(ProgramFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Builds a parsed summary whose Guid and Title are both the given title, published
        /// hoursAgo before now, in one feed and one category. With hoursAgo set to 30, a post falls
        /// in the one-day group rather than today's.
        /// </summary>
        static ItemSummary Post(string title, double hoursAgo, string feed, string category)
        {
            return new ItemSummary { Id = Guid.NewGuid(), Guid = title, Title = title, PubDate = DateTime.Now.AddHours(-hoursAgo), RssFeedName = feed, Categories = new[] { category }, Parsed = true };
        }

        /// <summary>
        /// A checked store of two feeds: A (1 hour, Local) and B (30 hours, Culture) in Feed 1,
        /// C (2 hours, Local) in Feed 2.
        /// </summary>
        RssStore TwoFeeds()
        {
            // Two feed addresses are configured, but the posts below are put into the store
            // directly, so no download happens.
            UseFeeds(new Uri("http://test.example/1.rss"), new Uri("http://test.example/2.rss"));
            var store = new RssStore { Version = "4", LastCheck = DateTime.Now };
            var first = new ItemStore { Name = "Feed 1", LastCheck = DateTime.Now };
            first.Items.AddRange(new[] { Post("A", 1, "Feed 1", "Local"), Post("B", 30, "Feed 1", "Culture") });
            var second = new ItemStore { Name = "Feed 2", LastCheck = DateTime.Now };
            second.Items.Add(Post("C", 2, "Feed 2", "Local"));
            store.ItemStores.Add(first);
            store.ItemStores.Add(second);
            // Assigned on the UI thread, like every other call these tests make into the app.
            OnUI(() => App.RssStore = store);
            return store;
        }

        /// <summary>
        /// Flattens each day group into "KEY: title,title", so one array compare checks the group
        /// labels, the order of the groups and the order of the rows together. For example, today's
        /// group with A and C becomes "TODAY: A,C".
        /// </summary>
        static string[] Titles(IEnumerable<Grouping<string, PostRow>> groups)
        {
            return groups.Select(g => g.Key + ": " + string.Join(",", g.Select(r => r.Item1.Title))).ToArray();
        }

        [Fact]
        public void ThePostsPageListsTabsUnderDayLabelsAndMarksPosts()
        {
            var store = TwoFeeds();
            var a = store.ItemStores[0].Items[0];
            var b = store.ItemStores[0].Items[1];
            // An empty page state, so nothing is restored from an earlier visit.
            var vm = new PostsViewModel { State = new Dictionary<string, object>() };
            OnUI(() =>
            {
                vm.InitItemCollection();
                vm.LoadTitle();
                vm.Load("all");
            });

            // Group labels are upper case. The label for 30 hours is the elapsed-day text
            // formatted with 1.
            var today = Resx.Instance.Today.ToUpper();
            var yesterday = string.Format(Resx.Instance.Ellapsed_Day, 1).ToUpper();
            // The three fixed tabs come first, then one tab per item store in store order.
            Assert.Equal(new[] { Resx.Instance.Title_AllPosts, vm.UnreadString, vm.FavoritesString, "Feed 1", "Feed 2" }, vm.ItemsCollection.Select(p => p.Title));
            // Posts from both feeds merge into one list, newest first: A (1 hour) and C (2 hours)
            // fall under today, and B (30 hours) under yesterday.
            Assert.Equal(new[] { today + ": A,C", yesterday + ": B" }, Titles(vm.All));
            // Nothing has been read yet, so the unread tab equals the all tab.
            Assert.Equal(Titles(vm.All), Titles(vm.UnRead));
            Assert.Empty(vm.Favorites);
            // Index 3 is the first feed tab and holds only that feed's posts.
            Assert.Equal(new[] { today + ": A", yesterday + ": B" }, Titles(vm.ItemsCollection[3].Collection));
            Assert.Equal(new[] { today + ": C" }, Titles(vm.ItemsCollection[4].Collection));
            Assert.True(vm.ItemsCollection[0].IsCurrent);

            OnUI(() =>
            {
                // All[0][0] is the first row of today's group, A. All[1][0] is the first row of
                // yesterday's group, B.
                vm.MarkAsRead.Execute(vm.All[0][0]);
                vm.SetAsFavorite.Execute(vm.All[1][0]);
            });
            // The command changes the summary object in the store, not a copy.
            Assert.True(a.IsRead);
            // Only A leaves the unread list, and today's group keeps C.
            Assert.Equal(new[] { today + ": C", yesterday + ": B" }, Titles(vm.UnRead));
            Assert.Equal(new[] { yesterday + ": B" }, Titles(vm.Favorites));

            // With a null parameter, the command marks every remaining post read and empties the
            // unread tab.
            OnUI(() => vm.MarkAllAsRead.Execute(null));
            Assert.Empty(vm.UnRead);
            Assert.True(b.IsRead);

            OnUI(() => vm.ViewPost.Execute(a));
            var navigation = App.NavigationService.Navigations.Single();
            Assert.Equal("/Views/PostDetail.xaml", navigation.Key.OriginalString);
            // The navigation carries a tuple: the post to show, the list to step through, and the
            // tab's action.
            var parameters = (Tuple<ItemSummary, ItemSummary[], string, string, string>)navigation.Value;
            Assert.Same(a, parameters.Item1);
            // The list handed over is the all tab flattened in display order, so A, C, B rather
            // than store order.
            Assert.Equal(new[] { "A", "C", "B" }, parameters.Item2.Select(i => i.Title));
            Assert.Equal("all", parameters.Item3);
        }

        [Fact]
        public void NewPostsJoinTheOpenPostsPageWithoutFeedTabsWhenFeedsAreHidden()
        {
            // A one-post feed is served by the fixture, and the store starts empty.
            UseFeeds(Fixture.Serve("later.rss", Rss(RssItem("Later", DateTime.Now))));
            Configuration.Instance.DisplayFeeds = false;
            var store = new RssStore { Version = "4", LastCheck = DateTime.Now };
            OnUI(() => App.RssStore = store);
            var vm = new PostsViewModel { State = new Dictionary<string, object>() };
            OnUI(() =>
            {
                vm.InitItemCollection();
                vm.LoadTitle();
                vm.Load("all");
            });

            // A real refresh downloads the feed, and the wait holds until the store has the one
            // post.
            OnUI(() => App.DownloadManager.Refresh());
            WaitUntilOffline(store, 1);
            // The open page takes in the new post on its own. The wait is needed because this
            // happens after the refresh returns.
            WaitFor(() => vm.All.Any());

            Assert.Equal(new[] { Resx.Instance.Today.ToUpper() + ": Later" }, Titles(vm.All));
            // With feeds hidden, no feed tab is added, so only the three fixed tabs remain.
            Assert.Equal(3, vm.ItemsCollection.Count);
        }

        [Fact]
        public void ThePostPageReadsThePostStepsThroughTheListAndOpensLinks()
        {
            // Downloads the default feed and waits until five posts are stored.
            var store = Refresh(5);
            var items = store.ItemStores[0].Items.ToArray();
            var vm = new PostDetailViewModel { State = new Dictionary<string, object>() };
            // Opens the second post with the whole list, so that Next and Previous can step
            // through it.
            OnUI(() => vm.Load(items[1], items, "all", null, null));
            // Loading is asynchronous, and opening a post marks it read.
            WaitFor(() => vm.SelectedItem != null && items[1].IsRead);

            Assert.Equal(1, vm.SelectedIndex);
            Assert.Same(items[1], vm.SelectedItemSummary);
            // The post's HTML points its pictures at local item files through tmpsrc attributes.
            Assert.Contains("tmpsrc='/items/", vm.Content);
            // A neighbouring post is not marked read until it is shown.
            Assert.False(items[0].IsRead);

            var picture = vm.SelectedItem.Attachments.Single();
            // Preselects the popup answer for the picture click. The finally block clears it so
            // that later popups are not answered.
            NExtensions.Phone.Controls.NotificationBox.Choice = Resx.Instance.PostDetail_ViewImage;
            try
            {
                // Browser messages take the form "kind|payload". An img message carries the
                // clicked markup, whose src is the attachment's local path.
                OnUI(() => vm.BrowserClick("img|<a href='http://news.example/full.png'><img src='" + picture.HtmlPath + "'/></a>"));
            }
            finally
            {
                NExtensions.Phone.Controls.NotificationBox.Choice = null;
            }
            var shown = App.NavigationService.Navigations.Single();
            Assert.Equal("/Views/PictoView/PictoView.xaml", shown.Key.OriginalString);
            // The picture viewer receives the attachments and an index.
            Assert.Equal(new[] { picture }, ((Tuple<Attachment[], int>)shown.Value).Item1);

            OnUI(() => vm.Next.Execute(null));
            WaitFor(() => vm.SelectedIndex == 2 && items[2].IsRead);
            // On the last post, Next can no longer execute.
            Assert.False(vm.Next.CanExecute(null));
            OnUI(() => vm.Previous.Execute(null));
            WaitFor(() => vm.SelectedIndex == 1);
            OnUI(() => vm.Previous.Execute(null));
            // Each step loads the full item. Checking the Id shows that the first post's content
            // was actually loaded, not only the index.
            WaitFor(() => vm.SelectedIndex == 0 && vm.SelectedItem.Id == items[0].Id);
            Assert.False(vm.Previous.CanExecute(null));

            OnUI(() => vm.SwitchIsFavorite.Execute(null));
            Assert.True(items[0].IsFavorite);

            OnUI(() =>
            {
                // A link under /youtube/ navigates to the video page with the id as a query. Any
                // other link opens a browser task.
                vm.BrowserClick("link|/youtube/dQw4demo01");
                vm.BrowserClick("link|http://news.example/more");
            });
            Assert.Equal("/Views/Video/Video.xaml?youtubeid=dQw4demo01", App.NavigationService.Navigations.Last().Key.OriginalString);
            // The browser task is shown asynchronously, so the test waits for it.
            WaitFor(() => TaskLog.Shown.OfType<WebBrowserTask>().Any(t => t.URL == "http://news.example/more"));
        }

        [Fact]
        public void TheHomePageLeadsToThePostsTweetsAndSettings()
        {
            TwoFeeds();
            var vm = new MainViewModel();
            OnUI(() =>
            {
                vm.Load(true);
                vm.ShowPosts.Execute("notread");
                vm.ShowCategory.Execute("Local");
                // A space in a feed name is escaped to %20 in the page query.
                vm.ShowFeed.Execute("Feed 1");
                vm.ShowTweets.Execute(null);
                vm.ShowSettings.Execute(null);
            });

            Assert.Equal(new[] { "/Views/Posts.xaml?action=notread", "/Views/Posts.xaml?category=Local", "/Views/Posts.xaml?rssFeed=Feed%201", "/Views/Tweets/Tweets.xaml", "/Views/Settings/Settings.xaml" },
                App.NavigationService.Navigations.Select(n => n.Key.OriginalString));
            // The unread label counts all three hand-built posts, formatted as "(3)".
            Assert.Equal(string.Format(Resx.Instance.Main_Menu_NotRead, "(3)"), vm.UnreadString);
        }
    }
}
