/*
 * Connects the phone lifecycle events to the application view model, builds the transition root
 * frame and starts or stops the "refreshing" storyboard as the download manager's state changes.
 * The constructor stores the theme colors and creates the frame. The first navigation then shows
 * the frame, wraps the page's navigation service and hooks navigation logging. The first page load
 * finds ClientArea and its storyboard. Loading the frame subscribes to download manager changes,
 * and each of these paths calls updateIsRefreshingFeed. That method does nothing until Launching
 * or Activated has set isAlive.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using System.Diagnostics;
using NExtensions;
using NExtensions.ViewModel;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using System.Windows.Media;
using System.IO;
using NExtensions.Input;
using System.ComponentModel;

namespace EvsaVia
{
    public partial class App : Application
    {
        /// <summary>
        /// Element named ClientArea whose resources hold the "refreshing" storyboard; it is set by
        /// ClientArea_Loaded or by FirstLoad.
        /// </summary>
        private FrameworkElement clientArea;
        /// <summary>
        /// Gate for updateIsRefreshingFeed; Launching and Activated set it to true.
        /// </summary>
        private bool isAlive;
        /// <summary>
        /// Source and target of the navigation in progress, recorded in Navigating and handed to
        /// the stats in Navigated.
        /// </summary>
        private Tuple<System.Uri, System.Uri> navigationLog;
        /// <summary>
        /// Keeps InitializePhoneApplication from creating a second frame.
        /// </summary>
        private bool phoneApplicationInitialized = false;
        /// <summary>
        /// Null until a client area is found, so every use checks for null first.
        /// </summary>
        private Storyboard sbRefreshing;

        // initialisation de l'application
        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            
            Model.Configuration.Instance.Ensure();

            // on stocke les couleurs du theme quand l'app est launch
            var backgroundColor = ((Color)EvsaVia.Helpers.ThemeManager.Instance.Convert(null, null, "PhoneBackgroundColor", null)).ToRGBString();
            var foregroundColor = ((Color)EvsaVia.Helpers.ThemeManager.Instance.Convert(null, null, "PhoneForegroundColor", null)).ToRGBString();
            var accentColor = ((Color)EvsaVia.Helpers.ThemeManager.Instance.Convert(null, null, "PhoneAccentColor", null)).ToRGBString();
            // The three RGB strings are passed in the order background, foreground, accent.
            ApplicationViewModel.Instance.SaveAssetsToStorage(backgroundColor, foregroundColor, accentColor);

            // initialisation de l'application ensuite
            InitializePhoneApplication();
        }

        /// <summary>
        /// Created once in InitializePhoneApplication; it becomes RootVisual only on the first
        /// navigation.
        /// </summary>
        public PhoneApplicationFrame RootFrame { get; private set; }

        // événement qui se déclence lorsque l'application est activé
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Set before updateIsRefreshingFeed so the storyboard that Deactivated stopped is
            // started again if a refresh is still running.
            isAlive = true;
            Model.Configuration.Instance.Ensure();

            // Taken from the application resources under the key "appvm".
            var appvm = (ApplicationViewModel)Resources["appvm"];
            appvm.Activated();

            updateIsRefreshingFeed();
        }

        // événement qui se déclencde lorsque l'application se ferme
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            var appvm = (ApplicationViewModel)Resources["appvm"];
            appvm.Closing();

            // No page may have supplied the storyboard yet.
            if (sbRefreshing != null)
                sbRefreshing.Stop();

            ApplicationViewModel.Instance.DownloadManager.StopTimer();
        }

        // événement qui se déclencde lorsque l'application se désactive
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            var appvm = (ApplicationViewModel)Resources["appvm"];
            appvm.Deactivated();

            if (sbRefreshing != null)
                sbRefreshing.Stop();

            ApplicationViewModel.Instance.DownloadManager.StopTimer();
        }

        // événement qui se déclence lorsque l'application se lance
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Records the launch and then sends errors; the unhandled-exception handler saves
            // errors to storage with SaveToStorage.
            ApplicationViewModel.Instance.Stats.ActionTriggered(Model.Stats.LaunchAction);
            ApplicationViewModel.Instance.Stats.SendErrors();

            Model.Configuration.Instance.Ensure();
            isAlive = true;
            
            var appvm = (ApplicationViewModel)Resources["appvm"];
            appvm.Launching();

            // With isAlive now true, the storyboard starts at once if the download manager is
            // already busy.
            updateIsRefreshingFeed();
        }

        // événement qui se déclence lorsque une erreur s'est produite
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // The exception text is recorded, then the stats and the dirty state are saved before
            // the exception is marked handled.
            ApplicationViewModel.Instance.Stats.ErrorTriggered(e.ExceptionObject.ToString());
            ApplicationViewModel.Instance.Stats.SaveToStorage();

            ApplicationViewModel.Instance.SaveDirtyState();

            // Marking the exception handled keeps the application running instead of ending it.
            e.Handled = true;            
            
            // une erreur s'est produite : on passe en mode DEV
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        // invoqué quand le layout root est chargé
        private void ClientArea_Loaded(object sender, RoutedEventArgs e)
        {
            clientArea = sender as FrameworkElement;
            sbRefreshing = clientArea.Resources["refreshing"] as Storyboard;
            updateIsRefreshingFeed(); 
        }

        /// <summary>
        /// Unsubscribes itself only when the navigation has content, so a navigation without
        /// content leaves it to run again on the next one.
        /// </summary>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // The frame is shown only once a page has been navigated to.
            if (RootVisual != RootFrame) RootVisual = RootFrame;

            if (e.Content != null)
            {
                var page = (Page)e.Content;

                var appvm = (ApplicationViewModel)Resources["appvm"];
                // Gives the view model a wrapper around the first page's navigation service.
                appvm.NavigationService = new NExtensions.Navigation.NavigationService(page.NavigationService);

                page.NavigationService.Navigating += NavigationService_Navigating;
                page.NavigationService.Navigated += NavigationService_Navigated;

                RootFrame.Navigated -= CompleteInitializePhoneApplication;
                // Finding ClientArea waits for the page's Loaded event, because the frame's visual
                // tree is not built yet.
                page.Loaded += FirstLoad;

                ApplicationViewModel.Instance.ApplySettings(true);
            }
        }

        private void DownloadManager_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var downloadManager = ApplicationViewModel.Instance.DownloadManager;
            // Either flag changing triggers an update; property names are obtained from
            // expressions rather than literal strings.
            if (e.PropertyName == downloadManager.GetPropertyName(_ => _.IsRefreshingFeed) || e.PropertyName == downloadManager.GetPropertyName(_ => _.IsDownloadingFiles))
                updateIsRefreshingFeed();
        }

        /// <summary>
        /// Runs once, because it unsubscribes itself, and finds ClientArea through the frame's
        /// first visual child.
        /// </summary>
        private void FirstLoad(object sender, RoutedEventArgs e)
        {
            var page = (Page)sender;
            page.Loaded -= FirstLoad;

            // finding clientArea
            var presenter = (FrameworkElement)VisualTreeHelper.GetChild(RootFrame, 0); // ContentPresenter
            clientArea = (FrameworkElement)presenter.FindName("ClientArea");
            sbRefreshing = clientArea.Resources["refreshing"] as Storyboard;
            updateIsRefreshingFeed();
        }

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // utilisation du TransitionFrame
            RootFrame = new NExtensions.Transitions.TransitionFrame();
            RootFrame.Style = (Style)Resources["frameStyle"];

            // If the culture name is not a valid language, the frame keeps its default language.
            try
            {
                RootFrame.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentUICulture.Name);
            }
            catch
            {
            }

            // Navigation vers la première page d'event
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            // The download manager subscription is made when the frame loads.
            RootFrame.Loaded += RootFrame_Loaded;
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;
            phoneApplicationInitialized = true;
        }

        private void NavigationService_Navigated(object sender, NavigationEventArgs e)
        {
            ApplicationViewModel.Instance.Stats.LogNavigate(navigationLog);
        }

        private void NavigationService_Navigating(object sender, NavigatingCancelEventArgs e)
        {
            // CurrentSource is read before the navigation completes, so it is the page being left,
            // and e.Uri is the destination.
            navigationLog = Tuple.Create(((NavigationService)sender).CurrentSource, e.Uri);
        }

        private void RootFrame_Loaded(object sender, RoutedEventArgs e)
        {
            // Property changes on either download flag call updateIsRefreshingFeed from here on.
            ApplicationViewModel.Instance.DownloadManager.PropertyChanged += DownloadManager_PropertyChanged;
            updateIsRefreshingFeed();
        }

        // invoqué lorsque la navigation vers les pages s'est mal passée
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
                Debugger.Break();
        }

        /// <summary>
        /// When alive, begins the storyboard if a feed refresh or a file download is in progress
        /// and stops it otherwise; with isAlive false or no storyboard it does nothing.
        /// </summary>
        private void updateIsRefreshingFeed()
        {
            if (isAlive)
            {
                if (ApplicationViewModel.Instance.DownloadManager.IsRefreshingFeed || ApplicationViewModel.Instance.DownloadManager.IsDownloadingFiles)
                {
                    if (sbRefreshing != null)
                        sbRefreshing.Begin();
                }
                else
                {
                    if (sbRefreshing != null)
                        sbRefreshing.Stop();
                }
            }
        }
    }
}
