/*
 * Empty class with no members, so only its type identifies it.
 */
using GalaSoft.MvvmLight.Messaging;

namespace EvsaVia.Messaging
{
    public class TweetCollectionChangedNotification
    {
    }
}
