/*
 * Serializable pairing of an Item with its ItemSummary; the unserialized Content reads the item's
 * Content, else its Description.
 */
using System.Runtime.Serialization;

namespace EvsaVia.Model
{
    [DataContract]
    public class Comment
    {
        public string Content { get { return Item.Content ?? Item.Description; } }
        [DataMember]
        public Item Item { get; set; }
        [DataMember]
        public ItemSummary Summary { get; set; }
    }
}
