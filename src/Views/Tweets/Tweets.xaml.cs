/*
 * Phone page that shows tweet lists in a pivot and loads only the list in the selected pivot item.
 * Each TweetList registers itself with its pivot index when it loads and is dropped when it
 * unloads. Changing the selection stops the old list's loading and starts the new one. On
 * navigation to the page, the view model gets the page State, and its Load waits until after the
 * first layout. Leaving the page marks the current items as read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using NExtensions.Controls.FlowDocument;
using NExtensions;

namespace EvsaVia.Views.Tweets
{
    public partial class Tweets : PhoneApplicationPage
    {
        private bool onNavigatedToCalled = false;
        /// <summary>
        /// Pivot index whose list should be loading. It starts at the first pivot item.
        /// </summary>
        private int tweetCollectionToLoad = 0;
        /// <summary>
        /// Each entry holds a pivot item, the TweetList inside it, and that item's index in the
        /// pivot.
        /// </summary>
        private List<Tuple<PivotItem, TweetList, int>> items = new List<Tuple<PivotItem, TweetList, int>>();
        private TweetsViewModel viewModel;

        public Tweets()
        {
            InitializeComponent();
            this.viewModel = this.Resources["vm"] as TweetsViewModel;

            this.Loaded += new RoutedEventHandler(Tweets_Loaded);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            this.viewModel.MarkCurrentAsRead();
            
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            this.viewModel.State = this.State;
            this.LayoutUpdated += new EventHandler(Page_LayoutUpdated);
            this.onNavigatedToCalled = true;

            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Unhooks itself and clears the flag on first run, then queues Load on the dispatcher, so
        /// loading starts after the page has been laid out rather than inside the layout pass.
        /// </summary>
        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            if (this.onNavigatedToCalled)
            {
                this.LayoutUpdated -= new EventHandler(Page_LayoutUpdated);
                this.onNavigatedToCalled = false;

                Microsoft.Phone.Reactive.Scheduler.Dispatcher.Schedule(this.viewModel.Load, TimeSpan.Zero);
            }
        }

        private void pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.StopLoadPivot(this.tweetCollectionToLoad);
            this.tweetCollectionToLoad = this.pivot.SelectedIndex;

            this.SetPivotVisible();
        }

        private void RichTextBlock_FlowElementClicked(object sender, DataEventArgs<TextElement> e)
        {
            // Walks up from the tapped text element to the nearest enclosing Hyperlink. Any
            // exception from the browse command is swallowed.
            Hyperlink hyperLink = TextElementCollection<Inline>.GetParents(e.Data).FirstOrDefault(d => d is Hyperlink) as Hyperlink;

            if (hyperLink != null)
            {
                try
                {
                    ApplicationViewModel.Instance.BrowseTo.Execute(Convert.ToString(hyperLink.NavigateUri));
                }
                catch { }
            }
        }

        private void SetPivotVisible()
        {
            Tuple<PivotItem, TweetList, int> item = this.items.FirstOrDefault(d => d.Item3 == this.tweetCollectionToLoad);

            if (item != null)
            {
                item.Item2.LoadList();
            }
        }

        private void StopLoadPivot(int tweetCollectionToLoad)
        {
            Tuple<PivotItem, TweetList, int> item = this.items.FirstOrDefault(d => d.Item3 == tweetCollectionToLoad);

            if (item != null)
            {
                item.Item2.StopLoadList();
            }
        }

        private void TweetList_Loaded(object sender, RoutedEventArgs e)
        {
            TweetList tweetList = sender as TweetList;
            PivotItem pivotItem = tweetList.Ancestors().OfType<PivotItem>().First();
            // The index comes from the container, so lists that load in any order map to the right
            // pivot item. SetPivotVisible then starts loading only if this item is the selected
            // one.
            this.items.Add(Tuple.Create(pivotItem, tweetList, this.pivot.ItemContainerGenerator.IndexFromContainer(pivotItem)));
            SetPivotVisible();
        }

        private void TweetList_Unloaded(object sender, RoutedEventArgs e)
        {
            this.items.RemoveAll(d => d.Item2 == sender);
        }

        private void Tweets_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
