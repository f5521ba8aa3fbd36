/*
 * Message payload holding an ErrorType value and one untyped parameter.
 */
using GalaSoft.MvvmLight.Messaging;

namespace EvsaVia.ErrorMessaging
{
    public class ErrorNotification
    {
        public ErrorType ErrorType { get; set; }
        public object ErrorParam { get; set; }
    }
}
