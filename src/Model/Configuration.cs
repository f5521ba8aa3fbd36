/*
 * Holds the app's settings, which the static constructor loads from the encrypted
 * configuration.xml resource through ReadStream. The shared object lives in Instance. Its setter
 * also stores the object in the application resources under the key "config" and raises
 * NewConfiguration. Most members are plain serialized settings, while the Has* and Twitter*
 * properties are derived on each read. Ensure may replace the current thread's culture, based on
 * DefaultCulture and Cultures.
 */
namespace EvsaVia.Model
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading;
    using System.Windows;
    using System.Windows.Resources;
    using EvsaVia.Core;

    [DataContract(Namespace = "")]
    public class Configuration
    {
        public const string ConstStatsErrorUrl = "http://stats.service.example/errors/";
        public const string ConstStatsUrl = "";
        public const string TwitterBaseUrl = "http://mobile.twitter.com/{0}";

        public const string ItemStoreCompatibleVersion = "4";
        public static int CompatibilityVersion = 1;

        private static Configuration instance;
        private InfoAction[] infoActions;

        static Configuration()
        {
            // When the resource is absent, value and instance are both null, so the setter does
            // nothing and no event fires.
            Instance = ReadFile();
        }

        public static event EventHandler NewConfiguration;

        public static Configuration Instance
        {
            get
            {
                return instance;
            }

            set
            {
                // A reference comparison: assigning the current object again touches neither the
                // resources nor the listeners.
                if (instance != value)
                {
                    // Removing first keeps Add from failing on an existing key; assigning null
                    // leaves no "config" resource at all.
                    Application.Current.Resources.Remove("config");
                    if (value != null)
                    {
                        Application.Current.Resources.Add("config", value);
                    }

                    instance = value;

                    // Handlers receive the new configuration, possibly null, as sender, and they
                    // run after instance is updated, so reading Instance inside a handler already
                    // returns it.
                    if (NewConfiguration != null)
                    {
                        NewConfiguration(value, EventArgs.Empty);
                    }
                }
            }
        }

        [DataMember]
        public string AppId { get; set; }

        [DataMember]
        public Uri Background { get; set; }

        [DataMember]
        public Uri PivotBackground { get; set; }

        [DataMember]
        public string[] Cultures { get; set; }

        [DataMember]
        public string DefaultCulture { get; set; }

        [DataMember]
        public bool DisplayFeeds { get; set; }

        [DataMember]
        public string Email { get; set; }

        [DataMember]
        public string Facebook { get; set; }

        [DataMember]
        public FirstImageStrategy FirstImageStrategy { get; set; }

        [DataMember]
        public string GoogleAnalytics { get; set; }

        public bool HasEmail
        {
            get
            {
                return !String.IsNullOrEmpty(Email);
            }
        }

        public bool HasFacebook
        {
            get
            {
                return !String.IsNullOrEmpty(Facebook);
            }
        }

        public bool HasSite
        {
            get
            {
                return !String.IsNullOrEmpty(Site);
            }
        }

        public bool HasTwitter
        {
            get
            {
                return !String.IsNullOrEmpty(TwitterUserName);
            }
        }

        [DataMember]
        public InfoAction[] InfoActions
        {
            get
            {
                if (infoActions != null)
                {
                    // Each read returns a new array sorted by ascending Rank, with equal ranks in
                    // their stored order, so rearranging the returned array leaves the stored one
                    // unchanged.
                    return infoActions.OrderBy(a => a.Rank)
                        .ToArray();
                }

                return null;
            }
            set
            {
                infoActions = value;
            }
        }

        [DataMember]
        public Uri Logo { get; set; }

        [DataMember]
        public string LogoText { get; set; }

        [DataMember]
        public string MainColor { get; set; }

        [DataMember]
        public string SecondaryColor { get; set; }

        public int MaxPostsCount
        {
            get { return 200; }
        }

        [DataMember]
        public Uri PodcastFeed { get; set; }

        [DataMember]
        public TimeSpan Refresh { get; set; }

        [DataMember]
        public Uri RssFeed { get; set; }

        [DataMember]
        public RssFeed[] RssFeeds { get; set; }

        public bool ShowTwitter
        {
            get
            {
                // True when either a tag or a user name is set, whereas HasTwitter needs the user
                // name.
                return !String.IsNullOrEmpty(TwitterTag) || !String.IsNullOrEmpty(TwitterUserName);
            }
        }

        [DataMember]
        public string Site { get; set; }

        [DataMember]
        public Uri SplashScreen { get; set; }

        [DataMember]
        public string StatsErrorUrl { get; set; }

        [DataMember]
        public string StatsUrl { get; set; }

        [DataMember]
        public ThemeOverride ThemeOverride { get; set; }

        [DataMember]
        public Uri Tile { get; set; }

        [DataMember]
        public string Title { get; set; }

        public string Twitter
        {
            get
            {
                // With no user name this still formats, leaving the user segment empty.
                return String.Format(TwitterBaseUrl, TwitterUserName);
            }
        }

        [DataMember]
        public TimeSpan TwitterRefresh { get; set; }

        [DataMember]
        public string TwitterTag { get; set; }

        public string[] TwitterTags
        {
            get
            {
                if (String.IsNullOrEmpty(TwitterTag))
                {
                    return null;
                }

                // Any of ; | , : separates tags, and entries are trimmed, blanks dropped and
                // duplicates removed ignoring case, keeping the first spelling; "wp7; WP7 ,news"
                // gives ["wp7", "news"].
                string[] tags = TwitterTag.Split(new[] { ";", "|", ",", ":" }, StringSplitOptions.RemoveEmptyEntries);
                return tags.Select(a => a.Trim())
                    .Where(a => !String.IsNullOrEmpty(a))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
            }
        }

        [DataMember]
        public string TwitterUserName { get; set; }

        /// <summary>
        /// Does nothing without a DefaultCulture. With exactly one listed culture it always forces
        /// DefaultCulture. With several, it forces DefaultCulture only when the package has no
        /// satellite resource assembly for the phone's language. A null or empty Cultures changes
        /// nothing.
        /// </summary>
        public void Ensure()
        {
            if (String.IsNullOrEmpty(DefaultCulture))
            {
                return;
            }
            else if (Cultures != null && Cultures.Length == 1)
            {
                SetCulture();
                return;
            }
            else if (Cultures != null && Cultures.Length >= 1 && !IsPhoneCultureInXap())
            {
                SetCulture();
            }
        }

        private static bool IsPhoneCultureInXap()
        {
            // Builds the path a satellite assembly would have, the two-letter language, "/", the
            // entry assembly name and ".resources.dll", and compares it with each deployment
            // part's Source, ignoring case.
            string part =
                Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName +
                "/" +
                Deployment.Current.EntryPointAssembly +
                ".resources.dll";

            return Deployment.Current.Parts
                .Any(a => StringComparer.OrdinalIgnoreCase.Compare(a.Source, part) == 0);
        }

        private void SetCulture()
        {
            // Only en and fr are widened to a specific culture; other two-letter names pass
            // through unchanged.
            if (DefaultCulture.Length == 2)
            {
                switch (DefaultCulture)
                {
                    case "en":
                        DefaultCulture = "en-us";
                        break;
                    case "fr":
                        DefaultCulture = "fr-fr";
                        break;
                }
            }

            System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo(DefaultCulture);
            // The previous culture's date and time formatting is kept, so only the other culture
            // data, such as number formats and resource lookup, changes.
            cultureInfo.DateTimeFormat = Thread.CurrentThread.CurrentCulture.DateTimeFormat;
            Thread.CurrentThread.CurrentCulture = cultureInfo;
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
        }

        private static Configuration ReadFile()
        {
            StreamResourceInfo resource = Application.GetResourceStream(new Uri("configuration.xml", UriKind.Relative));

            if (resource != null)
            {
                using (resource.Stream)
                    return ReadStream(resource.Stream);
            }

            return null;
        }

        public static Configuration ReadStream(Stream stream)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(Configuration));

            // The buffer is sized from Length, so the stream must support Length.
            byte[] data = new byte[stream.Length];
            stream.Read(data, 0, data.Length);
            // The key comes from CryptoHelper.GetHashKey applied to a fixed string, and the
            // decrypted bytes are the XML that is deserialized below.
            byte[] initdata = Core.CryptoHelper.Decrypt(Core.CryptoHelper.GetHashKey("CONFIG_HASH_KEY_PLACEHOLDER"), data);
            MemoryStream mem = new MemoryStream(initdata);
            return serializer.ReadObject(mem) as Configuration;
        }
    }
}
