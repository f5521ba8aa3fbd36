// Replacement for the NExtensions library (not available): a web client whose download is awaited
// and reports its error or cancellation in the result instead of throwing.
using System;
using System.Net;
using System.Threading.Tasks;

namespace NExtensions.Net
{
    public class DownloadStringCompletedEventArgs : EventArgs
    {
        public DownloadStringCompletedEventArgs(string result, Exception error, bool cancelled)
        {
            Result = result;
            Error = error;
            Cancelled = cancelled;
        }

        public bool Cancelled { get; private set; }
        public Exception Error { get; private set; }
        public string Result { get; private set; }
    }

    public class WebClientEx
    {
        public async Task<DownloadStringCompletedEventArgs> DownloadStringAsync(Uri address)
        {
            try
            {
                var result = await new WebClient().DownloadStringTaskAsync(address);
                return new DownloadStringCompletedEventArgs(result, null, false);
            }
            catch (OperationCanceledException)
            {
                return new DownloadStringCompletedEventArgs(null, null, true);
            }
            catch (Exception ex)
            {
                return new DownloadStringCompletedEventArgs(null, ex, false);
            }
        }
    }
}
