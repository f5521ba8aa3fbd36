/*
 * A serialized label and value pair; the configuration's InfoActions getter orders instances by
 * Rank.
 */
namespace EvsaVia.Model
{
    using System.Runtime.Serialization;

    [DataContract]
    public class InfoAction
    {
        [DataMember]
        public string InfoLabel { get; set; }

        [DataMember]
        public string InfoValue { get; set; }

        [DataMember]
        public int Rank { get; set; }
    }
}
