/*
 * Shows a post's comments through the view model that the page's XAML declares as the commentsvm
 * resource. Load only stores the post, summary and title it is handed. OnNavigatedTo then gives
 * the view model the page's state and passes any stored tuple to CommentsViewModel.Load, which
 * fetches the comment feed.
 */
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using NExtensions.Navigation;

namespace EvsaVia.Views.Comments
{
    public partial class Comments : PhoneApplicationPage, IPageWithParameters<Tuple<Model.Item, Model.ItemSummary, string>>
    {
        /// <summary>
        /// Holds the parameters from Load until the next OnNavigatedTo; null means there is nothing
        /// new to load.
        /// </summary>
        Tuple<Model.Item, Model.ItemSummary, string> loadParameter;

        public Comments()
        {
            InitializeComponent();
            // The resource exists only once InitializeComponent has loaded the XAML.
            commentsvm = (CommentsViewModel)Resources["commentsvm"];
        }

        public void Load(Tuple<Model.Item, Model.ItemSummary, string> parameters)
        {
            loadParameter = parameters;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Set on every navigation, ahead of Load.
            commentsvm.State = State;

            // Applied once and cleared, so coming back keeps the comments already read.
            if (loadParameter != null)
            {
                // The returned task is not awaited; Comments fills when the feed arrives.
                commentsvm.Load(loadParameter);
                loadParameter = null;
            }
        }
    }
}
