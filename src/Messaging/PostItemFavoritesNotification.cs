/*
 * Message carrying the ItemSummary whose IsFavorite flag has just changed.
 */
using EvsaVia.Model;

namespace EvsaVia.Messaging
{
	public class PostItemFavoritesNotification
	{
		public PostItemFavoritesNotification(ItemSummary summary)
		{
			Summary = summary;
		}

		public ItemSummary Summary { get; private set; }
	}
}
