/*
 * Page that shows posts in a pivot and drives a PostsViewModel taken from its resources. On
 * navigation it shares its State dictionary with the view model. On the first layout pass after
 * that, it either runs the initial load from the query string or reloads or refreshes items. Each
 * PostList is tracked with its pivot index, so changing the selection stops loading in the
 * previous list and starts it in the new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVia.Composition;
using NExtensions;
using NExtensions.Conversion;
using NExtensions.Json;
using NExtensions.Phone;
using NExtensions.ViewModel;
using NExtensions.ViewModel.Operation;
using Microsoft.Phone.Reactive;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Phone.Controls;
using System.ComponentModel;

namespace EvsaVia.Views
{
	public partial class Posts : PhoneApplicationPage
	{
	    /// <summary>
	    /// Set in OnNavigatedTo when the view model had no State, so a returning page reloads items
	    /// instead of only refreshing them.
	    /// </summary>
	    private bool needReloadData = false;
	    /// <summary>
	    /// Guards the layout handler so only the first layout pass after each navigation does its
	    /// work.
	    /// </summary>
	    private bool onNavigatedToCalled = false;
        /// <summary>
        /// Each entry holds a PivotItem, the PostList inside it and the pivot's container index for
        /// that item; entries are added when the list loads and removed when it unloads.
        /// </summary>
        private readonly List<Tuple<PivotItem, PostList, int>> items = new List<Tuple<PivotItem, PostList, int>>();
        private int pivotIdxToLoad = 0;

        public Posts()
        {
            InitializeComponent();
            postsvm = (PostsViewModel)Resources["postsvm"];

            Loaded += Posts_Loaded;
            Unloaded += Posts_Unloaded;
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (postsvm.State != null)
            {
                needReloadData = false;
                foreach (var i in postsvm.State)
                {
                    State[i.Key] = i.Value;
                }
            }
            else
            {
                needReloadData = true;
            }
            // From here the view model and the page share one State dictionary, so values the view
            // model stores land in the page state.
            postsvm.State = State;
            LayoutUpdated += Page_LayoutUpdated;
            onNavigatedToCalled = true;
            base.OnNavigatedTo(e);
        }

        private void Page_LayoutUpdated(object sender, EventArgs e)
        {
            var scheduler = Microsoft.Phone.Reactive.Scheduler.Dispatcher;
            // Deferred to the dispatcher, so the work runs after the current layout pass rather
            // than inside it.
            scheduler.Schedule(() =>
                {
                    if (onNavigatedToCalled)
                    {
                        onNavigatedToCalled = false;
                        LayoutUpdated -= Page_LayoutUpdated;
                        // The "newPage" key marks that the initial load has run for this page
                        // state; when it is missing, the query string drives a full first load.
                        var first = !State.ContainsKey("newPage");
                        if (first)
                        {
                            State["newPage"] = false;
                        }
                        if (first)
                        {
                            string category, action, rssFeed;

                            NavigationContext.QueryString.TryGetValue("category", out category);
                            NavigationContext.QueryString.TryGetValue("action", out action);
                            NavigationContext.QueryString.TryGetValue("rssFeed", out rssFeed);
                            postsvm.InitItemCollection();                            
                            postsvm.LoadTitle(category,rssFeed);
                            // Loading and the Prioritizer update are pushed to a later dispatcher
                            // turn, after the collection and title have been set up.
                            Microsoft.Phone.Reactive.Scheduler.Dispatcher.Schedule(() =>
                                {
                                    postsvm.Load(action);
                                    var pr = IoC.Container.GetExportedValue<Model.Prioritizer>();
                                    if (pr != null)
                                    {
                                        pr.RssName = rssFeed;
                                        pr.Category = category;
                                    }
                                }, TimeSpan.Zero);
                        }
                        else
                        {
                            if (needReloadData)
                            {
                                Dispatcher.BeginInvoke(() => postsvm.LoadItems());
                            }
                            else
                            {
                                postsvm.RefreshItems(false, true, true);
                            }
                        }
                    }
                }, TimeSpan.Zero);
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stops the list of the previously selected pivot, since pivotIdxToLoad still holds
            // the old index at this point.
            StopLoadPivot(pivotIdxToLoad);
            pivotIdxToLoad = pivot.SelectedIndex;
            SetPivotVisible();
        }

        private void PostList_Loaded(object sender, RoutedEventArgs e)
        {
            var postList = sender as PostList;
            var pivotItem = postList.Ancestors().OfType<PivotItem>().First();
            items.Add(new Tuple<PivotItem, PostList, int>(pivotItem, postList, 
                pivot.ItemContainerGenerator.IndexFromContainer(pivotItem)));      
            SetPivotVisible();
        }

        private void PostList_Unloaded(object sender, RoutedEventArgs e)
        {
            items.RemoveAll(d => d.Item2 == sender);
            var postList = sender as PostList;
            var pivotItem = postList.Ancestors().OfType<PivotItem>().First();
            // Keeps the selected pivot's list loaded; any other list being unloaded has Unload
            // called on it.
            if (postList != null && pivotItem!=null && pivot.SelectedIndex != pivot.Items.IndexOf(pivotItem.DataContext))
            {
                postList.Unload();
            }
        }
        private void Posts_Loaded(object sender, RoutedEventArgs e)
        {
            var binding = new Binding()
            {
                Source = postsvm,
                Path = new PropertyPath("PivotItemSelectedIndex"),
                Mode = BindingMode.TwoWay
            };
            // Binds the pivot's selected index two ways to PivotItemSelectedIndex, so the view
            // model can both set and read the shown pivot.
            pivot.SetBinding(Pivot.SelectedIndexProperty, binding);            
        }

        void Posts_Unloaded(object sender, RoutedEventArgs e)
        {
        }

        void TemplateClick_Event(object sender, DataEventArgs<System.Windows.DependencyObject> e)
        {
        }

        private void SetPivotVisible()
        {
            // Does nothing while the selected pivot's list has not loaded yet; PostList_Loaded
            // calls this again once it has.
            var pivotItem = items.FirstOrDefault(d => d.Item3 == pivotIdxToLoad);
            if (pivotItem != null)
                pivotItem.Item2.LoadList();
        }

        private void StopLoadPivot(int pivotIdx)
        {
            var pivotItem = items.FirstOrDefault(d => d.Item3 == pivotIdxToLoad);
            if (pivotItem != null)
                pivotItem.Item2.StopLoadList();
        }
  
	}
}
