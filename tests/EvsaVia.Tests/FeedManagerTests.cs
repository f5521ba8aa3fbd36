/*
 * Checks the feed parsing, merging and item saving of FeedManager against feeds written inline as
 * XML and against the isolated store. Parse turns a string into the stream that ParseStreamAsync
 * reads, and each result is a pair of a full item and its summary. The merge test runs first on a
 * store with no local feed and then on one holding an unreadable feed.rss. The last test saves one
 * item twice and reads the stored file back with a separate protobuf model.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace EvsaVia.Tests
{
    public class FeedManagerTests : ProgramTest
    {
        public FeedManagerTests(ProgramFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// The XML is encoded as UTF-8 so that ParseStreamAsync reads it from a stream, as it would
        /// read a downloaded feed.
        /// </summary>
        static Task<Tuple<Model.Item, Model.ItemSummary>[]> Parse(string xml)
        {
            return FeedManager.ParseStreamAsync(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public async Task ParsesRssAndAtomIntoSummaries()
        {
            // Thirty words, w1 to w30, so that the summary's cut shows: it keeps 25 of them and
            // adds "...", and the escaped img tag after them must not appear in it.
            var words = string.Join(" ", Enumerable.Range(1, 30).Select(i => "w" + i));
            var rss = await Parse(@"<rss version='2.0'><channel>
                <item><title>First &amp; best</title><guid>g1</guid><pubDate>Mon, 14 Dec 2026 05:30:00 EST</pubDate>
                  <category>Local</category><category>Culture</category>
                  <description>&lt;p&gt;" + words + @" &lt;img src='http://news.example/a.png' /&gt;&lt;/p&gt;</description></item>
                <item><title>Second</title><guid>g2</guid><pubDate>Sun, 13 Dec 2026 16:00:00 PST</pubDate><description>short</description></item>
                <item><title>Title only</title><guid>g3</guid></item>
                </channel></rss>");
            var atom = await Parse(@"<feed xmlns='http://www.w3.org/2005/Atom'><entry><id>a1</id><title>Atom post</title>
                <published>2026-12-14T09:00:00Z</published><category term='Tips'/><summary>one two</summary></entry>
                <entry><id>a2</id><title>Title only</title><updated>2026-12-14T08:00:00Z</updated></entry></feed>");

            Assert.Equal(new[] { "First & best", "Second", "Title only" }, rss.Select(a => a.Item2.Title));
            Assert.Equal(new[] { "g1", "g2", "g3" }, rss.Select(a => a.Item1.Guid));
            // EST is UTC-5, so 05:30 EST becomes 10:30 UTC. PST is UTC-8, so 16:00 PST on the 13th
            // becomes 00:00 UTC on the 14th in the next assert.
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), rss[0].Item2.PubDate.ToUniversalTime());
            Assert.Equal(new DateTime(2026, 12, 14, 0, 0, 0), rss[1].Item2.PubDate.ToUniversalTime());
            Assert.Equal(new[] { "Local", "Culture" }, rss[0].Item2.Categories);
            // The markup around the words and the picture are dropped, and the cut falls after
            // w25.
            Assert.Equal(string.Join(" ", Enumerable.Range(1, 25).Select(i => "w" + i)) + "...", rss[0].Item2.Summary);
            Assert.Equal("short", rss[1].Item2.Summary);
            // An item without a description gets an empty summary rather than null.
            Assert.Equal("", rss[2].Item2.Summary);

            Assert.Equal("Atom post", atom[0].Item2.Title);
            // The first entry's date comes from published; the second entry has only updated and
            // is checked only for its empty summary.
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), atom[0].Item2.PubDate.ToUniversalTime());
            Assert.Equal(new[] { "Tips" }, atom[0].Item2.Categories);
            Assert.Equal("one two", atom[0].Item2.Summary);
            Assert.Equal("", atom[1].Item2.Summary);
        }

        [Fact]
        public async Task MergingOnTheFirstRunKeepsTheRemoteFeed()
        {
            var remote = await Parse("<rss><channel><item><title>Remote</title><guid>r1</guid></item></channel></rss>");
            Tuple<Model.Item, Model.ItemSummary>[] merged = null;
            FeedManager.MergeFeeds(remote, m => merged = m);
            // The callback may come on another thread, so WaitFor polls on the UI thread until it
            // has fired.
            WaitFor(() => merged != null);
            // When there is no local feed, the merge hands back the same array instance, both
            // through the callback and through the async form.
            Assert.Same(remote, merged);
            Assert.Same(remote, await FeedManager.MergeFeedsAsync(remote));

            // A local feed that cannot be read is left out as well.
            using (var file = FeedManager.Store.OpenFile("feed.rss", FileMode.Create))
                file.Write(Encoding.UTF8.GetBytes("not a feed"), 0, 10);
            // Reset so that the wait below ends on the second merge's callback and not on the
            // value left by the first.
            merged = null;
            FeedManager.MergeFeeds(remote, m => merged = m);
            WaitFor(() => merged != null);
            Assert.Same(remote, merged);

            // Without guids, posts are the same only with the same title and summary.
            var comparer = FeedComparer.Create();
            // Summaries without guids with a different title and summary are not equal; the next
            // pair, equal in both, is.
            Assert.False(comparer.Equals(new Model.ItemSummary { Title = "a", Summary = "x" }, new Model.ItemSummary { Title = "b", Summary = "y" }));
            Assert.True(comparer.Equals(new Model.ItemSummary { Title = "a", Summary = "x" }, new Model.ItemSummary { Title = "a", Summary = "x" }));
        }

        [Fact]
        public void APostSavedAgainShorterReadsBackWhole()
        {
            // Twenty repeats make a long description, so the second save writes fewer bytes over
            // the same file.
            var item = new Model.Item { Id = Guid.NewGuid(), Description = string.Concat(Enumerable.Repeat("The harbour bridge reopens after repairs. ", 20)) };
            FeedManager.SaveItem(item);
            item.Description = "short";
            FeedManager.SaveItem(item);

            // The file is read with a fresh TypeModel, so no bytes left over from the longer first
            // save may follow the short one or change the Description read back.
            using (var file = FeedManager.Store.OpenFile(FeedManager.GetStoreFullPath(item.Id + "/rss"), FileMode.Open))
                Assert.Equal("short", ((Model.Item)ProtoBuf.Meta.TypeModel.Create().Deserialize(file, null, typeof(Model.Item))).Description);
        }
    }
}
