/*
 * Passes the page's State to the view model on each navigation and defers loading to the first
 * layout pass that follows, once the bindings exist. The load runs on the dispatcher, with a flag
 * for whether this State has been seen before, and resets the prioritizer's feed and category. The
 * splash grid hides at once if its image fails, or two seconds after the image opens.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using NExtensions.Phone;
using EvsaVia.Composition;
using System.Windows.Controls;
using Microsoft.Phone.Reactive;
using EvsaVia.Model;
using EvsaVia.Helpers;
using NExtensions;
using NExtensions.Input;
using GalaSoft.MvvmLight.Messaging;

namespace EvsaVia.Views
{
    public partial class Main : PhoneApplicationPage
    {
        /// <summary>
        /// Set by OnNavigatedTo and consumed by the next LayoutUpdated.
        /// </summary>
        bool onNavigatedToCalled;

        public Main()
        {
            InitializeComponent();

            mainvm = (MainViewModel)Resources["mainvm"];
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // The page State dictionary is kept across tombstoning, so the view model can restore
            // from it.
            mainvm.State = State;
            LayoutUpdated += Page_LayoutUpdated;
            onNavigatedToCalled = true;
            base.OnNavigatedTo(e);
        }

        /// <summary>
        /// Execute le code de refresh d'events à placer après InitializeComponents de la page et que les bindings aient été effectué
        /// </summary>
        void Page_LayoutUpdated(object sender, EventArgs e)
        {
            // LayoutUpdated fires repeatedly, and only the first call after a navigation does any
            // work.
            if (onNavigatedToCalled)
            {
                onNavigatedToCalled = false;

                // suppression directe de l'event
                LayoutUpdated -= Page_LayoutUpdated;

                // The first visit has no key, so isNewPage is true and the key is stored; on a
                // later return with the same State the key exists, so isNewPage is false.
                var isNewPage = !State.ContainsKey("newPage");
                if (isNewPage)
                    State["newPage"] = false;

                // Queued on the dispatcher so it runs after the current layout pass.
                Scheduler.Dispatcher.Schedule(() =>
                {
                    mainvm.Load(isNewPage);
                    var prioritizer = IoC.Container.GetExportedValue<Prioritizer>();
                    // The prioritizer may not be exported, so its filters are reset only when one
                    // is found.
                    if (prioritizer != null)
                    {
                        prioritizer.RssName = null;
                        prioritizer.Category = null;
                    }
                });

                // appel du forcerefresh
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void splash_ImageFailed(object sender, ExceptionRoutedEventArgs e)
        {
            splashGrid.Visibility = Visibility.Collapsed;
        }

        private void splash_ImageOpened(object sender, RoutedEventArgs e)
        {
            Action hideSplash = () =>
                {
                    splashGrid.Visibility = Visibility.Collapsed;
                };

            // Keeps the splash visible for two seconds after its image opens.
            hideSplash.Delay(TimeSpan.FromSeconds(2));
        }
    }
}
