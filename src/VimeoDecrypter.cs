namespace EvsaVia
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;

    public class VimeoDecrypter
    {
        private const string baseVimeoUrl = "http://www.vimeo.com/{0}";
        /// <summary>
        /// Placeholders in order: {0} format name, {1} clip id, {2} timestamp, {3} signature.
        /// </summary>
        private const string baseRequestUrl = "http://player.vimeo.com/play_redirect?quality={0}&codecs=h264&clip_id={1}&time={2}&sig={3}";

        private static Regex utfEncoding = new Regex(@"\\u(?<hexa>\d{4,4})", RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Singleline);
        private static Regex signatureRegex = new Regex(@"""signature"":""(?<signature>.*?)""", RegexOptions.IgnoreCase);
        /// <summary>
        /// The capture lazily takes everything after "timestamp": up to the next comma, so
        /// "timestamp":1700,"x" gives 1700.
        /// </summary>
        private static Regex timeStampRegex = new Regex(@"""timestamp"":(?<timestamp>.*?),", RegexOptions.IgnoreCase);
        /// <summary>
        /// Captures the inside of the first h264 array, for example "mobile","sd" from
        /// {"h264":["mobile","sd"]}.
        /// </summary>
        private static Regex formatsRegex = new Regex("{\"h264\":\\[(?<formats>.*?)\\]}", RegexOptions.IgnoreCase);

        /// <summary>
        /// Keys: mobile 1, sd 2, hd 3, any other format 4. A missing signature or timestamp is left
        /// empty in the address. When no h264 list is found, the dictionary is empty.
        /// </summary>
        public static Dictionary<int, Uri> DecryptHtml(string id, string result)
        {
            Dictionary<int, Uri> linksDictionary = new Dictionary<int, Uri>();

            string signature = string.Empty;
            string timestamp = string.Empty;

            // Only the first signature match is used; later occurrences in the page are ignored.
            var signatureResult = signatureRegex.Matches(result);
            if (signatureResult.Count > 0)
            {
                signature = signatureResult[0].Groups["signature"].Value;
            }

            var timeStampResult = timeStampRegex.Matches(result);
            if (timeStampResult.Count > 0)
            {
                timestamp = timeStampResult[0].Groups["timestamp"].Value;
            }

            var formatsResult = formatsRegex.Matches(result);
            if (formatsResult.Count > 0)
            {
                string formats = formatsResult[0].Groups["formats"].Value;
                if (!string.IsNullOrEmpty(formats))
                {
                    // Quotes are stripped, so ["sd","hd"] becomes the names sd and hd.
                    var formatsArray = formats.Replace("\"", string.Empty).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var format in formatsArray)
                    {
                        // Assignment by indexer means later entries overwrite earlier ones with
                        // the same key. A repeated name, or two unrecognised formats that both map
                        // to 4, keep only the last. For ["mobile","sd","hd"] the keys are 1, 2 and
                        // 3.
                        linksDictionary[
                            format.Equals("mobile", StringComparison.OrdinalIgnoreCase) ? 1 :
                            format.Equals("sd", StringComparison.OrdinalIgnoreCase) ? 2 :
                            format.Equals("hd", StringComparison.OrdinalIgnoreCase) ? 3 : 4] =
                            new Uri(string.Format(baseRequestUrl, format, id, timestamp, signature));
                    }
                }
            }

            return linksDictionary;
        }

        /// <summary>
        /// Without a callback, no request is made. Both callbacks run on the response thread, not
        /// the UI thread. Errors reach errorCallback, or are dropped when it is null.
        /// </summary>
        public static void Decrypt(string id, Action<Dictionary<int, Uri>> callback, Action<Exception> errorCallback)
        {
            if (callback == null)
            {
                return;
            }

            var req = WebRequest.CreateHttp(String.Format(baseVimeoUrl, id));
            req.BeginGetResponse(
                asyncResult =>
                {
                    try
                    {
                        var response = req.EndGetResponse(asyncResult);
                        using (var reader = new StreamReader(response.GetResponseStream()))
                        {
                            var result = reader.ReadToEnd();

                            // The page id doubles as clip_id in every built address.
                            callback(DecryptHtml(id, result));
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

        private static string RemoveUtf8(string value)
        {
            return utfEncoding.Replace(value, m =>
            {
                var hexa = m.Groups["hexa"].Value;
                byte[] data = new[]
                                  {
                                      byte.Parse(hexa.Substring(0, 2), NumberStyles.HexNumber), 
                                      byte.Parse(hexa.Substring(2, 2), NumberStyles.HexNumber)
                                  };
                if (data[0] == 0)
                {
                    return Encoding.UTF8.GetString(data, 1, 1);
                }

                return Encoding.UTF8.GetString(data, 0, 2);
            });
        }
    }
}
