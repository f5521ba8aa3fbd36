/*
 * User control that shows an indeterminate progress bar while it waits to bind its list to Tweets.
 * LoadList passes SetListBinding to Delay with a one-second span. After binding, the first
 * LayoutUpdated calls EndLoad, which hides the bar and detaches the handler. StopLoadList can
 * cancel a pending load. The flags isListLoaded and isLoading are shared by these methods. Clicks
 * inside rich text open the enclosing hyperlink's address.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using EvsaVia.Model;
using NExtensions;
using System.Windows.Data;
using NExtensions.Controls.FlowDocument;
using System.Linq;
using Common = NExtensions.Controls.Common;

namespace EvsaVia.Views.Tweets
{
    public partial class TweetList : UserControl
    {
        /// <summary>
        /// Set when a load starts, which stops LoadList from starting another until StopLoadList
        /// clears it during a pending load.
        /// </summary>
        bool isListLoaded;
        /// <summary>
        /// True from LoadList until SetListBinding runs or StopLoadList cancels the load; EndLoad
        /// does nothing while it is true.
        /// </summary>
        bool isLoading;

        public TweetList()
        {
            InitializeComponent();

            Unloaded += TweetList_Unloaded;
            Loaded += TweetList_Loaded;
        }

        internal void LoadList()
        {
            if (!isListLoaded)
            {
                isLoading = true;
                isListLoaded = true;

                progressBar.IsIndeterminate = true;
                progressBar.Visibility = System.Windows.Visibility.Visible;
                Action a = SetListBinding;

                a.Delay(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// Clearing isLoading first makes a still-pending SetListBinding return without binding,
        /// and lets EndLoad hide the bar now; the list is then not loaded, so the next LoadList
        /// binds it.
        /// </summary>
        internal void StopLoadList()
        {
            if (isLoading)
                isListLoaded = false;
            isLoading = false;
            EndLoad();
        }

        void EndLoad()
        {
            if (!isLoading)
            {
                // Detaching here means only the first layout pass after binding ends the load, not
                // every later one.
                LayoutUpdated -= TweetList_LayoutUpdated;
                progressBar.Visibility = System.Windows.Visibility.Collapsed;
                progressBar.IsIndeterminate = false;
                list.Opacity = 1;

                isLoading = false;
            }
        }
 

        void RichTextBlock_FlowElementClicked(object sender, NExtensions.DataEventArgs<TextElement> e)
        {
            // Takes the first Hyperlink among the clicked element's parents, so clicks on text
            // inside a link still find it.
            var parent = TextElementCollection<Inline>.GetParents(e.Data).FirstOrDefault(d => d is Hyperlink) as Hyperlink;
            if (parent != null)
            {
                // Any exception from the browse command is caught and ignored, so a failing link
                // click has no effect.
                try
                {
                    ApplicationViewModel.Instance.BrowseTo.Execute(Convert.ToString(parent.NavigateUri));
                }
                catch { }
            }
        }


        void SetListBinding()
        {
            // The load was cancelled by StopLoadList during the delay, so nothing is bound.
            if (!isLoading)
            {
                return;
            }
            isLoading = false;
            // The handler is attached before binding so that the layout pass caused by the new
            // items calls EndLoad.
            LayoutUpdated += TweetList_LayoutUpdated;
            list.SetBinding(Microsoft.Phone.Controls.LongListSelector.ItemsSourceProperty, new Binding("Tweets"));
            list.Visibility = Visibility.Visible;
        }
        void TweetList_LayoutUpdated(object sender, EventArgs e)
        {
            EndLoad();
        }

        void TweetList_Loaded(object sender, RoutedEventArgs e)
        {
            
        }

        void TweetList_Unloaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
