/*
 * An empty class, so an instance carries no data beyond its type.
 */
namespace EvsaVia.Messaging
{
    public class FeedCollectionChangedNotification
    {
    }
}
