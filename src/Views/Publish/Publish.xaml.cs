/*
 * Loads the post given in the navigation query string, once for each new page instance.
 * OnNavigatedTo gives the view model the page State and arms a one-shot LayoutUpdated handler.
 * After the first layout pass, that handler checks State for a marker and only calls the view
 * model's Load when the marker was absent.
 */
using Microsoft.Phone.Controls;
using NExtensions.ViewModel;
using System;
using System.Windows;
using System.Windows.Navigation;


namespace EvsaVia.Views.Publish
{
    public partial class Publish : PhoneApplicationPage
    {
        /// <summary>
        /// Set on navigation and cleared by the first LayoutUpdated, so later layout passes do
        /// nothing.
        /// </summary>
        private bool onNavigatedToCalled;

        #region constructor

        public Publish()
        {
            InitializeComponent();
            this.publishVM = (PublishViewModel)this.Resources["publishVM"];
        }

        #endregion

        #region events

        /// <summary>
        /// Naviguation
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            publishVM.State = this.State;
            this.LayoutUpdated += new EventHandler(Page_LayoutUpdated);
            onNavigatedToCalled = true;

            base.OnNavigatedTo(e);
        }

        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            if (onNavigatedToCalled)
            {
                onNavigatedToCalled = false;
                // Delegates over the same method and target compare equal, so this unsubscribes
                // the handler added on navigation.
                this.LayoutUpdated -= new EventHandler(Page_LayoutUpdated);

                bool isNewPageInstance = false;
                // An existing marker means State was kept from an earlier visit, so loading is
                // skipped.
                if (!this.State.ContainsKey("newPage"))
                {
                    this.State["newPage"] = false;
                    isNewPageInstance = true;
                }

                if (isNewPageInstance)
                {
                    // Deferred so Load runs after the current layout pass.
                    Dispatcher.BeginInvoke(() =>
                    {
                        // on récupère le QueryString correspond à l'ID
                        string postId;
                        // A missing "id" leaves postId null, and it is passed on as is.
                        this.NavigationContext.QueryString.TryGetValue("id", out postId);
                        this.publishVM.Load(postId);
                        return;
                        
                    });
                }
            }
        }

        #endregion
    }

}
