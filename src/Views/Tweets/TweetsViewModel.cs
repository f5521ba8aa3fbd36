using EvsaVia.Model;
using NExtensions.Phone;
using NExtensions.ViewModel;
using System.Linq;


namespace EvsaVia.Views.Tweets
{
    public class TweetsViewModel : PhoneViewModel
    {
        #region constructor

        public TweetsViewModel()
            : base()
        {
            // Without a global store there is nothing to mirror, so TweetStore stays null until
            // Load assigns it.
            if (ApplicationViewModel.Instance.TweetStore == null)
            {
                return;
            }

            // Placeholder store with one empty collection per tab, carrying only the name, so the
            // pivot can lay out its headers before Load supplies the real data.
            TweetStore = new TweetStore();
            for (int i = 0; i < ApplicationViewModel.Instance.TweetStore.TweetCollections.Count; ++i)
            {
                TweetStore.TweetCollections.Add(
                    new TweetCollection
                    {
                        Name = ApplicationViewModel.Instance.TweetStore.TweetCollections[i].Name
                    });
            }
            this.RaisePropertyChanged(_ => _.TweetStore);
        }

        #endregion

        #region properties

        /// <summary>
        /// Index courant du pivot
        /// </summary>
        public int PivotIndex
        {
            // The index lives in page state, so it survives tombstoning and returns 0 when nothing
            // was saved.
            get { return LoadState<int>(this.GetPropertyName(_ => _.PivotIndex)); }
            set {
                if (this.PivotIndex != value)
                {
                    this.SaveState(this.GetPropertyName(_ => _.PivotIndex), value);
                    this.RaisePropertyChanged(_ => _.PivotIndex);
                }
            }
        }

        #region TweetStore

        /// <summary>
        /// TweetStore. Chaque TweetCollection représente un onglet
        /// </summary>
        public TweetStore TweetStore
        {
            get { return _tweetStore; }
            set
            {
                if (_tweetStore != value)
                {
                    _tweetStore = value;
                    this.RaisePropertyChanged(_ => _.TweetStore);
                }
            }
        }
        private TweetStore _tweetStore;

        /// <summary>
        /// Indique s'il y a plusieurs TweetCollections (= plusieurs onglets, = le pivot doit être utilisé)
        /// ou non (auquel cas, une liste simple suffit)
        /// </summary>
        public bool UsePivot
        {
            // Reads the global store, not the local placeholder, so it throws if the global store
            // is null.
            get { return ApplicationViewModel.Instance.TweetStore.TweetCollections.Count > 1; }
        }

        #endregion

        #endregion

        #region methods

        /// <summary>
        /// Permet de charger automatiquement l'onglet 
        /// </summary>
        public void Load()
        {
            // on sélectionne le premier onglet contenant des tweets non lus
            var tweetCollection = ApplicationViewModel.Instance.TweetStore.TweetCollections.FirstOrDefault(_ => _.Tweets.Any(__ => !__.IsRead));
            // When every tab is fully read, the previous PivotIndex is kept.
            if (tweetCollection != null)
            {
                this.PivotIndex = ApplicationViewModel.Instance.TweetStore.TweetCollections.IndexOf(tweetCollection);
            }
            
            // Replaces the placeholder with the shared global store, so later edits to items show
            // in both.
            this.TweetStore = ApplicationViewModel.Instance.TweetStore;
        }

        /// <summary>
        /// Marque tous les article de l'onglet courant comme lus
        /// </summary>
        public void MarkCurrentAsRead()
        {
            // PivotIndex must be a valid index into the global collections; ElementAt throws
            // otherwise.
            var collection = ApplicationViewModel.Instance.TweetStore.TweetCollections.ElementAt(this.PivotIndex);
            foreach (var tweet in collection.Tweets)
            {
                tweet.IsRead = true;
            }
        }

        #endregion

    }
}
