/*
 * Describes one downloadable attachment. Its serialized members record the source link, the
 * location of the local copy in isolated storage, the download state, the type and optional video
 * data. DownloadProgress raises change notifications, and FileName and HtmlPath are computed from
 * Link and IsolatedStoragePath each time they are read.
 */
namespace EvsaVia.Model
{
    using System;
    using System.IO;
    using System.Runtime.Serialization;
    using NExtensions.ViewModel;

    /// <summary>
    /// Order values fix the XML element order. DownloadProgress, MimeType, Size and
    /// IsJpegOrPng are not serialized.
    /// </summary>
    [DataContract]
    public class Attachment : NotifyingObject
    {
        private double downloadProgress;

        [DataMember(Order = 8)]
        public string Alt { get; set; }

        public double DownloadProgress
        {
            get
            {
                return downloadProgress;
            }
            set
            {
                // Assigning the value it already holds raises no notification.
                if (downloadProgress != value)
                {
                    downloadProgress = value;
                    this.RaisePropertyChanged(n => n.DownloadProgress);
                }
            }
        }

        [DataMember(Order = 5)]
        public string Extension { get; set; }

        public string FileName
        {
            get
            {
                Uri uri = new Uri(Link, UriKind.RelativeOrAbsolute);
                if (!uri.IsAbsoluteUri)
                {
                    // we need this sub uri to get a valid localPath
                    uri = new Uri(new Uri("http://test/"), uri);
                }

                return Path.GetFileName(uri.LocalPath);
            }
        }

        public string HtmlPath
        {
            get
            {
                if (IsolatedStoragePath == null)
                {
                    return null;
                }

                // Turns a storage path such as "images\a.png" into the rooted path
                // "/images/a.png".
                return '/' + IsolatedStoragePath.Replace('\\', '/');
            }
        }

        public bool IsJpegOrPng { get; set; }

        [DataMember(Order = 1)]
        public string IsolatedStoragePath { get; set; }

        [DataMember(Order = 2)]
        public string Link { get; set; }

        public string MimeType { get; set; }

        public int Size { get; set; }

        [DataMember(Order = 3)]
        public AttachmentDownloadState State { get; set; }

        [DataMember(Order = 4)]
        public AttachmentType Type { get; set; }

        [DataMember(Order = 6)]
        public string Video { get; set; }

        [DataMember(Order = 7)]
        public string VideoId { get; set; }
    }
}
