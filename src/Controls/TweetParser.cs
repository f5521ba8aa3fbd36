/*
 * Turns tweet text into a single-section flow document in which links, @mentions and #tags become
 * clickable hyperlinks. The text is split on spaces and the tokens are walked in order. Plain
 * words are appended to the current run. Each link-like token is instead wrapped in a Hyperlink
 * colored with the theme accent brush, and a fresh run is started after it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using EvsaVia.Helpers;
using NExtensions.Controls.FlowDocument;

namespace EvsaVia.Controls
{
    public class TweetParser : NExtensions.Controls.FlowDocument.HtmlParser
    {
        /// <summary>
        /// Each format takes a single value in place of {0}: the user name for mentions, or the
        /// escaped tag for searches.
        /// </summary>
        const string
            twitterSearchUrl = "http://mobile.twitter.com/search/{0}",
            twitterUserUrl = "http://mobile.twitter.com/{0}";

        public override IEnumerable<Block> ParseDocument(string content)
        {
            var section = new Section();
            var paragraph = new Paragraph();
            section.Blocks.Add(paragraph);

            // Consecutive spaces collapse, so the original spacing is not kept.
            var linkTokens = content.Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            // Looked up once and shared by every link run in the document.
            var brush = ThemeManager.Instance.Theme["PhoneAccentBrush"] as Brush;
            Uri uri;
            // This is the current plain-text run, which collects words until a link closes it.
            var run = new Run();
            paragraph.Inlines.Add(run);

            for (int i = 0; i < linkTokens.Length; i++)
            {
                var linkToken = linkTokens[i];
                // This is checked before the @ and # cases, so any token that parses as an
                // absolute URI becomes a direct link.
                if(Uri.TryCreate(linkToken, UriKind.Absolute, out uri))
                {
                    var innerRun = new Run {Text = linkToken, Foreground = brush};
                    var hyperlink = new Hyperlink {NavigateUri = uri};
                    TextElementCollection<Inline>.SetParent(innerRun, hyperlink);
                    hyperlink.Inlines.Add(innerRun);
                    paragraph.Inlines.Add(hyperlink);
                    // A new plain run follows every link, so the words after it stay after it,
                    // starting with the space that separates them from the link.
                    run = new Run {Text = " "};
                    paragraph.Inlines.Add(run);
                }
                else if(linkToken.StartsWith("@") && linkToken.Length > 1)
                {
                    var innerRun = new Run {Text = linkToken, Foreground = brush};
                    // The leading "@" is dropped, so "@bob" puts "bob" into the user address.
                    var hyperlink = new Hyperlink {NavigateUri = new Uri(string.Format(twitterUserUrl, linkToken.Substring(1)), UriKind.Absolute)};
                    TextElementCollection<Inline>.SetParent(innerRun, hyperlink);
                    hyperlink.Inlines.Add(innerRun);
                    paragraph.Inlines.Add(hyperlink);
                    run = new Run {Text = " "};
                    paragraph.Inlines.Add(run);
                }
                else if(linkToken.StartsWith("#") && linkToken.Length > 1)
                {
                    var innerRun = new Run {Text = linkToken, Foreground = brush};
                    // The tag is escaped twice: "#a" becomes "%23a" and then "%2523a".
                    var hyperlink = new Hyperlink { NavigateUri = new Uri(string.Format(twitterSearchUrl, Uri.EscapeDataString(Uri.EscapeDataString(linkToken))), UriKind.Absolute) };
                    TextElementCollection<Inline>.SetParent(innerRun, hyperlink);
                    hyperlink.Inlines.Add(innerRun);
                    paragraph.Inlines.Add(hyperlink);
                    run = new Run {Text = " "};
                    paragraph.Inlines.Add(run);
                }
                else run.Text += linkToken + ' ';
            }

            // The result holds one section containing the single paragraph built above.
            return new Block[] { section };
        }
    }
}
