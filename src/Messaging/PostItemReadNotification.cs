/*
 * Wraps an ItemSummary in a message sent through the default MVVM Light messenger.
 * SendPostItemReadNotification sends nothing while the static LockSendPostItemReadNotification
 * flag is set, and that flag applies to every caller.
 */
namespace EvsaVia.Messaging
{
    using EvsaVia.Model;
    using GalaSoft.MvvmLight.Messaging;

    public class PostItemReadNotification
    {
        public PostItemReadNotification(ItemSummary summary)
        {
            Summary = summary;
        }

        public static bool LockSendPostItemReadNotification { get; set; }

        public ItemSummary Summary { get; private set; }

        public static void SendPostItemReadNotification(ItemSummary summary)
        {
            if (!LockSendPostItemReadNotification)
            {
                Messenger.Default.Send(new PostItemReadNotification(summary));
            }
        }
    }
}
