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

        static Task<Tuple<Model.Item, Model.ItemSummary>[]> Parse(string xml)
        {
            return FeedManager.ParseStreamAsync(new MemoryStream(Encoding.UTF8.GetBytes(xml)));
        }

        [Fact]
        public async Task ParsesRssAndAtomIntoSummaries()
        {
            var words = string.Join(" ", Enumerable.Range(1, 30).Select(i => "w" + i));
            var rss = await Parse(@"<rss version='2.0'><channel>
                <item><title>First &amp; best</title><guid>g1</guid><pubDate>Mon, 14 Dec 2026 05:30:00 EST</pubDate>
                  <category>Local</category><category>Culture</category>
                  <description>&lt;p&gt;" + words + @" &lt;img src='http://news.example/a.png' /&gt;&lt;/p&gt;</description></item>
                <item><title>Second</title><guid>g2</guid><pubDate>Sun, 13 Dec 2026 16:00:00 PST</pubDate><description>short</description></item>
                </channel></rss>");
            var atom = await Parse(@"<feed xmlns='http://www.w3.org/2005/Atom'><entry><id>a1</id><title>Atom post</title>
                <published>2026-12-14T09:00:00Z</published><category term='Tips'/><summary>one two</summary></entry></feed>");

            Assert.Equal(new[] { "First & best", "Second" }, rss.Select(a => a.Item2.Title));
            Assert.Equal(new[] { "g1", "g2" }, rss.Select(a => a.Item1.Guid));
            Assert.Equal(new DateTime(2026, 12, 14, 10, 30, 0), rss[0].Item2.PubDate.ToUniversalTime());
            Assert.Equal(new DateTime(2026, 12, 14, 0, 0, 0), rss[1].Item2.PubDate.ToUniversalTime());
            Assert.Equal(new[] { "Local", "Culture" }, rss[0].Item2.Categories);
            Assert.Equal(string.Join(" ", Enumerable.Range(1, 25).Select(i => "w" + i)) + "...", rss[0].Item2.Summary);
            Assert.Equal("short", rss[1].Item2.Summary);

            Assert.Equal("Atom post", atom[0].Item2.Title);
            Assert.Equal(new DateTime(2026, 12, 14, 9, 0, 0), atom[0].Item2.PubDate.ToUniversalTime());
            Assert.Equal(new[] { "Tips" }, atom[0].Item2.Categories);
            Assert.Equal("one two", atom[0].Item2.Summary);
        }
    }
}
