/*
 * Message carrying the newly arrived tweets after a refresh.
 */
using EvsaVia.Model;

namespace EvsaVia.Messaging
{
    public class TweetsRefreshedNotification
    {
        public Tweet[] NewItems { get; set; }
    }
}
