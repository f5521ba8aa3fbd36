/*
 * Code-behind for the post detail page, which shares one view model with its XAML resources. A
 * tuple passed through Load is stored first. OnNavigatedTo hands the page State to the view model,
 * raises its property notifications and waits for the next layout pass. That pass binds the layout
 * root after a short delay and, on a first visit only, loads the view model from the stored tuple
 * or else from the query string. Orientation changes play a rotation chosen from the previous and
 * new orientations.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using NExtensions;
using NExtensions.Input;
using NExtensions.Navigation;
using NExtensions.ViewModel;

namespace EvsaVia.Views
{
    public partial class PostDetail : IPageWithParameters<Model.ItemSummary>,
        IPageWithParameters<Tuple<Model.ItemSummary, Model.ItemSummary[], string, string, string>>
    {
        public PostDetail()
        {
            InitializeComponent();
            // The view model is the instance declared in the page resources under "postdetailvm",
            // so XAML bindings and this code use the same object.
            postdetailvm = (PostDetailViewModel)Resources["postdetailvm"];
        }

        /// <summary>
        /// This overload does nothing; only the tuple overload feeds the view model.
        /// </summary>
        public void Load(Model.ItemSummary parameters) {}

        PageOrientation lastOrientation;
        /// <summary>
        /// Read on the first layout pass after navigation; null makes the load fall back to
        /// query-string values.
        /// </summary>
        Tuple<Model.ItemSummary, Model.ItemSummary[], string, string, string> loadParameter;
        public void Load(Tuple<Model.ItemSummary, Model.ItemSummary[], string, string, string> parameters)
            { loadParameter = parameters; }

        bool onNavigatedToCalled;
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // State is set before the notifications so bindings re-read properties after the view
            // model has the page's saved state.
            postdetailvm.State = State;
            postdetailvm.RaisePropertyChanged((x) => x.SelectedItem);
            postdetailvm.RaisePropertyChanged((x) => x.SelectedItemSummary);
            postdetailvm.RaisePropertyChanged((x) => x.HtmlSourceUri);
            postdetailvm.RaisePropertyChanged((x) => x.Title);

            // Loading is deferred to the first layout pass; the flag limits the handler to one run
            // per navigation.
            LayoutUpdated += Page_LayoutUpdated;
            onNavigatedToCalled = true;

            base.OnNavigatedTo(e);
        }

        Action stateFinishedCallbackNavigationTransition;
        void NavigationTransition_Storyboard_Completed(object sender, EventArgs e)
        {
            if(stateFinishedCallbackNavigationTransition != null)
            {
                // Cleared before invoking so the callback runs at most once, even if it sets a new
                // one.
                var action = stateFinishedCallbackNavigationTransition;
                stateFinishedCallbackNavigationTransition = null;
                action();
            }

            // Reset runs whether or not a callback was pending; false skips the state transition
            // animation.
            VisualStateManager.GoToState(this, "NavigationTransition_Normal_State", false);
        }
        void Page_LayoutUpdated(object sender, EventArgs e)
        {
            if (onNavigatedToCalled)
            {
                onNavigatedToCalled = false;
                // Unhooked at once because LayoutUpdated fires on every layout pass.
                LayoutUpdated -= Page_LayoutUpdated;

                Action setContentControlDataContextAction = () => { LayoutRoot.DataContext = postdetailvm; };
                // The Delay extension postpones binding the layout root by about 50 ms instead of
                // doing it inside this layout pass.
                setContentControlDataContextAction.Delay(TimeSpan.FromMilliseconds(50));

                // Only the presence of the "newPage" key matters, never its value. When State
                // already holds it, the page is returning and no load is started.
                bool newPage = !State.ContainsKey("newPage");
                if (newPage) State["newPage"] = false;
                if (newPage)
                    Dispatcher.BeginInvoke(
                        () =>
                            {
                                if(loadParameter !=  null)
                                {
                                    postdetailvm.Load(loadParameter.Item1, loadParameter.Item2, loadParameter.Item3,
                                                             loadParameter.Item4, loadParameter.Item5);
                                }
                                else
                                {
                                    // Keys missing from the query string leave these null, and
                                    // they are passed to the view model as null.
                                    string category, action, id, rssFeed;

                                    NavigationContext.QueryString.TryGetValue("category", out category);
                                    NavigationContext.QueryString.TryGetValue("action", out action);
                                    NavigationContext.QueryString.TryGetValue("id", out id);
                                    NavigationContext.QueryString.TryGetValue("rssFeed", out rssFeed);

                                    postdetailvm.Load(id, category, action, rssFeed);
                                }
                            });
                // Queued after the load when there is one, so command availability is re-evaluated
                // once loading has begun.
                Dispatcher.BeginInvoke(CommandManager.InvalidateRequerySuggested);
            }
        }

        void PictoView_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            var newOrientation = e.Orientation;
            var rotateTransition = new RotateTransition();
            var frame = Application.Current.RootVisual as PhoneApplicationFrame;
            var page = (PhoneApplicationPage)frame.Content;

            // Mode is chosen from the pair of previous and new orientations; for example,
            // PortraitUp to Landscape uses In90Counterclockwise. Values not listed keep the
            // default Mode.
            switch (newOrientation)
            {
                case PageOrientation.Landscape:
                case PageOrientation.LandscapeRight:
                    if (lastOrientation == PageOrientation.PortraitUp)
                        rotateTransition.Mode = RotateTransitionMode.In90Counterclockwise;
                    else
                        rotateTransition.Mode = RotateTransitionMode.In180Clockwise;
                    break;
                case PageOrientation.LandscapeLeft:
                    if (lastOrientation == PageOrientation.LandscapeRight)
                        rotateTransition.Mode = RotateTransitionMode.In180Counterclockwise;
                    else
                        rotateTransition.Mode = RotateTransitionMode.In90Clockwise;
                    break;
                case PageOrientation.Portrait:
                case PageOrientation.PortraitUp:
                    if (lastOrientation == PageOrientation.LandscapeLeft)
                        rotateTransition.Mode = RotateTransitionMode.In90Counterclockwise;
                    else
                        rotateTransition.Mode = RotateTransitionMode.In90Clockwise;
                    break;
            }

            var transition = rotateTransition.GetTransition(page);
            // Stopping on completion releases the storyboard's hold on animated properties.
            transition.Completed += (s, args) => transition.Stop();
            transition.Begin();
            // Stored after starting so the next change picks its direction from this orientation.
            lastOrientation = newOrientation;
        }

        void Posts_Loaded(object sender, RoutedEventArgs e)
        {
        }
    }
}
