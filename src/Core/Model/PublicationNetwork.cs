/*
 * Builds a fixed catalogue of sharing targets. Each target pairs a display name, a relative icon
 * URI and a URL template whose {0} placeholder takes the address to share. GetAllNetworks
 * assembles the targets in a set order, building each icon through GetIconUri from IconBaseString.
 */
using System;
using System.Collections.Generic;

namespace EvsaVia.Core.Model
{
    public class PublicationNetwork
    {
        /// <summary>
        /// Format string whose {0} receives the lowercase network key passed to GetIconUri. Being a
        /// public mutable static, a change here affects every icon built afterwards.
        /// </summary>
        public static string IconBaseString = "/EvsaVia;component/Assets/PublishIcons/{0}.jpg";

        const string deliciousPoint = "http://delicious.com/save?jump=yes&amp;url={0}";
        const string facebookPoint = "http://www.facebook.com/sharer.php?u={0}";
        const string googlePoint = "http://www.google.com/bookmarks/mark?op=add&amp;bkmk={0}";
        const string myspacePoint = "http://www.myspace.com/Modules/PostTo/Pages/?c={0}";
        const string netvibesPoint = "http://www.netvibes.com/signin?url=/share?url={0}";
        const string twitterPoint = "http://twitter.com/home?status={0}";
        
        public Uri Icon { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Holds the raw template with its {0} placeholder still in it; nothing in this class
        /// substitutes the address.
        /// </summary>
        public string PublicationPoint { get; set; }

        /// <summary>
        /// Returns a new list on every call, in the order Facebook, Twitter, Google, MySpace,
        /// NetVibes, Delicious, so a caller that changes its copy does not affect other callers.
        /// </summary>
        public static IEnumerable<PublicationNetwork> GetAllNetworks()
        {
            List<PublicationNetwork> result = new List<PublicationNetwork>();

            // The same variable is reassigned to a fresh instance before each Add, so the list
            // holds six distinct objects rather than one repeated reference.
            var net = new PublicationNetwork
            {
                Name = "Facebook",
                Icon = GetIconUri("facebook"),
                PublicationPoint = facebookPoint
            };
            result.Add(net);

            net = new PublicationNetwork
            {
                Name = "Twitter",
                Icon = GetIconUri("twitter"),
                PublicationPoint = twitterPoint
            };
            result.Add(net);

            net = new PublicationNetwork
            {
                Name = "Google",
                Icon = GetIconUri("google"),
                PublicationPoint = googlePoint
            };
            result.Add(net);

            net = new PublicationNetwork
            {
                Name = "MySpace",
                Icon = GetIconUri("myspace"),
                PublicationPoint = myspacePoint
            };
            result.Add(net);

            net = new PublicationNetwork
            {
                Name = "NetVibes",
                Icon = GetIconUri("netvibes"),
                PublicationPoint = netvibesPoint
            };
            result.Add(net);

            net = new PublicationNetwork
            {
                Name = "Delicious",
                Icon = GetIconUri("delicious"),
                PublicationPoint = deliciousPoint
            };
            result.Add(net);

            return result;
        }
        /// <summary>
        /// The icon path is relative, resolved against the application package; e.g. "twitter"
        /// gives "/EvsaVia;component/Assets/PublishIcons/twitter.jpg".
        /// </summary>
        static Uri GetIconUri(string s)
        {
            return new Uri(string.Format(IconBaseString, s), UriKind.Relative);
        }
    }
}
