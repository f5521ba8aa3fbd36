/*
 * Carries the item summaries that arrive with an items refresh.
 */
using EvsaVia.Composition;
using EvsaVia.Model;

namespace EvsaVia.Messaging
{
    public class ItemsRefreshedNotification
    {
        public ItemSummary[] NewItems { get; set; }
    }
}
