/*
 * Checks the display rules behind the app. These are the converters that turn elapsed times, keep
 * durations and HTML into text, the rewriting of a post's HTML for offline reading, the picture
 * header check, and hashtag parsing. Two more tests cover the category filter on the posts and
 * post pages, and merging a second download into the store. Tests that change shared Configuration
 * values restore them in a finally block.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using EvsaVia.Converters;
using EvsaVia.Model;
using EvsaVia.Views;
using Xunit;

namespace EvsaVia.Tests
{
    public class RulesTests : ProgramTest
    {
        public RulesTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ElapsedTimeLabelsFollowTheirThresholds()
        {
            var converter = new EllapsedTimeConverter();
            // Converts a span to its label, using the current culture.
            Func<TimeSpan, object> label = span => converter.Convert(span, typeof(string), null, CultureInfo.CurrentCulture);
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_LessThanAMinute, 30), label(TimeSpan.FromSeconds(30)));
            // Counts are whole units rounded down. For example, 90 seconds reads as 1 minute, 90
            // minutes as 1 hour, 100 days as 3 months and 800 days as 2 years.
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Minute, 1), label(TimeSpan.FromSeconds(90)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Minutes, 10), label(TimeSpan.FromMinutes(10)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Hour, 1), label(TimeSpan.FromMinutes(90)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Hours, 5), label(TimeSpan.FromHours(5)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Day, 1), label(TimeSpan.FromHours(30)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Days, 3), label(TimeSpan.FromDays(3)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Week, 1), label(TimeSpan.FromDays(10)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Weeks, 2), label(TimeSpan.FromDays(20)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Month, 1), label(TimeSpan.FromDays(45)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Months, 3), label(TimeSpan.FromDays(100)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Year, 1), label(TimeSpan.FromDays(400)));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Years, 2), label(TimeSpan.FromDays(800)));
            // A default DateTime and a value that is not a time both give an empty label.
            Assert.Equal("", converter.Convert(default(DateTime), typeof(string), null, CultureInfo.CurrentCulture));
            Assert.Equal("", converter.Convert("now", typeof(string), null, CultureInfo.CurrentCulture));

            // The day converter accepts a DateTime, measured from now, or a span. Anything under a
            // day becomes the upper-case today text, and anything longer becomes the upper-cased
            // elapsed label.
            var day = new EllapsedTimeConverterDay();
            Assert.Equal(Resx.Instance.Today.ToUpper(), day.Convert(DateTime.Now.AddHours(-23), typeof(string), null, CultureInfo.CurrentCulture));
            Assert.Equal(string.Format(Resx.Instance.Ellapsed_Days, 3).ToUpper(), day.Convert(TimeSpan.FromDays(3), typeof(string), null, CultureInfo.CurrentCulture));
        }

        [Fact]
        public void KeepDurationsAndHtmlAreShownAsText()
        {
            var keep = new KeepDayConverter();
            Assert.Equal(new[] { Resx.Instance.Keep3Days, Resx.Instance.Keep7Days, Resx.Instance.Keep2Weeks, Resx.Instance.Keep1Month, Resx.Instance.KeepAlways, Resx.Instance.KeepNone },
                new[] { KeepDuration.Days3, KeepDuration.Days7, KeepDuration.Weeks2, KeepDuration.Month1, KeepDuration.Always, KeepDuration.None }.Select(k => keep.Convert(k, typeof(string), null, null)));
            // A boxed int is not a KeepDuration, so it gives an empty text even though its number
            // may match.
            Assert.Equal("", keep.Convert(3, typeof(string), null, null));

            var strip = new StripHtmlConverter();
            // Each tag becomes a space and entities are decoded. So "a<b>x</b> &amp; y" gives "a x
            // & y", with two spaces where "</b> " stood.
            Assert.Equal("a x  & y", strip.Convert("a<b>x</b> &amp; y", typeof(string), null, null));
            Assert.Null(strip.Convert(null, typeof(string), null, null));
        }

        [Fact]
        public void OfflineHtmlPointsPicturesAndVideosAtTheirAttachments()
        {
            // An item with only an Id. ReplaceAttachments adds the attachments to it.
            var item = new Item { Id = Guid.NewGuid() };
            var html = FeedManager.ReplaceAttachments(item,
                "<p><img src=\"http://a.example/1.png\" alt='one'/><img src=\"http://a.example/1.png\"/><img src=\"http://t.example/pixel.gif\" width=\"1\"/></p>"
                + "<iframe src=\"http://www.youtube.com/embed/abc123\"></iframe><script>track()</script>");

            // The repeated picture is kept once, the 1-pixel-wide picture is dropped, and the
            // video embed becomes a thumbnail attachment.
            Assert.Equal(new[] { "http://a.example/1.png", "http://img.youtube.com/vi/abc123/0.jpg" }, item.Attachments.Select(a => a.Link));
            Assert.Equal(new[] { AttachmentType.Image, AttachmentType.Youtube }, item.Attachments.Select(a => a.Type));
            Assert.Equal("one", item.Attachments[0].Alt);
            // The split count minus one is the number of occurrences. Both img tags point at the
            // same single attachment.
            Assert.Equal(2, html.Split(new[] { "tmpsrc='" + item.Attachments[0].HtmlPath + "'" }, StringSplitOptions.None).Length - 1);
            // The video turns into a notify link in the same "link|" form that the post page's
            // BrowserClick handles.
            Assert.Contains("window.external.notify(\"link|/youtube/abc123\")", html);
            Assert.Contains("tmpsrc='" + item.Attachments[1].HtmlPath + "'", html);
            Assert.DoesNotContain("pixel.gif", html);
            Assert.DoesNotContain("<script", html);
            Assert.DoesNotContain("<iframe", html);
        }

        [Fact]
        public void PicturesAreRecognisedByTheirSignature()
        {
            // Wraps the bytes in a stream for the header check.
            Func<byte[], bool> check = bytes => new MemoryStream(bytes).CheckIsJpegOrPng();
            Assert.True(check(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0, 0, 0 }));
            Assert.True(check(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }));
            // The two byte headers above pass, and the text headers here fail.
            Assert.False(check(System.Text.Encoding.ASCII.GetBytes("GIF89a...")));
            Assert.False(check(System.Text.Encoding.ASCII.GetBytes("<html>")));
        }

        [Fact]
        public void HashtagsAreSplitTrimmedAndKeptOnce()
        {
            // Tags are split on ';', ',' and '|' and trimmed. A tag that repeats another in a
            // different case is dropped, so "#b" goes and the first "#B" stays.
            Configuration.Instance.TwitterTag = " #a; #B,#b| #c ";
            try
            {
                Assert.Equal(new[] { "#a", "#B", "#c" }, Configuration.Instance.TwitterTags);
            }
            finally
            {
                Configuration.Instance.TwitterTag = "#evsavia";
            }
        }

        [Fact]
        public void ACategoryPageShowsOnlyItsPostsWithoutFeedTabs()
        {
            // The third post's category differs from "Local" only in case, and the filter still
            // takes it.
            UseFeeds(Fixture.Serve("mixed.rss", Rss(RssItem("Town", DateTime.Now.AddHours(-1), "Local"), RssItem("Art", DateTime.Now.AddHours(-2), "Culture"), RssItem("Street", DateTime.Now.AddHours(-3), "local"))));
            Refresh(3);
            var vm = new PostsViewModel { State = new System.Collections.Generic.Dictionary<string, object>() };
            OnUI(() =>
            {
                vm.InitItemCollection();
                // LoadTitle with a category limits the page to that category. Load("favorites")
                // selects the third tab.
                vm.LoadTitle("Local");
                vm.Load("favorites");
            });

            Assert.Equal("Local", vm.Title);
            Assert.Equal(2, vm.PivotItemSelectedIndex);
            // Only the three fixed tabs are shown: a category page adds no feed tabs.
            Assert.Equal(3, vm.ItemsCollection.Count);
            // The all tab holds only the category's posts, newest first.
            Assert.Equal(new[] { "Town", "Street" }, vm.All.SelectMany(g => g).Select(r => r.Item1.Title));

            var detail = new PostDetailViewModel { State = new System.Collections.Generic.Dictionary<string, object>() };
            var street = App.RssStore.ItemStores[0].Items.Single(i => i.Title == "Street");
            // The post page can also load from a post id string and a category. It rebuilds the
            // list itself and finds the post's index in it.
            OnUI(() => detail.Load(street.Id.ToString(), "Local", "notread", null));
            WaitFor(() => detail.SelectedItem != null);
            Assert.Equal(new[] { "Town", "Street" }, detail.Items.Select(i => i.Title));
            Assert.Equal(1, detail.SelectedIndex);
            Assert.Equal("Local", detail.Title);
        }

        [Fact]
        public void ASecondRefreshAddsOnlyTheNewPosts()
        {
            // Serve returns the feed's address. Serving the same name again replaces its content,
            // so the next refresh sees two posts.
            var feed = Fixture.Serve("growing.rss", Rss(RssItem("One", DateTime.Now.AddHours(-2))));
            UseFeeds(feed);
            var store = Refresh(1);
            var first = store.ItemStores[0].Items[0];

            Fixture.Serve("growing.rss", Rss(RssItem("Two", DateTime.Now.AddHours(-1)), RssItem("One", DateTime.Now.AddHours(-2))));
            OnUI(() => App.DownloadManager.Refresh());
            // Waits until the store holds two posts.
            WaitUntilOffline(store, 2);

            Assert.Equal(new[] { "Two", "One" }, store.ItemStores[0].Items.Select(i => i.Title));
            // The old summary object is kept as it was, and the new post is placed before it.
            Assert.Same(first, store.ItemStores[0].Items[1]);
        }
    }
}
