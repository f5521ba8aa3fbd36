/*
 * Downloads an attachment's http or https link into the local stream from FeedManager.OpenStream.
 * It records the MIME type, the byte size and whether the file is a JPEG or PNG, then may make it
 * the item summary's first image according to Configuration.Instance.FirstImageStrategy. Both
 * DownloadAttachmentAsync overloads return failures instead of throwing them. One takes a
 * cancellation token; the other returns the request alongside the outcome. loopLock is shared by
 * SetFirstImageInfo and the LockDownloadLoop/UnlockDownloadLoop pair, so a caller holding it
 * stalls first-image updates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using EvsaVia.Model;
using System.Net;
using System.IO;
using NExtensions;
using System.Linq;

namespace EvsaVia.Core
{
    public static class AttachmentDownloader
    {
        /// <summary>
        /// Only these two schemes pass the check in both overloads; any other link returns an
        /// ArgumentException before a request is created.
        /// </summary>
        static readonly string[] allowedUriSchemes = new[] { Uri.UriSchemeHttp, Uri.UriSchemeHttps };
        /// <summary>
        /// Monitor used by SetFirstImageInfo for each first-image write, and held or released
        /// directly by LockDownloadLoop and UnlockDownloadLoop.
        /// </summary>
        static readonly object loopLock = new object();
        static string[] ignoredImageHosts = new string[] { "api.tweetmeme.com" };

        /// <summary>
        /// Returns null on success, otherwise the exception. Cancellation also comes back as a
        /// returned OperationCanceledException rather than a throw.
        /// </summary>
        public static async Task<Exception> DownloadAttachmentAsync(ItemSummary summary, Item item, Attachment attachment, CancellationToken token)
        {
            try
            {
                Uri uri;

                if (!Uri.TryCreate(attachment.Link, UriKind.RelativeOrAbsolute, out uri) || !allowedUriSchemes.Contains(uri.Scheme))
                    return new ArgumentException("The Url must be relative or absolute and using an allowed scheme: " + uri);

                var request = (HttpWebRequest)WebRequest.Create(attachment.Link);
                request.AllowReadStreamBuffering = true;

                // Cancelling the token aborts the request in flight, which makes the awaited
                // response fail; the registration is disposed when the method completes.
                using var registration = token.Register(request.Abort);

                var responseTask = Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, request);

                // Checked before and after awaiting the response so a cancelled download stops
                // before anything is written locally.
                if (token.IsCancellationRequested) return new OperationCanceledException(token);

                var response = await responseTask;

                if (token.IsCancellationRequested) return new OperationCanceledException(token);

                attachment.MimeType = response.ContentType;
                // Provisional value: ContentLength is -1 when the server sends no length, and it
                // is replaced below by the bytes actually written.
                attachment.Size = (int)response.ContentLength;

                var responseStream = response.GetResponseStream();


                var localstream = FeedManager.OpenStream(attachment);

                // CopyStream returns its exception instead of throwing. The state becomes
                // Downloaded only on null, but the size, image check and disposal below still run
                // either way.
                var ex = await CopyStream(responseStream, localstream);

                if (ex == null)
                    attachment.State = AttachmentDownloadState.Downloaded;

                // The position after copying is read first because CheckIsJpegOrPng rewinds the
                // stream to 0 to sniff the header.
                return await TaskEx.Run(() =>
                {
                    var size = localstream.Position;
                    attachment.Size = (int)size;
                    attachment.IsJpegOrPng = localstream.CheckIsJpegOrPng();
                    localstream.Dispose();
                    responseStream.Dispose();

                    if (ex != null)
                        return ex;

                    try
                    {
                        switch (Configuration.Instance.FirstImageStrategy)
                        {
                            case FirstImageStrategy.First:
                                if (string.IsNullOrEmpty(summary.FirstImage) || summary.FirstImage == ItemSummary.DefaultFirstImage)
                                {
                                    if (size > 4096)
                                        SetFirstImageInfo(summary, attachment, size);
                                    //When the attachment size is small we wait until all are downloaded
                                    else if (item.Attachments.Any(a => a != attachment && a.State == AttachmentDownloadState.ToDownload)) { }
                                    else
                                    {
                                        // Sizes here are the byte counts stored on each
                                        // attachment, so the largest downloaded JPEG or PNG wins;
                                        // SetFirstImageInfo also skips anything else.
                                        var biggest = item.Attachments.Where(a => a.IsJpegOrPng).OrderByDescending(a => a.Size).FirstOrDefault();
                                        if (biggest != null)
                                            SetFirstImageInfo(summary, biggest, biggest.Size);
                                    }
                                }
                                break;
                            case FirstImageStrategy.Biggest:
                                // FirstImageWidth holds the byte size written by
                                // SetFirstImageInfo, so an existing 10000-byte first image is
                                // replaced by a 12000-byte one.
                                if (string.IsNullOrEmpty(summary.FirstImage) || summary.FirstImage == ItemSummary.DefaultFirstImage || size > summary.FirstImageWidth)
                                    SetFirstImageInfo(summary, attachment, size);
                                break;
                        }

                        return null;
                    }
                    catch (Exception error)
                    {
                        return error;
                    }
                });
            }
            catch (Exception ex)
            {
                return ex;
            }
        }

        /// <summary>
        /// Same flow without cancellation checks and without the ContentLength preset. The request
        /// is null in the result when validation fails before it is created.
        /// </summary>
        public static async Task<Tuple<HttpWebRequest, Exception>> DownloadAttachmentAsync(ItemSummary summary, Item item, Attachment attachment)
        {
            HttpWebRequest request = null;
            try
            {
                Uri uri;

                if (!Uri.TryCreate(attachment.Link, UriKind.RelativeOrAbsolute, out uri) || !allowedUriSchemes.Contains(uri.Scheme))
                    return Tuple.Create(request, (Exception)new ArgumentException("The Url must be relative or absolute and using an allowed scheme: " + uri));

                request = (HttpWebRequest)WebRequest.Create(attachment.Link);
                request.AllowReadStreamBuffering = true;

                var responseTask = Task<WebResponse>.Factory.FromAsync(request.BeginGetResponse, request.EndGetResponse, request);

                var response = await responseTask;

                attachment.MimeType = response.ContentType;

                var responseStream = response.GetResponseStream();


                var localstream = FeedManager.OpenStream(attachment);

                var ex = await CopyStream(responseStream, localstream);

                if (ex == null)
                    attachment.State = AttachmentDownloadState.Downloaded;

                return await TaskEx.Run(() =>
                {
                    var size = localstream.Position;
                    attachment.Size = (int)size;
                    attachment.IsJpegOrPng = localstream.CheckIsJpegOrPng();
                    localstream.Dispose();
                    responseStream.Dispose();

                    if (ex != null)
                        return Tuple.Create(request, ex);

                    try
                    {
                        switch (Configuration.Instance.FirstImageStrategy)
                        {
                            case FirstImageStrategy.First:
                                if (string.IsNullOrEmpty(summary.FirstImage) || summary.FirstImage == ItemSummary.DefaultFirstImage)
                                {
                                    if (size > 4096)
                                        SetFirstImageInfo(summary, attachment, size);
                                    //When the attachment size is small we wait until all are downloaded
                                    else if (item.Attachments.Any(a => a != attachment && a.State == AttachmentDownloadState.ToDownload)) { }
                                    else
                                    {
                                        var biggest = item.Attachments.Where(a => a.IsJpegOrPng).OrderByDescending(a => a.Size).FirstOrDefault();
                                        if (biggest != null)
                                            SetFirstImageInfo(summary, biggest, biggest.Size);
                                    }
                                }
                                break;
                            case FirstImageStrategy.Biggest:
                                if (string.IsNullOrEmpty(summary.FirstImage) || summary.FirstImage == ItemSummary.DefaultFirstImage || size > summary.FirstImageWidth)
                                    SetFirstImageInfo(summary, attachment, size);
                                break;
                        }

                        return Tuple.Create(request, (Exception)null);
                    }
                    catch (Exception error)
                    {
                        return Tuple.Create(request, error);
                    }
                });
            }
            catch (Exception ex)
            {
                return Tuple.Create(request,ex);
            }
        }

        /// <summary>
        /// Returns false and changes nothing for non-JPEG/PNG attachments; otherwise writes the
        /// path and byte size under loopLock.
        /// </summary>
        static bool SetFirstImageInfo(ItemSummary summary, Attachment attachment, long streamSize)
        {
            if (!attachment.IsJpegOrPng) return false;
            lock (loopLock)
            {
                summary.FirstImage = attachment.IsolatedStoragePath;
                summary.FirstImageWidth = streamSize;
                attachment.IsJpegOrPng = true;
                return true;
            }
        }


        /// <summary>
        /// Monitor.Enter and Exit are thread-affine: UnlockDownloadLoop must run on the thread that
        /// locked, once per LockDownloadLoop call.
        /// </summary>
        public static void LockDownloadLoop()
        {
            Monitor.Enter(loopLock);
        }

        public static void UnlockDownloadLoop()
        {
            Monitor.Exit(loopLock);
        }

        /// <summary>
        /// Copies source to destination, and to stream if one is given, returning null on success
        /// or the caught exception.
        /// </summary>
        static async Task<Exception> CopyStream(Stream source, Stream destination, MemoryStream stream = null)
        {
            try
            {
                int copied;
                var buffData = new byte[50000];

                // Reads up to 50000 bytes per pass until ReadAsync returns 0 at end of stream;
                // writes happen synchronously.
                while ((copied = await source.ReadAsync(buffData, 0, buffData.Length)) != 0)
                {
                    destination.Write(buffData, 0, copied);
                    if (stream != null)
                        stream.Write(buffData, 0, copied);
                }

                return null;
            }
            catch(Exception ex)
            {
                return ex;
            }
        }

    }
}
