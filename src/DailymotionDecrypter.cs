/*
 * Fetches a video page by id and extracts its MP4 stream addresses, keyed by frame width. Decrypt
 * sends an asynchronous GET with a family_filter=off cookie and reads the whole body on the
 * response thread. It passes the body to DecryptHtml and hands the resulting dictionary, or null,
 * to callback. Any exception from the request, the reading, the parsing or callback itself goes to
 * errorCallback, or is dropped when that is null.
 */
namespace EvsaVia
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;

    public static class DailymotionDecrypter
    {
        private const string baseDailymotionUrl = "http://www.dailymotion.com/video/{0}";

        public static Dictionary<int, Uri> DecryptHtml(string result)
        {
            // Captures the quoted argument just before the closing ");" of the
            // addVariable("sequence", ...) call; a page without that call yields null rather than
            // an empty dictionary.
            Match match = Regex.Match(result, @"addVariable\(""sequence"".*?,.*?""(?<content>.*?)""\);");
            if (!match.Success)
            {
                return null;
            }

            // The argument is percent-encoded and its slashes are escaped as "\/", so both are
            // undone before any address can be matched.
            var content = Uri.UnescapeDataString(match.Groups["content"].Value)
                .Replace(@"\/", "/");

            // Width and height come from a WxH run inside each quoted http address that contains
            // .mp4; for example ".../video_848x480.mp4" gives width 848.
            var urls = Regex.Matches(content, @"""(?<url>http://[^""]*?(?<width>\d+)x(?<height>\d+)[^""]*?\.mp4[^""]*?)""")
                .OfType<Match>();

            // The first address of each width is kept.
            return urls.GroupBy(a => int.Parse(a.Groups["width"].Value)).ToDictionary(a => a.Key, a => new Uri(a.First().Groups["url"].Value, UriKind.Absolute));
        }

        public static void Decrypt(string id, Action<Dictionary<int, Uri>> callback, Action<Exception> errorCallback)
        {
            // Without a callback the request is never sent.
            if (callback == null)
            {
                return;
            }

            var req = WebRequest.CreateHttp(String.Format(baseDailymotionUrl, id));
            req.CookieContainer = new CookieContainer();
            req.CookieContainer.Add(new Uri("http://www.dailymotion.com"), new Cookie("family_filter", "off"));
            req.UserAgent = "Wget/1.12";

            req.BeginGetResponse(
                asyncResult =>
                {
                    try
                    {
                        var response = req.EndGetResponse(asyncResult);
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            var result = reader.ReadToEnd();
                            callback(DecryptHtml(result));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (errorCallback != null)
                        {
                            errorCallback(ex);
                        }
                    }
                }, null);
        }
    }
}
