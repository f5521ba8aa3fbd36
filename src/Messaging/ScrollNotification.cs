/*
 * Notification message that also carries a Scrolling flag, set by the constructor and writable
 * afterwards.
 */
using GalaSoft.MvvmLight.Messaging;

namespace EvsaVia.Messaging
{
    public class ScrollNotification : NotificationMessage
    {
        public ScrollNotification(object sender, string notification, bool scrolling)
            : base(sender, notification)
        {
            Scrolling = scrolling;
        }
        public bool Scrolling { get; set; }
    }
}
