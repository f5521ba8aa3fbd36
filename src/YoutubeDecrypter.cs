/*
 * Fetches the watch page for a video id and pulls stream URLs out of its fmt_stream_map value,
 * keyed by format number. The callback and async entry points build the same request and both hand
 * the page text to DecryptHtml, which filters and unescapes the entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EvsaVia
{
    public static class YoutubeDecrypter
    {
        static Regex utfEncoding = new Regex(@"\\u(?<hexa>[0-9a-f]{4,4})", RegexOptions.Singleline | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only entries whose leading number appears in this list are kept.
        /// </summary>
        static int[] mp4Contents = new int[] { 38, 37, 22, 18 };
        const string baseYoutubeUrl = "http://www.youtube.com/watch?v={0}";

        public static Dictionary<int, Uri> DecryptHtml(string result)
        {
            // The lazy pattern captures the quoted value after "fmt_stream_map" up to the first
            // quote-comma. When the pattern is absent the method returns null, not an empty
            // dictionary.
            var streamMap = Regex.Match(result, "\"fmt_stream_map\".*?:.*?\"(?<content>.*?)\",");
            if (!streamMap.Success)
                return null;

            var content = streamMap.Groups["content"].Value;
            // Entries are comma-separated "number|url" pairs, so "18|http:\/\/a" splits into "18"
            // and "http:\/\/a". A non-numeric head makes Int32.Parse throw, and a repeated number
            // makes ToDictionary throw.
            var values = content.Split(',').Select(a => a.Split('|')).Where(a => a.Length > 1 && mp4Contents.Contains(Int32.Parse(a[0]))).ToList();

            foreach (var value in values)
            {
                var address = value[1].Replace(@"\/", "/");
                value[1] = RemoveUtf8(address);
            }

            return values.ToDictionary(a => Int32.Parse(a[0]), a => new Uri(a[1], UriKind.Absolute));
        }

        public static void Decrypt(string id, Action<Dictionary<int, Uri>> callback, Action<Exception> errorCallback)
        {
            // A null callback returns before any request is made.
            if (callback == null)
                return;

            var req = WebRequest.CreateHttp(string.Format(baseYoutubeUrl, id));
            req.CookieContainer = new CookieContainer();
            req.CookieContainer.Add(new Uri("http://www.youtube.com", UriKind.Absolute), new Cookie("PREF", "f2=40000000"));
            req.UserAgent = "Wget/1.12";

            req.BeginGetResponse(asyncResult =>
            {
                try
                {
                    var response = req.EndGetResponse(asyncResult);
                    using (var readStream = new StreamReader(response.GetResponseStream()))
                    {
                        var result = readStream.ReadToEnd();

                        callback(DecryptHtml(result));
                    }
                }
                catch (Exception ex)
                {
                    // Failures in the request, in parsing or inside the callback itself all reach
                    // errorCallback, or are dropped when it is null.
                    if (errorCallback != null)
                        errorCallback(ex);
                }
            }, null);
        }

        public static async Task<Dictionary<int, Uri>> DecryptAsync(string id)
        {
            var req = WebRequest.CreateHttp(string.Format(baseYoutubeUrl, id));
            req.CookieContainer = new CookieContainer();
            req.CookieContainer.Add(new Uri("http://www.youtube.com"), new Cookie("PREF", "f2=40000000"));
            req.UserAgent = "Wget/1.12";
            // Unlike Decrypt, exceptions here propagate to the awaiting caller.
            using (var response = await req.GetResponseAsync())
            {
                var stream = response.GetResponseStream();
                using (var reader = new StreamReader(stream))
                {
                    var result = reader.ReadToEnd();
                    return DecryptHtml(result);
                }
            }
        }

        static string RemoveUtf8(string value)
        {
            return utfEncoding.Replace(value, m =>
            {
                var hexa = m.Groups["hexa"].Value;
                byte[] toChar = new byte[2] { byte.Parse(hexa.Substring(0, 2), System.Globalization.NumberStyles.HexNumber), byte.Parse(hexa.Substring(2, 2), System.Globalization.NumberStyles.HexNumber) };
                if (toChar[0] == 0 && toChar[1] < 0x80)
                    return Encoding.UTF8.GetString(toChar, 1, 1);
                return Encoding.BigEndianUnicode.GetString(toChar, 0, 2);
            });
        }
    }
}
