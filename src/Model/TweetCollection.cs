using System.Runtime.Serialization;
using NExtensions.Collections.ObjectModel;
using NExtensions.ViewModel;

namespace EvsaVia.Model
{
    /// <summary>
    /// The tweets of one timeline or hashtag, shown as one tab. Serialized inside TweetStore by
    /// member Order; IsRefreshing is not serialized.
    /// </summary>
    [DataContract]
    public class TweetCollection : NotifyingObject
    {
        private bool isRefreshing;

        public TweetCollection()
        {
            Tweets = new ObservableCollection<Tweet>();
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                if (isRefreshing != value)
                {
                    isRefreshing = value;
                    this.RaisePropertyChanged(n => n.IsRefreshing);
                }
            }
        }

        [DataMember(Order = 1)]
        public string Name { get; set; }

        [DataMember(Order = 2)]
        public ObservableCollection<Tweet> Tweets { get; set; }
    }
}
