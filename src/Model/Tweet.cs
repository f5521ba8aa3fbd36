/*
 * Data-contract model of one tweet that raises PropertyChanged when its serialized fields change.
 * Each such setter skips the notice when the value is unchanged. LocalPublicationDate,
 * EllapsedTime and AuthorPage are computed on each read from stored fields. An optional
 * DispatcherTimer can re-announce EllapsedTime while the hasTimeBeenGet flag allows it. All
 * notices go through RaisePropertyChanged, which fires them directly on the UI thread and queues
 * them otherwise.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Threading;
using NExtensions;
using NExtensions.ViewModel;

namespace EvsaVia.Model
{
    [DataContract]
    public class Tweet : INotifyPropertyChanged
    {
        private string author;
        [DataMember(Order = 2)]
        public string Author
        {
            get
            {
                return this.author;
            }
            set
            {
                if (this.author != value)
                {
                    this.author = value; this.RaisePropertyChanged(this.GetPropertyName(n => n.Author));
                }
            }
        }

        /// <summary>
        /// The tick handler reads this flag: false stops the timer, and true is cleared and raises
        /// one EllapsedTime notice.
        /// </summary>
        private bool hasTimeBeenGet;
        private Uri image;
        [DataMember(Order = 6)]
        public Uri Image
        {
            get
            {
                return this.image;
            }
            set
            {
                if (this.image != value)
                {
                    this.image = value; this.RaisePropertyChanged(this.GetPropertyName(n => n.Image));
                }
            }
        }
        /// <summary>
        /// This is an auto-property, so changing it raises no PropertyChanged notice.
        /// </summary>
        [DataMember(Order = 5)]
        public bool IsRead { get; set; }
        public DateTime LocalPublicationDate
        {
            get
            {
                // ToLocalTime treats an Unspecified-kind value as UTC and returns a Local-kind
                // value unchanged.
                return this.publicationDate.ToLocalTime();
            }
        }
        private string message;
        [DataMember(Order = 3)]
        public string Message
        {
            get
            {
                return this.message;
            }
            set
            {
                if (this.message != value)
                {
                    this.message = value; this.RaisePropertyChanged(this.GetPropertyName(n => n.Message));
                }
            }
        }

        private DateTime publicationDate;
        [DataMember(Order = 4)]
        public DateTime PublicationDate
        {
            get
            {
                return this.publicationDate;
            }
            set
            {
                if (this.publicationDate != value)
                {
                    // EllapsedTime is derived from this date, so it is announced as well.
                    this.publicationDate = value; this.RaisePropertyChanged(this.GetPropertyName(n => n.PublicationDate)); this.RaisePropertyChanged(this.GetPropertyName(n => n.EllapsedTime));
                }
            }
        }

        private DispatcherTimer timeUpdateTimer;

        [DataMember(Order = 1)]
        public string Id { get; set; }

        private const string twitterBaseUrl = "http://mobile.twitter.com/{0}";

        public string AuthorPage
        {
            get
            {
                // A null author formats as an empty segment in the template's {0} slot.
                return string.Format(twitterBaseUrl, this.author);
            }
        }

        public TimeSpan EllapsedTime
        {
            get
            {
                // Example: a tweet published at 10:00 local time, read at 10:05, gives five
                // minutes. Bindings only see the new value when an EllapsedTime notice is raised.
                return DateTime.Now - this.LocalPublicationDate;
            }
        }

        public void DeleteTimer()
        {
            if (this.timeUpdateTimer != null)
            {
                this.timeUpdateTimer.Stop();
                // Removing the handler means this timer no longer calls into this tweet.
                this.timeUpdateTimer.Tick -= new EventHandler(this.timeUpdateTimer_Tick);
            }
            this.timeUpdateTimer = null;
        }
        private void CreateTimer(TimeSpan t)
        {
            // The timer is configured and subscribed here but not started.
            this.timeUpdateTimer = new DispatcherTimer();
            this.timeUpdateTimer.Interval = t;
            this.timeUpdateTimer.Tick += new EventHandler(this.timeUpdateTimer_Tick);
        }

        private void timeUpdateTimer_Tick(object sender, EventArgs e)
        {
            // A tick that was already queued when DeleteTimer ran ends here.
            if (this.timeUpdateTimer == null)
            {
                return;
            }

            if (!hasTimeBeenGet)
            {
                this.timeUpdateTimer.Stop();
                return;
            }

            hasTimeBeenGet = false;
            this.RaisePropertyChanged(this.GetPropertyName(n => n.EllapsedTime));
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            Action a = () =>
            {
                // The handler is checked when the action runs, which on the queued path may be
                // after this method returns.
                if (this.PropertyChanged != null)
                {
                    this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            };

            // On the UI thread the notice fires at once. Elsewhere it is handed to
            // BeginInvokeOnUIDispatcher instead of running on the calling thread.
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                a();
            }
            else
            {
                a.BeginInvokeOnUIDispatcher();
            }
        }

        #endregion
    }
}
