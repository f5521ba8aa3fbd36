using System;
using System.Linq;
using EvsaVia.Model;
using NExtensions.Input;
using NExtensions.Phone;
using NExtensions.ViewModel;

namespace EvsaVia.Views
{
    /// <summary>
    /// The home page: its menu leads to the posts (all, unread, favourites, one category or one
    /// feed), to the tweets and to the settings, and Load refreshes the counts it shows.
    /// </summary>
    public class MainViewModel : PhoneViewModel
    {
        private string favoritesString;
        private string unreadString;

        public MainViewModel()
        {
            // The query keys are the ones the posts page reads: action, category and rssFeed.
            this.ShowPosts = new Command<string>(action => Navigate("/Views/Posts.xaml?action=" + action));
            this.ShowCategory = new Command<string>(category => Navigate("/Views/Posts.xaml?category=" + Uri.EscapeDataString(category)));
            this.ShowFeed = new Command<string>(rssFeed => Navigate("/Views/Posts.xaml?rssFeed=" + Uri.EscapeDataString(rssFeed)));
            this.ShowTweets = new Command(() => Navigate("/Views/Tweets/Tweets.xaml"));
            this.ShowSettings = new Command(() => Navigate("/Views/Settings/Settings.xaml"));
        }

        public string FavoritesString
        {
            get { return this.favoritesString; }
            set { this.RaiseAndUpdateValueChangedProperty(ref this.favoritesString, value, n => n.FavoritesString); }
        }

        public Command<string> ShowCategory { get; private set; }

        public Command<string> ShowFeed { get; private set; }

        /// <summary>
        /// Takes the action: all, notread or favorites.
        /// </summary>
        public Command<string> ShowPosts { get; private set; }

        public Command ShowSettings { get; private set; }

        public Command ShowTweets { get; private set; }

        public string UnreadString
        {
            get { return this.unreadString; }
            set { this.RaiseAndUpdateValueChangedProperty(ref this.unreadString, value, n => n.UnreadString); }
        }

        /// <summary>
        /// The counts are read again from the stores each time the page is shown, whether the page
        /// is new or returning.
        /// </summary>
        public void Load(bool isNewPage)
        {
            var rssStore = ApplicationViewModel.Instance.RssStore;
            var items = rssStore == null ? new ItemSummary[0] : rssStore.ItemStores.SelectMany(d => d.Items).ToArray();
            this.UnreadString = string.Format(Resx.Instance.Main_Menu_NotRead, "(" + items.Count(d => !d.IsRead) + ")");
            this.FavoritesString = string.Format(Resx.Instance.Main_Menu_Favorites, "(" + items.Count(d => d.IsFavorite) + ")");
        }

        private static void Navigate(string uri)
        {
            ApplicationViewModel.Instance.NavigationService.Navigate(new Uri(uri, UriKind.Relative));
        }
    }
}
