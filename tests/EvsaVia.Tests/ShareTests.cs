/*
 * Tests sharing and outside launchers. Publishing a post opens a browser at a network's share
 * address. Links open either the media player or the browser depending on the file, and e-mail
 * opens a compose task. Comments are read from a post's comment feed and posted back, and the
 * posted file is checked in the fixture's web data folder. The launcher tests read TaskLog.Shown
 * and look only at the tasks added after they start.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using EvsaVia.Model;
using EvsaVia.Views.Comments;
using EvsaVia.Views.Publish;
using Microsoft.Phone.Tasks;
using Xunit;

namespace EvsaVia.Tests
{
    public class ShareTests : ProgramTest
    {
        public ShareTests(ProgramFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void SharingOpensTheNetworksPageWithThePostsLink()
        {
            var summary = Refresh(5).ItemStores[0].Items[0];
            var vm = new PublishViewModel();

            // The page finds the summary from its id string.
            vm.Load(summary.Id.ToString());
            Assert.Same(summary, vm.Summary);
            Assert.Equal(new[] { "Facebook", "Twitter", "Google", "MySpace", "NetVibes", "Delicious" }, vm.Networks.Select(n => n.Name));
            // Publishing to the second network opens a browser at its share address, with the
            // item's link escaped into the status query.
            OnUI(() => vm.Publish.Execute(vm.Networks[1]));

            WaitFor(() => TaskLog.Shown.OfType<WebBrowserTask>().Any(t => t.URL == "http://twitter.com/home?status=" + Uri.EscapeDataString(vm.Item.Link)));
        }

        [Fact]
        public void LaunchersOpenMediaInThePlayerAndTheRestInTheBrowser()
        {
            // Only the tasks shown after this count are checked.
            var before = TaskLog.Shown.Length;
            OnUI(() =>
            {
                // The media check ignores case and the query, so ".MP4?start=1" goes to the
                // player. "page.mp4.html" ends in .html and goes to the browser.
                App.BrowseTo.Execute("http://video.example/clip.MP4?start=1");
                App.BrowseTo.Execute("http://news.example/page.mp4.html");
                App.EmailTo.Execute("news@example.org");
            });
            WaitFor(() => TaskLog.Shown.Length == before + 3);

            var shown = TaskLog.Shown.Skip(before).ToArray();
            Assert.Equal(new Uri("http://video.example/clip.MP4?start=1"), ((MediaPlayerLauncher)shown[0]).Media);
            Assert.Equal("http://news.example/page.mp4.html", ((WebBrowserTask)shown[1]).URL);
            Assert.Equal("news@example.org", ((EmailComposeTask)shown[2]).To);
        }

        [Fact]
        public async Task CommentsAreReadFromTheFeedAndSentToThePostsCommentApi()
        {
            // This post's comment feed holds two comments.
            var summary = Refresh(5).ItemStores[0].Items.Single(i => i.Title == "Harbour bridge reopens after repairs");
            var item = FeedManager.ReadItem(summary);
            // The commenter fields come from the app settings.
            App.Settings.CommentAuthor = "Ann";
            App.Settings.CommentEmail = "ann@example.org";
            App.Settings.CommentSite = "http://ann.example";
            var vm = new CommentsViewModel();

            // Load takes the item, its summary and the feed name, then reads the comment feed.
            await vm.Load(Tuple.Create(item, summary, "News"));
            Assert.Equal(2, vm.Comments.Count);
            Assert.Null(vm.Message);

            vm.NewComment = "Well done";
            await vm.SendComment();
            // The fixture stores each posted request as a file under the comment address's path.
            var posted = File.ReadAllText(Directory.GetFiles(Path.Combine(Fixture.WebData, "news.example", "comments", "1", "post")).Single());
            // The e-mail goes into author, the site into link and the name into dc:creator.
            Assert.Contains("<description>Well done</description>", posted);
            Assert.Contains("<author>ann@example.org</author>", posted);
            Assert.Contains("<link>http://ann.example</link>", posted);
            Assert.Contains(">Ann</dc:creator>", posted);
            // The comment box is cleared once the comment is sent.
            Assert.Null(vm.NewComment);

            // An item whose comment feed is empty leaves no comments and sets the no-comment
            // message.
            item = new Item { CommentApiRss = Fixture.Serve("nocomment.rss", Rss()).ToString() };
            await vm.Load(Tuple.Create(item, summary, "News"));
            Assert.Empty(vm.Comments);
            Assert.Equal(Resx.Instance.Comment_NoComment, vm.Message);
        }
    }
}
