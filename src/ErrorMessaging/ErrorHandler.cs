/*
 * Shows an error notification to the user in a modal message box, with a localized message, and is
 * exported through MEF as the IErrorHandler implementation.
 */
using System.ComponentModel.Composition;
using System.Windows;

namespace EvsaVia.ErrorMessaging
{
    [Export(typeof(IErrorHandler))]
    public class ErrorHandler : IErrorHandler
    {
        /// <summary>
        /// Null notifications are ignored. Error types other than ParsingError and UrlError show
        /// nothing.
        /// </summary>
        public void HandleError(ErrorNotification notification)
        {
            if (notification == null)
                return;
            // Both shown cases put ErrorParam's text into a localized format string, so ErrorParam
            // must be non-null for these types.
            switch (notification.ErrorType)
            {
                case ErrorType.ParsingError:
                    MessageBox.Show(string.Format(Resx.Instance.Error_ParsingFormat, notification.ErrorParam.ToString()), Resx.Instance.MsgBox_Error, MessageBoxButton.OK);
                    break;
                case ErrorType.UrlError:
                    MessageBox.Show(string.Format(Resx.Instance.Error_WrongUrl, notification.ErrorParam.ToString()), Resx.Instance.MsgBox_Error, MessageBoxButton.OK);
                    break;
            }
        }
    }
}
