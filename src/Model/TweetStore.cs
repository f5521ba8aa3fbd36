/*
 * Data-contract root that holds a list of tweet collections and the time of the last check. Both
 * are serialized in member order: collections first, then LastCheck. It raises PropertyChanged
 * when either property is assigned a different value, using the same dispatch rule as Tweet.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using NExtensions;
using NExtensions.Collections.ObjectModel;
using NExtensions.ViewModel;

namespace EvsaVia.Model
{
    [DataContract]
    public class TweetStore : System.ComponentModel.INotifyPropertyChanged
    {
		public TweetStore()
		{
		}
        private DateTime lastCheck;
        [DataMember(Order = 2)]
        public DateTime LastCheck
        {
            get
            {
                return this.lastCheck;
            }
            set
            {
                if (this.lastCheck != value)
                {
                    this.lastCheck = value; this.RaisePropertyChanged(this.GetPropertyName(n => n.LastCheck));
                }
            }
        }

        /// <summary>
        /// A data-contract serializer skips constructors and field initializers, so after loading,
        /// this field holds only what the data supplies.
        /// </summary>
        private ObservableCollection<TweetCollection> tweetCollections = new ObservableCollection<TweetCollection>();

        [DataMember(Order = 1)]
        public ObservableCollection<TweetCollection> TweetCollections
        {
            get
            {
                return this.tweetCollections;
            }
            set
            {
                if (this.tweetCollections != value)
                {
                    // Only replacing the whole collection raises this notice. Adding or removing
                    // items inside the collection does not.
                    this.tweetCollections = value; this.RaisePropertyChanged(this.GetPropertyName(n => n.TweetCollections));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
	        Action a = () =>
	        {
				if (this.PropertyChanged != null)
				{
					this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
				}
	        };

			// Notices run immediately on the UI thread and are otherwise passed to
			// BeginInvokeOnUIDispatcher.
			if (Deployment.Current.Dispatcher.CheckAccess())
		    {
				a();
		    }
		    else
		    {
				a.BeginInvokeOnUIDispatcher();
		    }
        }
    }
}
