// Stand-in for the remote servers (feed sites, Twitter API v1, video watch pages, stats error server): a minimal HTTP/1.1 server on 127.0.0.1.
// GET/HEAD serve DATA/HOST/PATH[?QUERY] (origin-form or proxy-form requests), Twitter timeline and search are computed
// from DATA/tweets.txt, POST stores the body as DATA/HOST/PATH/yyyyMMddTHHmmssZ-N.xml. Every answer closes the connection.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace WebStandIn
{
    public sealed class Server : IDisposable
    {
        static readonly XNamespace Atom = "http://www.w3.org/2005/Atom";
        readonly object logLock = new object();
        TcpListener listener;
        int postCounter;

        public Server(string dataFolder)
        {
            DataFolder = Path.GetFullPath(dataFolder);
            Log = Console.Out;
        }

        public string DataFolder { get; private set; }

        /// <summary>One line per request (method, absolute url, status); null keeps quiet.</summary>
        public TextWriter Log { get; set; }

        /// <summary>Listens on 127.0.0.1:port (0 picks a free port) and returns the bound port.</summary>
        public int Start(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Task.Run(AcceptLoop);
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        public void Dispose()
        {
            if (listener != null)
            {
                listener.Stop();
            }
        }

        async Task AcceptLoop()
        {
            TcpListener l = listener;
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await l.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return; // stopped
                }
                _ = Task.Run(() => Handle(client));
            }
        }

        void Handle(TcpClient client)
        {
            using (client)
            using (var stream = new BufferedStream(client.GetStream()))
            {
                string method = "?", url = "?";
                int status;
                try
                {
                    client.ReceiveTimeout = 30000;
                    string requestLine = ReadLine(stream);
                    if (string.IsNullOrEmpty(requestLine))
                    {
                        return;
                    }
                    string[] parts = requestLine.Split(' ');
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (string line = ReadLine(stream); !string.IsNullOrEmpty(line); line = ReadLine(stream))
                    {
                        int colon = line.IndexOf(':');
                        if (colon > 0)
                        {
                            headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                        }
                    }
                    method = parts[0].ToUpperInvariant();
                    string target = parts.Length > 1 ? parts[1] : "/";
                    string host;
                    headers.TryGetValue("Host", out host);
                    if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
                    {
                        int slash = target.IndexOf('/', 7);
                        host = slash < 0 ? target.Substring(7) : target.Substring(7, slash - 7);
                        target = slash < 0 ? "/" : target.Substring(slash);
                    }
                    host = (host ?? "").Split(':')[0].ToLowerInvariant();
                    url = "http://" + host + target;

                    string value;
                    if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        WriteAscii(stream, "HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Flush();
                    }
                    byte[] body = ReadBody(stream, headers);
                    status = Answer(stream, method, host, target, body);
                }
                catch (Exception ex)
                {
                    status = 500;
                    try
                    {
                        Send(stream, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message), true);
                    }
                    catch (Exception)
                    {
                        status = 0; // the client went away
                    }
                }
                try
                {
                    stream.Flush();
                    client.Client.Shutdown(SocketShutdown.Send);
                }
                catch (Exception)
                {
                }
                TextWriter log = Log;
                if (log != null)
                {
                    lock (logLock)
                    {
                        log.WriteLine("{0} {1} {2}", method, url, status);
                    }
                }
            }
        }

        int Answer(Stream stream, string method, string host, string target, byte[] body)
        {
            int q = target.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q));
            string query = q < 0 ? "" : target.Substring(q + 1);
            if (host.Length == 0)
            {
                return Send(stream, 400, "text/plain", new byte[0], true);
            }
            string local = Path.GetFullPath(Path.Combine(DataFolder, host, path.TrimStart('/')));
            if (host.Contains("..") || path.Contains("..") || !local.StartsWith(DataFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal))
            {
                return Send(stream, 404, "text/plain", new byte[0], true);
            }
            if (method == "POST")
            {
                Directory.CreateDirectory(local);
                string ext = body.Length > 0 && Encoding.UTF8.GetString(body).TrimStart().StartsWith("<") ? ".xml" : ".txt";
                string stamp = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
                string file;
                do
                {
                    file = Path.Combine(local, stamp + "-" + Interlocked.Increment(ref postCounter) + ext);
                }
                while (File.Exists(file));
                File.WriteAllBytes(file, body);
                return Send(stream, 200, "text/plain", new byte[0], true);
            }
            if (method != "GET" && method != "HEAD")
            {
                return Send(stream, 405, "text/plain", new byte[0], true);
            }
            bool withBody = method == "GET";
            // Unlike the real timeline call, only screen_name and since_id are read from the
            // query, and every matching tweet of the file is returned, newest first, with no limit
            // on their count.
            if (host == "api.twitter.com" && path == "/1/statuses/user_timeline.xml")
            {
                return Send(stream, 200, "application/xml; charset=utf-8", Timeline(ParseQuery(query)), withBody);
            }
            if (host == "search.twitter.com" && path == "/search.atom")
            {
                return Send(stream, 200, "application/atom+xml; charset=utf-8", Search(ParseQuery(query)), withBody);
            }
            // Files are looked up with the raw query appended after '?' and each '/' in it written
            // as %2F, so GET /a?x=1/2 is served from DATA/host/a?x=1%2F2; other escapes in the
            // query stay as sent.
            if (query.Length > 0)
            {
                local += "?" + query.Replace("/", "%2F");
            }
            if (!File.Exists(local))
            {
                return Send(stream, 404, "text/plain", new byte[0], withBody);
            }
            byte[] data = File.ReadAllBytes(local);
            return Send(stream, 200, ContentType(path, data), data, withBody);
        }

        static string ContentType(string path, byte[] data)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".xml": return "text/xml";
                case ".rss": return "application/rss+xml";
                case ".atom": return "application/atom+xml";
                case ".jpg":
                case ".jpeg": return "image/jpeg";
                case ".png": return "image/png";
                case ".gif": return "image/gif";
                case ".html":
                case ".htm": return "text/html";
            }
            // With no known extension the type is guessed: a zero byte in the first 512 bytes
            // gives application/octet-stream, and anything else is sent as text/html.
            return data.Take(512).Contains((byte)0) ? "application/octet-stream" : "text/html";
        }

        byte[] Timeline(Dictionary<string, string> query)
        {
            string name = Get(query, "screen_name");
            var statuses = new XElement("statuses", new XAttribute("type", "array"));
            foreach (Tweet t in ReadTweets(Since(query)).Where(t => string.Equals(t.ScreenName, name, StringComparison.OrdinalIgnoreCase)))
            {
                statuses.Add(new XElement("status",
                    new XElement("created_at", t.Created.ToString("ddd MMM dd HH:mm:ss '+0000' yyyy", CultureInfo.InvariantCulture)),
                    new XElement("id", t.Id),
                    new XElement("text", t.Text),
                    new XElement("user",
                        new XElement("id", t.UserId),
                        new XElement("name", t.Name),
                        new XElement("screen_name", t.ScreenName),
                        new XElement("profile_image_url", t.Avatar))));
            }
            return ToBytes(new XDocument(new XDeclaration("1.0", "UTF-8", null), statuses));
        }

        byte[] Search(Dictionary<string, string> query)
        {
            string q = Get(query, "q");
            int rpp;
            if (!int.TryParse(Get(query, "rpp"), out rpp) || rpp <= 0)
            {
                rpp = 15;
            }
            string now = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
            var feed = new XElement(Atom + "feed",
                new XElement(Atom + "id", "tag:search.twitter.com,2005:search/" + q),
                new XElement(Atom + "title", q + " - Twitter Search"),
                new XElement(Atom + "updated", now));
            // Matching is a case-insensitive substring test of the whole q against the tweet text,
            // so several words are matched as one phrase and no search operators are parsed; an
            // empty q matches nothing.
            foreach (Tweet t in ReadTweets(Since(query)).Where(t => q.Length > 0 && t.Text.IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0).Take(rpp))
            {
                // The app stores the entry id and sends it back as since_id: the plain numeric id.
                feed.Add(new XElement(Atom + "entry",
                    new XElement(Atom + "id", t.Id),
                    new XElement(Atom + "published", t.Created.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture)),
                    new XElement(Atom + "link", new XAttribute("type", "text/html"), new XAttribute("rel", "alternate"), new XAttribute("href", "http://twitter.com/" + t.ScreenName + "/statuses/" + t.Id)),
                    new XElement(Atom + "title", t.Text),
                    new XElement(Atom + "link", new XAttribute("type", "image/png"), new XAttribute("rel", "image"), new XAttribute("href", t.Avatar)),
                    new XElement(Atom + "author",
                        new XElement(Atom + "name", t.ScreenName + " (" + t.Name + ")"),
                        new XElement(Atom + "uri", "http://twitter.com/" + t.ScreenName))));
            }
            return ToBytes(new XDocument(new XDeclaration("1.0", "UTF-8", null), feed));
        }

        /// <summary>Tweets of DATA/tweets.txt with an id above sinceId, newest (highest id) first.</summary>
        List<Tweet> ReadTweets(long sinceId)
        {
            var tweets = new List<Tweet>();
            string file = Path.Combine(DataFolder, "tweets.txt");
            foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                string[] f = line.Split(new[] { '|' }, 6);
                if (line.TrimStart().StartsWith("#") || f.Length < 6)
                {
                    continue;
                }
                var t = new Tweet { ScreenName = f[0].Trim(), Name = f[1].Trim(), Id = f[2].Trim(), Avatar = f[4].Trim(), Text = f[5].Trim() };
                // The creation time is now minus the minutes in the fourth field, computed again
                // on every request, so a line with 90 there always shows a tweet ninety minutes
                // old.
                t.Created = DateTime.UtcNow.AddMinutes(-double.Parse(f[3].Trim(), CultureInfo.InvariantCulture));
                foreach (char c in t.ScreenName.ToLowerInvariant())
                {
                    // Worked example: screen name "ab" gives 97, then 97*31+98 = 3105, and adding
                    // 100000 gives 103105; every user id falls between 100000 and 999999.
                    t.UserId = (t.UserId * 31 + c) % 900000; // a stable number per screen name
                }
                t.UserId += 100000;
                if (long.Parse(t.Id, CultureInfo.InvariantCulture) > sinceId)
                {
                    tweets.Add(t);
                }
            }
            return tweets.OrderByDescending(t => long.Parse(t.Id, CultureInfo.InvariantCulture)).ToList();
        }

        static long Since(Dictionary<string, string> query)
        {
            long since;
            return long.TryParse(Get(query, "since_id"), NumberStyles.None, CultureInfo.InvariantCulture, out since) ? since : 0;
        }

        static string Get(Dictionary<string, string> query, string key)
        {
            string value;
            return query.TryGetValue(key, out value) ? value : "";
        }

        static Dictionary<string, string> ParseQuery(string query)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string key = eq < 0 ? pair : pair.Substring(0, eq);
                result[Uri.UnescapeDataString(key.Replace('+', ' '))] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
            }
            return result;
        }

        static byte[] ToBytes(XDocument document)
        {
            return Encoding.UTF8.GetBytes(document.Declaration + document.ToString(SaveOptions.DisableFormatting));
        }

        static byte[] ReadBody(Stream stream, Dictionary<string, string> headers)
        {
            string value;
            var body = new MemoryStream();
            if (headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                int size;
                while ((size = Convert.ToInt32(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0)
                {
                    body.Write(ReadExactly(stream, size), 0, size);
                    ReadLine(stream);
                }
                while (!string.IsNullOrEmpty(ReadLine(stream)))
                {
                    // trailers are ignored
                }
            }
            else if (headers.TryGetValue("Content-Length", out value))
            {
                int length = int.Parse(value, CultureInfo.InvariantCulture);
                body.Write(ReadExactly(stream, length), 0, length);
            }
            return body.ToArray();
        }

        static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        /// <summary>A line without its CRLF, or null at the end of the stream.</summary>
        static string ReadLine(Stream stream)
        {
            var line = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
            {
                if (line.Length > 16384)
                {
                    throw new InvalidDataException("line too long");
                }
                line.Append((char)b);
            }
            return b < 0 && line.Length == 0 ? null : line.ToString().TrimEnd('\r');
        }

        static int Send(Stream stream, int status, string contentType, byte[] body, bool withBody)
        {
            string reason = status == 200 ? "OK" : status == 400 ? "Bad Request" : status == 404 ? "Not Found" : status == 405 ? "Method Not Allowed" : "Internal Server Error";
            // Every response carries Connection: close and a Content-Length; for HEAD the length
            // is still that of the body that is not sent.
            WriteAscii(stream, "HTTP/1.1 " + status + " " + reason + "\r\nContent-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            if (withBody)
            {
                stream.Write(body, 0, body.Length);
            }
            return status;
        }

        static void WriteAscii(Stream stream, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        sealed class Tweet
        {
            public string ScreenName, Name, Id, Avatar, Text;
            public DateTime Created;
            public long UserId;
        }
    }
}
