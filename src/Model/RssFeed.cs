/*
 * A serialized feed entry, with a name, a feed address and a Rank, listed in the configuration's
 * RssFeeds.
 */
namespace EvsaVia.Model
{
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class RssFeed
    {
        [DataMember]
        public Uri FeedUri { get; set; }

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public int Rank { get; set; }
    }
}
