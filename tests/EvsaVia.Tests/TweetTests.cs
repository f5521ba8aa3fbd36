/*
 * Tests tweet refreshing and the tweets page against the fixture's web server. Each test installs
 * a TweetStore on the app through OnUI, then drives downloads or the view model and checks the
 * resulting collections. The refresh test appends to the server's tweets.txt and captures the
 * server log. It restores both in finally so other tests see the original data.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaVia.Model;
using EvsaVia.Views.Tweets;
using Xunit;

namespace EvsaVia.Tests
{
    public class TweetTests : ProgramTest
    {
        public TweetTests(ProgramFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Resets LastCheck, starts downloads on the UI thread, then blocks until exactly two
        /// collections together hold expected tweets and none is still refreshing.
        /// </summary>
        static TweetStore RefreshTweets(TweetStore store, int expected)
        {
            store.LastCheck = default(DateTime);
            OnUI(() => App.DownloadManager.StartTweets(store));
            WaitFor(() => store.TweetCollections.Count == 2 && store.TweetCollections.Sum(c => c.Tweets.Count) == expected && !store.TweetCollections.Any(c => c.IsRefreshing));
            return store;
        }

        [Fact]
        public async Task TimelineAndHashtagRefreshAskOnlyForNewerTweetsAndKeepReadFlags()
        {
            var tweets = Path.Combine(Fixture.WebData, "tweets.txt");
            var original = File.ReadAllText(tweets);
            var log = new StringWriter();
            Fixture.Server.Log = TextWriter.Synchronized(log);
            try
            {
                var store = new TweetStore();
                OnUI(() => App.TweetStore = store);
                RefreshTweets(store, 4);
                Assert.Equal(new[] { "evsavia", "#evsavia" }, store.TweetCollections.Select(c => c.Name));
                Assert.Equal(new[] { "180000000000000105", "180000000000000103" }, store.TweetCollections[0].Tweets.Select(t => t.Id));
                Assert.Equal(new[] { "evsavia", "anna_berg" }, store.TweetCollections[1].Tweets.Select(t => t.Author));
                // Marks the older timeline tweet 180000000000000103 as read, so the later checks
                // can show that the flag survives both a refresh and a save.
                store.TweetCollections[0].Tweets[1].IsRead = true;

                // Adds one tweet, id 180000000000000106, that appears in both the timeline and the
                // hashtag results, so the total goes from 4 to 6.
                File.AppendAllText(tweets, "evsavia|EvsaVia News|180000000000000106|1|http://news.example/images/photo.png|Newest #evsavia\n");
                RefreshTweets(store, 6);

                // The timeline and search requests must both send the newest id already held,
                // 180000000000000105, as since_id.
                Assert.Contains("screen_name=evsavia&since_id=180000000000000105", log.ToString());
                Assert.Contains("since_id=180000000000000105", log.ToString().Split('\n').Single(l => l.Contains("search.atom") && l.Contains("since_id")));
                Assert.Equal(new[] { "180000000000000106", "180000000000000105", "180000000000000103" }, store.TweetCollections[0].Tweets.Select(t => t.Id));
                // The new tweet and 105 are unread, and only 103 keeps its read flag.
                Assert.Equal(new[] { false, false, true }, store.TweetCollections[0].Tweets.Select(t => t.IsRead));

                // Closing saves the store, and reading it back confirms the counts and the read
                // flag were persisted.
                OnUI(() => App.Closing());
                var saved = await TweetsManager.ReadTweetStoreAsync();
                Assert.Equal(new[] { 3, 3 }, saved.TweetCollections.Select(c => c.Tweets.Count));
                Assert.True(saved.TweetCollections[0].Tweets[2].IsRead);
            }
            finally
            {
                Fixture.Server.Log = null;
                File.WriteAllText(tweets, original);
            }
        }

        [Fact]
        public void TheTweetsPageOpensOnTheFirstTabWithUnreadTweetsAndMarksItRead()
        {
            var store = new TweetStore();
            foreach (var name in new[] { "evsavia", "#evsavia" })
            {
                var collection = new TweetCollection { Name = name };
                // The first tweet is read in both collections, and the second is read only in
                // "evsavia", so "#evsavia" at index 1 is the first tab with unread tweets.
                collection.Tweets.AddRange(new[] { new Tweet { Id = name + "1", IsRead = true }, new Tweet { Id = name + "2", IsRead = name == "evsavia" } });
                store.TweetCollections.Add(collection);
            }
            store.LastCheck = DateTime.UtcNow;
            OnUI(() => App.TweetStore = store);

            var viewModel = new TweetsViewModel();
            Assert.Equal(new[] { "evsavia", "#evsavia" }, viewModel.TweetStore.TweetCollections.Select(c => c.Name));
            viewModel.Load();
            Assert.Equal(1, viewModel.PivotIndex);
            Assert.Same(store, viewModel.TweetStore);

            viewModel.MarkCurrentAsRead();
            // Every tweet ends up read because the only unread one was on the current tab.
            Assert.All(store.TweetCollections.SelectMany(c => c.Tweets), t => Assert.True(t.IsRead));
        }
    }
}
