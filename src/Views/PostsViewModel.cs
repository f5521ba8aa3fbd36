/*
 * Drives a posts page with three fixed tabs (all, unread, favorites) and optional per-feed tabs,
 * each holding posts grouped by an elapsed-time label. Items come from the application's RSS
 * store, filtered by an optional category or feed name, labelled by EllapsedTimeConverterDay,
 * grouped, and given row types in newest-first order. InitItemCollection must run first, because
 * the All, UnRead and Favorites setters write into tabs 0 to 2; Load then picks the tab and marks
 * the page loaded, LoadItems builds feed tabs, and RefreshItems rebuilds the fixed tabs. Messenger
 * notifications arrive through weakly referencing forwarders and refresh favorites or unread rows,
 * or insert newly downloaded posts in place. Commands mark posts read or favorite, scroll to the
 * first unread post and open the detail page with the current tab's list.
 */
namespace EvsaVia.Views
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Globalization;
    using System.Linq;
    using System.Windows.Input;

    using EvsaVia.Converters;
    using EvsaVia.Model;
    using EvsaVia.Messaging;

    using GalaSoft.MvvmLight.Messaging;

    using NExtensions;
    using NExtensions.Input;
    using NExtensions.Phone;
    using NExtensions.ViewModel;

    #endregion Using Directives

    /// <summary>
    /// The selected tab, title, filters and load flag live in the base class's state store through
    /// LoadState and SaveState. The three tab collections and the two counter labels are plain
    /// fields, mirrored into ItemsCollection by their setters.
    /// </summary>
    public class PostsViewModel : PhoneViewModel
    {
        #region Fields

        /// <summary>
        /// Grouped rows of tab 0. The All setter stores this same instance as
        /// ItemsCollection[0].Collection, so in-place inserts by NewItemsDownloaded show on that
        /// tab without a reassignment.
        /// </summary>
        private ObservableCollection<Grouping<string, PostRow>> all;

        /// <summary>
        /// Grouped favorite rows, mirrored into ItemsCollection[2] by the Favorites setter.
        /// </summary>
        private ObservableCollection<Grouping<string, PostRow>> favorites;

        /// <summary>
        /// The three forwarder fields keep each forwarder reachable for as long as this view model
        /// lives, while the forwarders themselves reference it only weakly.
        /// </summary>
        private WeakFavoritesItemForwarder favoritesItemForwarder;

        /// <summary>
        /// Label of the favorites tab, also written into ItemsCollection[2].Title; RefreshFavorites
        /// puts the count into it.
        /// </summary>
        private string favoritesString;

        private bool isInGroupView;

        private WeakItemRefreshedForwarder itemsRefreshedForwarder;

        /// <summary>
        /// Set to a row and straight back to null by DoGoToFirstUnread, so each request raises a
        /// change even when the same row is requested twice.
        /// </summary>
        private object postRowToScroll;

        private WeakReadItemForwarder readItemForwarder;

        /// <summary>
        /// Grouped unread rows, mirrored into ItemsCollection[1] by the UnRead setter.
        /// </summary>
        private ObservableCollection<Grouping<string, PostRow>> unRead;

        private string unreadString;

        /// <summary>
        /// Turns a PubDate into the string used both as EllapsedTime and as the group key; posts
        /// with equal strings share a group.
        /// </summary>
        private EllapsedTimeConverterDay ellapsedTimeConverter;

        #endregion Fields

        public PostsViewModel()
        {
            this.ellapsedTimeConverter = new EllapsedTimeConverterDay();
            // GoToFirstUnread and MarkAllAsRead share one predicate, so both are enabled only
            // while the current tab holds an unread row.
            this.GoToFirstUnread = new Command(this.DoGoToFirstUnread, () => this.CanGoToFirstUnread);
            // Group view needs the current tab to hold at least one group and the view not to be
            // in group view already.
            this.DisplayGroupView = new Command(this.DoDisplayGroupView, () => !this.IsInGroupView && this.CanGoToDate);
            this.ViewPost = new Command<ItemSummary>(this.DoViewPost);
            // Refresh is enabled only while the application view model reports being online.
            this.Refresh = new Command(this.DoRefresh, () => ApplicationViewModel.Instance.IsOnline);
            this.MarkAsRead = new Command<PostRow>(this.DoMarkAsRead);
            this.MarkAsUnread = new Command<PostRow>(this.DoMarkAsUnread);
            this.SetAsFavorite = new Command<PostRow>(this.DoSetAsFavorite);
            this.SetAsNotFavorite = new Command<PostRow>(this.DoSetAsNotFavorite);
            this.MarkAllAsRead = new Command(this.DoMarkAllAsRead, () => this.CanGoToFirstUnread);

            // Creating the forwarders registers them with the messenger; from here on favorites,
            // read and refreshed-items notifications reach this instance.
            this.favoritesItemForwarder = new WeakFavoritesItemForwarder(this);
            this.readItemForwarder = new WeakReadItemForwarder(this);
            this.itemsRefreshedForwarder = new WeakItemRefreshedForwarder(this);
        }

        #region Properties
        /// <summary>
        /// Replacing the collection also rebinds tab 0, so ItemsCollection must already hold at
        /// least three tabs when this setter runs.
        /// </summary>
        public ObservableCollection<Grouping<string, PostRow>> All
        {
            get
            {
                return this.all;
            }

            set
            {
                if (this.all != value)
                {
                    this.all = value;
                    this.ItemsCollection[0].Collection = value;
                    this.RaisePropertyChanged(n => n.All);
                }
            }
        }

        public Command DisplayGroupView { get; private set; }

        /// <summary>
        /// Rebinds tab 2 when replaced; needs the fixed tabs from InitItemCollection.
        /// </summary>
        public ObservableCollection<Grouping<string, PostRow>> Favorites
        {
            get
            {
                return this.favorites;
            }

            set
            {
                if (this.favorites != value)
                {
                    this.favorites = value;
                    this.ItemsCollection[2].Collection = value;
                    this.RaisePropertyChanged(n => n.Favorites);
                }
            }
        }

        /// <summary>
        /// Compared by string value, so writing the same count text again raises no change.
        /// </summary>
        public string FavoritesString
        {
            get
            {
                return this.favoritesString;
            }

            set
            {
                if (this.favoritesString != value)
                {
                    this.favoritesString = value;
                    this.ItemsCollection[2].Title = value;
                    this.RaisePropertyChanged(n => n.FavoritesString);
                }
            }
        }

        public Command GoToFirstUnread { get; private set; }

        public bool IsInGroupView
        {
            get
            {
                return this.isInGroupView;
            }

            set
            {
                if (this.isInGroupView != value)
                {
                    this.isInGroupView = value;
                    this.RaisePropertyChanged(n => n.IsInGroupView);
                }
            }
        }

        /// <summary>
        /// Held in the base class's state store rather than a field. Indexes 0, 1 and 2 are the
        /// all, unread and favorites tabs; any later index is a feed tab.
        /// </summary>
        public ObservableCollection<PivotPostList> ItemsCollection
        {
            get { return this.LoadState<ObservableCollection<PivotPostList>>(this.GetPropertyName(_ => _.ItemsCollection)); }
            set
            {
                if (this.ItemsCollection != value)
                {
                    this.SaveState(this.GetPropertyName(_ => _.ItemsCollection), value);
                    this.RaisePropertyChanged(n => n.ItemsCollection);
                }
            }
        }

        public ICommand MarkAllAsRead { get; private set; }

        public Command<PostRow> MarkAsRead { get; private set; }

        public Command<PostRow> MarkAsUnread { get; private set; }

        /// <summary>
        /// Reads 0 while ItemsCollection is null. The setter ignores negative values, a value equal
        /// to the current index, and any value given before ItemsCollection exists.
        /// </summary>
        public int PivotItemSelectedIndex
        {
            get
            {
                return this.ItemsCollection != null ? this.LoadState<int>(this.GetPropertyName(_ => _.PivotItemSelectedIndex)) : 0;
            }

            set
            {
                if (value >= 0 && this.PivotItemSelectedIndex != value)
                {
                    if (this.ItemsCollection != null)
                    {
                        var prioritizer = EvsaVia.Composition.IoC.Container.GetExportedValue<Prioritizer>();
                        if (prioritizer != null)
                        {
                            // For the three fixed tabs the prioritizer gets the page's feed
                            // filter, which may be null or empty on the unfiltered page; for a
                            // feed tab it gets that tab's title, e.g. selecting index 4 passes the
                            // title of the fifth tab.
                            switch (value)
                            {
                                case 0:
                                case 1:
                                case 2:
                                    prioritizer.RssName = this.rssFeed;
                                    break;
                                default:
                                    prioritizer.RssName = this.ItemsCollection[value].Title;
                                    break;
                            }
                        }

                        // The old tab is cleared before the new index is saved, because
                        // PivotItemSelectedIndex reads the stored index; after SaveState the same
                        // expression would point at the new tab.
                        this.ItemsCollection[this.PivotItemSelectedIndex].IsCurrent = false;
                        this.SaveState(this.GetPropertyName(_ => _.PivotItemSelectedIndex), value);
                        this.RaisePropertyChanged(n => n.PivotItemSelectedIndex);
                        // value is not compared with ItemsCollection.Count, so it must name an
                        // existing tab.
                        this.ItemsCollection[value].IsCurrent = true;

                        CommandManager.InvalidateRequerySuggested();
                    }
                }
            }
        }

        public object PostRowToScroll
        {
            get
            {
                return this.postRowToScroll;
            }

            set
            {
                if (this.postRowToScroll != value)
                {
                    this.postRowToScroll = value;
                    this.RaisePropertyChanged(n => n.PostRowToScroll);
                }
            }
        }

        public Command Refresh { get; private set; }

        /// <summary>
        /// Feed-name filter kept in state; when set, the page shows only that store's items and
        /// LoadItems builds no feed tabs.
        /// </summary>
        public string rssFeed
        {
            get { return this.LoadState<string>(this.GetPropertyName(_ => _.rssFeed)); }
            set { this.SaveState(this.GetPropertyName(_ => _.rssFeed), value); }
        }

        public Command<PostRow> SetAsFavorite { get; set; }

        public Command<PostRow> SetAsNotFavorite { get; set; }

        /// <summary>
        /// Page title, chosen by LoadTitle from category, feed or configuration.
        /// </summary>
        public string Title
        {
            get
            {
                return this.LoadState<string>(this.GetPropertyName(_ => _.Title));
            }

            set
            {
                if (this.Title != value)
                {
                    this.SaveState(this.GetPropertyName(_ => _.Title), value);
                    this.RaisePropertyChanged(n => n.Title);
                }
            }
        }

        /// <summary>
        /// Rebinds tab 1 when replaced; needs the fixed tabs from InitItemCollection.
        /// </summary>
        public ObservableCollection<Grouping<string, PostRow>> UnRead
        {
            get
            {
                return this.unRead;
            }

            set
            {
                if (this.unRead != value)
                {
                    this.unRead = value;
                    this.ItemsCollection[1].Collection = value;
                    this.RaisePropertyChanged(n => n.UnRead);
                }
            }
        }

        public string UnreadString
        {
            get
            {
                return this.unreadString;
            }

            set
            {
                if (this.unreadString != value)
                {
                    this.unreadString = value;
                    this.ItemsCollection[1].Title = value;
                    this.RaisePropertyChanged(n => n.UnreadString);
                }
            }
        }

        public Command<ItemSummary> ViewPost { get; private set; }

        internal bool CanGoToDate
        {
            get
            {
                // Stays false until All has been built by RefreshItems; after that it is true when
                // the current tab's collection has any group.
                if (this.All == null || this.ItemsCollection == null || this.ItemsCollection[this.PivotItemSelectedIndex] == null)
                {
                    return false;
                }

                var items = this.ItemsCollection[this.PivotItemSelectedIndex].Collection;
                return items != null && items.Any();
            }
        }

        /// <summary>
        /// Flattens the current tab's groups into rows and looks for any row whose post is unread;
        /// feed tabs count as well.
        /// </summary>
        internal bool CanGoToFirstUnread
        {
            get
            {
                if (this.All == null || this.ItemsCollection == null || this.ItemsCollection[this.PivotItemSelectedIndex] == null)
                {
                    return false;
                }

                var items = this.ItemsCollection[this.PivotItemSelectedIndex].Collection.SelectMany(d => d);
                return items.Any(d => !d.Item1.IsRead);
            }
        }

        /// <summary>
        /// Category filter, matched case-insensitively against each item's Categories; it takes
        /// precedence over rssFeed both for filtering and for the title.
        /// </summary>
        private string category
        {
            get { return this.LoadState<string>("category"); }
            set { this.SaveState("category", value); }
        }

        /// <summary>
        /// Set by Load; until then LoadItems and RefreshItems leave the fixed tabs unbuilt.
        /// </summary>
        private bool isLoaded
        {
            get { return this.LoadState<bool>("isLoaded"); }
            set { this.SaveState("isLoaded", value); }
        }

        #endregion Properties

        /// <summary>
        /// Raises two changes in a row, true then false, so a view listening to IsInGroupView sees
        /// a pulse while the property ends false and the command remains available.
        /// </summary>
        public void DoDisplayGroupView()
        {
            this.IsInGroupView = true;
            this.IsInGroupView = false;
        }

        /// <summary>
        /// This method only recomputes the unread count text; it does not rebuild the unread tab's
        /// rows.
        /// </summary>
        public void DoMarkAsRead(PostRow item)
        {
            if (item.Item1 != null)
            {
                item.Item1.IsRead = true;
            }

            this.RefreshUnread();
        }

        public void DoMarkAsUnread(PostRow item)
        {
            if (item.Item1 != null)
            {
                item.Item1.IsRead = false;
            }

            this.RefreshUnread();
        }

        /// <summary>
        /// Builds the three fixed tabs once. Only the first gets its title here, since tabs 1 and 2
        /// receive theirs from UnreadString and FavoritesString. Must run before the All, UnRead,
        /// Favorites, UnreadString or FavoritesString setters, which index into these tabs.
        /// </summary>
        public void InitItemCollection()
        {
            if (this.ItemsCollection == null)
            {
                this.ItemsCollection = new ObservableCollection<PivotPostList>();

                for (var i = 0; i < 3; i++)
                {
                    var pivotItem = new PivotPostList();
                    if (i == 0)
                    {
                        pivotItem.Title = Resx.Instance.Title_AllPosts;
                    }
                    this.ItemsCollection.Add(pivotItem);
                }
            }
        }

        /// <summary>
        /// Builds or refreshes one tab per configured feed, then marks the selected tab current,
        /// resets the counter labels and, once loaded, rebuilds the three fixed tabs.
        /// </summary>
        public void LoadItems()
        {
            // Feed tabs exist only on the unfiltered page and only when the configuration asks to
            // display feeds.
            if (string.IsNullOrEmpty(this.category) && string.IsNullOrEmpty(this.rssFeed) && Configuration.Instance.DisplayFeeds)
            {
                // Feeds are visited by ascending Rank, so new tabs are appended in rank order
                // after the fixed ones; a tab already present is matched by title and reused.
                foreach (var item in Configuration.Instance.RssFeeds.OrderBy(d => d.Rank))
                {
                    var pivotItem = this.ItemsCollection.FirstOrDefault(d => d.Title == item.Name);
                    if (pivotItem == null)
                    {
                        pivotItem = new PivotPostList { Title = item.Name };
                        this.ItemsCollection.Add(pivotItem);
                    }

                    pivotItem.Title = item.Name;
                    var currentstore = ApplicationViewModel.Instance.RssStore.ItemStores.FirstOrDefault(d => d.Name == item.Name);
                    if (currentstore != null)
                    {
                        foreach (var currentitem in currentstore.Items)
                        {
                            if (currentitem != null)
                            {
                                // EllapsedTime is written back onto each item, so the grouping
                                // below and later refreshes use a label computed now.
                                currentitem.EllapsedTime = (string)this.ellapsedTimeConverter.Convert(currentitem.PubDate, typeof(string), null, CultureInfo.CurrentCulture);
                            }
                        }

                        // GroupBy keeps groups in the order their first item appears in the store,
                        // so group order follows the store's item order while row types below
                        // follow PubDate.
                        var feedGroups = currentstore.Items.GroupBy(i => i.EllapsedTime, i => new PostRow { Item1 = i })
                                .Select(grp => new Grouping<string, PostRow>(grp.Key, grp.GetEnumerator())).ToObservableCollection();

                        // Row types are assigned over all rows newest first across groups, so the
                        // pattern runs on continuously instead of restarting in each group.
                        this.ComputePostRowTypes(feedGroups.SelectMany(d => d).OrderByDescending(d => d.Item1.PubDate).ToArray());
                        pivotItem.Collection = feedGroups;
                    }
                    else
                    {
                        // A configured feed without a matching store still gets a tab, with an
                        // empty collection.
                        pivotItem.Collection = new ObservableCollection<Grouping<string, PostRow>>();
                    }
                }
            }

            // The selected index must already exist in ItemsCollection here.
            this.ItemsCollection[this.PivotItemSelectedIndex].IsCurrent = true;
            // Labels first show no count; RefreshItems, when loaded, replaces them with counts.
            this.UnreadString = string.Format(Resx.Instance.Main_Menu_NotRead, string.Empty);
            this.FavoritesString = string.Format(Resx.Instance.Main_Menu_Favorites, string.Empty);
            if (this.isLoaded)
            {
                this.RefreshItems(true, true, true);
            }

            this.RaisePropertyChanged(_ => _.CanGoToDate);
        }

        /// <summary>
        /// Rebuilds the chosen fixed tabs from the store when loaded; the flags let message
        /// handlers rebuild only the favorites or only the unread tab. Counter labels are
        /// recomputed on every loaded call whatever the flags are.
        /// </summary>
        public void RefreshItems(bool refreshAll, bool refreshUnread, bool refreshFavorites)
        {
            if (this.isLoaded)
            {
                // ALL
                IEnumerable<ItemSummary> source;
                // Category wins over feed. With a feed filter, a store with exactly that name must
                // exist, as First throws otherwise.
                if (!string.IsNullOrEmpty(this.category))
                {
                    source = ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items).Where(i => i.Categories != null && i.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase)).OrderByDescending(i => i.PubDate);
                }
                else if (!string.IsNullOrEmpty(this.rssFeed))
                {
                    source = ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed).Items.OrderByDescending(i => i.PubDate);
                }
                else
                {
                    source = ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items).OrderByDescending(i => i.PubDate);
                }

                // source is a deferred LINQ query, so each grouping below re-runs the filter and
                // sort; the labels set here are still seen by those runs because they are stored
                // on the items.
                foreach (var item in source)
                {
                    if (item != null)
                    {
                        item.EllapsedTime = (string)this.ellapsedTimeConverter.Convert(item.PubDate, typeof(string), null, CultureInfo.CurrentCulture);
                    }
                }

                if (refreshAll)
                {
                    // Since source is sorted newest first, groups come out newest first; e.g.
                    // posts at 10:00 and 9:30 with the same label and one from yesterday give two
                    // groups, the shared label first.
                    var allGroups = source.GroupBy(item => item.EllapsedTime, item => new PostRow { Item1 = item })
                                .Select(g => new Grouping<string, PostRow>(g.Key, g.GetEnumerator())).ToList();

                    this.ComputePostRowTypes(allGroups.SelectMany(d => d).OrderByDescending(d => d.Item1.PubDate));
                    this.All = allGroups.ToObservableCollection();
                }

                // NOT READ
                if (refreshUnread)
                {
                    // Filters on IsRead at the time of the call, so a row read later stays on this
                    // tab until the next unread refresh.
                    var unreadGroups = source.Where(item => !item.IsRead)
                        .GroupBy(item => item.EllapsedTime, item => new PostRow { Item1 = item })
                        .Select(g => new Grouping<string, PostRow>(g.Key, g.GetEnumerator())).ToList();

                    this.ComputePostRowTypes(unreadGroups.SelectMany(d => d).OrderByDescending(d => d.Item1.PubDate));
                    this.UnRead = unreadGroups.ToObservableCollection();
                }

                // FAVORITES
                if (refreshFavorites)
                {
                    var favoriteGroups = source.Where(item => item.IsFavorite)
                        .GroupBy(item => item.EllapsedTime, item => new PostRow { Item1 = item })
                        .Select(g => new Grouping<string, PostRow>(g.Key, g.GetEnumerator())).ToList();

                    this.ComputePostRowTypes(favoriteGroups.SelectMany(d => d).OrderByDescending(d => d.Item1.PubDate));
                    this.Favorites = favoriteGroups.ToObservableCollection();
                }

                // Counts come from the whole store under the page's filters, not from the rows
                // just built.
                this.RefreshUnread();
                this.RefreshFavorites();
            }

            // Runs even when not loaded, so command availability is re-evaluated either way.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Any change in a store's item list rebuilds through LoadItems; ItemsChangedListener
        /// forwards these events here.
        /// </summary>
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.LoadItems();
        }

        internal void Load(string action)
        {
            // The tab is chosen before loading so LoadItems marks the right tab current; "notread"
            // gives 1, "favorites" gives 2, and anything else, null included, gives 0. If
            // ItemsCollection is still null the setter ignores the choice.
            switch (action)
            {
                case "notread":
                    this.PivotItemSelectedIndex = 1;
                    break;
                case "favorites":
                    this.PivotItemSelectedIndex = 2;
                    break;
                default:
                    this.PivotItemSelectedIndex = 0;
                    break;
            }
            // isLoaded has to be set before LoadItems, which calls RefreshItems only when it is
            // true.
            this.isLoaded = true;
            this.LoadItems();
        }

        /// <summary>
        /// Both filters are stored even when empty, so a call without arguments clears earlier
        /// filters; the title prefers category, then feed, then the configured title.
        /// </summary>
        internal void LoadTitle(string category = null, string rssFeed = null)
        {
            this.category = category;
            this.rssFeed = rssFeed;
            if (!string.IsNullOrEmpty(category))
            {
                this.Title = category;
            }
            else if (!string.IsNullOrEmpty(rssFeed))
            {
                this.Title = rssFeed;
            }
            else
            {
                this.Title = Configuration.Instance.Title;
            }
        }

        /// <summary>
        /// Inserts freshly downloaded items into the existing All and UnRead groups, and on the
        /// unfiltered page into feed tabs, without rebuilding them. Nothing happens until All has
        /// been built. Favorites are not touched.
        /// </summary>
        internal void NewItemsDownloaded(ItemSummary[] itemSummary)
        {
            if (itemSummary != null && itemSummary.Length > 0 && this.All != null)
            {
                int index = 0;
                if (!string.IsNullOrEmpty(this.category))
                {
                    // The category filter is applied first; with a feed filter only items already
                    // in that store are kept, so both filters can narrow the same batch.
                    itemSummary = itemSummary.Where(d => d.Categories != null && d.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase)).ToArray();
                }

                if (!string.IsNullOrEmpty(this.rssFeed))
                {
                    var currentstore = ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed);
                    if (currentstore != null)
                    {
                        itemSummary = itemSummary.Where(d => currentstore.Items.Contains(d)).ToArray();
                    }
                }

                foreach (var item in itemSummary)
                {
                    if (item != null)
                    {
                        item.EllapsedTime = (string)this.ellapsedTimeConverter.Convert(item.PubDate, typeof(string), null, CultureInfo.CurrentCulture);
                    }
                }

                // Each item is placed by PubDate among what is already shown, keeping newest-first
                // order in every tab it joins.
                foreach (var item in itemSummary)
                {
                    Grouping<string, PostRow> currentitemMatch = this.All.FirstOrDefault(d => d.Key == item.EllapsedTime);
                    if (currentitemMatch == null)
                    {
                        // The new group's position is the number of groups whose first row is
                        // newer. E.g. groups led by 10:00, 9:00 and 8:00 and an item at 8:30 give
                        // 2, so the new group lands before the 8:00 group. This relies on each
                        // group's first row being its newest.
                        index = this.All.Count(d => d.ElementAtOrDefault(0).Item1.PubDate > item.PubDate);
                        this.All.Insert(index, new Grouping<string, PostRow>(item.EllapsedTime, new[] { new PostRow { Item1 = item } }));
                    }
                    else
                    {
                        // Within an existing group the row goes after every newer row; e.g. rows
                        // at 10:00 and 9:00 and an item at 9:30 give index 1.
                        index = currentitemMatch.Count(d => d.Item1.PubDate > item.PubDate);
                        currentitemMatch.Insert(index, new PostRow { Item1 = item });
                    }

                    // Every new item is added to UnRead without checking its IsRead flag.
                    Grouping<string, PostRow> currentRead = this.UnRead.FirstOrDefault(d => d.Key == item.EllapsedTime);
                    if (currentRead == null)
                    {
                        index = this.UnRead.Count(d => d.ElementAtOrDefault(0).Item1.PubDate > item.PubDate);
                        this.UnRead.Insert(index, new Grouping<string, PostRow>(item.EllapsedTime, new[] { new PostRow { Item1 = item } }));
                    }
                    else
                    {
                        index = currentRead.Count(d => d.Item1.PubDate > item.PubDate);
                        currentRead.Insert(index, new PostRow { Item1 = item });
                    }

                    // On the unfiltered page with feeds displayed, each new post also goes to its
                    // feed's tab, which is created on first use with an empty collection.
                    if (string.IsNullOrEmpty(this.category) && string.IsNullOrEmpty(this.rssFeed) && Configuration.Instance.DisplayFeeds)
                    {
                        var currentPivot = this.ItemsCollection.FirstOrDefault(d => d.Title == item.RssFeedName);
                        if (currentPivot == null)
                        {
                            currentPivot = new PivotPostList { Title = item.RssFeedName, Collection = new ObservableCollection<Grouping<string, PostRow>>() };
                            this.ItemsCollection.Add(currentPivot);
                        }

                        Grouping<string, PostRow> currentPivotItem = currentPivot.Collection.FirstOrDefault(d => d.Key == item.EllapsedTime);
                        if (currentPivotItem == null)
                        {
                            index = currentPivot.Collection.Count(d => d.ElementAtOrDefault(0).Item1.PubDate > item.PubDate);
                            currentPivot.Collection.Insert(index, new Grouping<string, PostRow>(item.EllapsedTime, new[] { new PostRow { Item1 = item } }));
                        }
                        else
                        {
                            index = currentPivotItem.Count(d => d.Item1.PubDate > item.PubDate);
                            currentPivotItem.Insert(index, new PostRow { Item1 = item });
                        }
                    }
                }

                // Inserts shift row positions, so row types are reassigned over All and UnRead in
                // newest-first order; feed tabs keep the types they had.
                this.ComputePostRowTypes(this.All.SelectMany(d => d).OrderByDescending(d => d.Item1.PubDate));
                this.ComputePostRowTypes(this.UnRead.SelectMany(d => d).OrderByDescending(d => d.Item1.PubDate));

                this.RefreshUnread();
            }
        }

        /// <summary>
        /// Counts favorites in the feed's store, or in all stores, keeping only items in the
        /// category when one is set, and puts the count in parentheses, e.g. 3 becomes "(3)", into
        /// the favorites resource format.
        /// </summary>
        internal void RefreshFavorites()
        {
            int nbFavorites = 0;
            // With a feed filter, a store with that name must exist, as First throws otherwise.
            var items = string.IsNullOrEmpty(this.rssFeed) ? ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items) : ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed).Items;

            if (items != null && items.Count() > 0)
            {
                nbFavorites = items.Count(d => d.IsFavorite && (string.IsNullOrEmpty(this.category) || (d.Categories != null && d.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase))));
            }

            this.FavoritesString = string.Format(Resx.Instance.Main_Menu_Favorites, "(" + nbFavorites + ")");
        }

        /// <summary>
        /// Same counting as RefreshFavorites but for unread items, written into the not-read
        /// resource format, e.g. "(12)".
        /// </summary>
        internal void RefreshUnread()
        {
            int nbNotRead = 0;
            var items = string.IsNullOrEmpty(this.rssFeed) ? ApplicationViewModel.Instance.RssStore.ItemStores.SelectMany(d => d.Items) : ApplicationViewModel.Instance.RssStore.ItemStores.First(d => d.Name == this.rssFeed).Items;

            if (items != null && items.Count() > 0)
            {
                nbNotRead = items.Count(d => !d.IsRead && (string.IsNullOrEmpty(this.category) || (d.Categories != null && d.Categories.Contains(this.category, StringComparer.OrdinalIgnoreCase))));
            }

            this.UnreadString = string.Format(Resx.Instance.Main_Menu_NotRead, "(" + nbNotRead + ")");
        }

        /// <summary>
        /// Cycles rowTypePattern over the rows in the order given: row n gets entry n modulo the
        /// pattern length, so with four entries the fifth row takes entry 0 again. Null input or an
        /// empty pattern leaves all types unchanged.
        /// </summary>
        public void ComputePostRowTypes(IEnumerable<PostRow> postRows)
        {
            if (postRows != null && rowTypePattern != null && rowTypePattern.Any())
            {
                int i = 0;
                foreach (var postRow in postRows)
                {
                    postRow.Type = rowTypePattern[i++ % rowTypePattern.Length];
                }
            }
        }

        /// <summary>
        /// Its length sets the cycle used by ComputePostRowTypes; with every entry equal, each row
        /// gets the same type.
        /// </summary>
        private PostRowType[] rowTypePattern = new[] { PostRowType.Left, PostRowType.Left, PostRowType.Left, PostRowType.Left }; 

        #region Commands

        /// <summary>
        /// Pulses PostRowToScroll with the first unread row of the current tab in group order, then
        /// clears it. First throws when no row is unread, a case the command's predicate excludes
        /// when it is checked.
        /// </summary>
        private void DoGoToFirstUnread()
        {
            var items = this.ItemsCollection[this.PivotItemSelectedIndex].Collection.SelectMany(d => d);
            this.PostRowToScroll = items.First(d => !d.Item1.IsRead);
            this.PostRowToScroll = null;
        }

        /// <summary>
        /// Marks both posts of every row on the current tab as read. The rows are copied to an
        /// array first, so the loop runs over a fixed snapshot.
        /// </summary>
        private void DoMarkAllAsRead()
        {
            var items = this.ItemsCollection[this.PivotItemSelectedIndex].Collection.SelectMany(d => d);
            if (items != null)
            {
                var array = items.ToArray();

                // The static lock flag is held for the whole loop and cleared in finally, so it is
                // reset even if a setter throws; a single notification with null follows the loop.
                PostItemReadNotification.LockSendPostItemReadNotification = true;
                try
                {
                    foreach (var item in array)
                    {
                        if (item.Item1 != null)
                        {
                            item.Item1.IsRead = true;
                        }
                        if (item.Item2 != null)
                        {
                            item.Item2.IsRead = true;
                        }
                    }
                }
                finally
                {
                    PostItemReadNotification.LockSendPostItemReadNotification = false;
                }

                PostItemReadNotification.SendPostItemReadNotification(null);
            }

            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only starts a download refresh; this page changes when an ItemsRefreshedNotification
        /// reaches WeakItemRefreshedForwarder.
        /// </summary>
        private void DoRefresh()
        {
            ApplicationViewModel.Instance.DownloadManager.Refresh();
        }

        /// <summary>
        /// A null post is skipped, but the favorites count is recomputed either way.
        /// </summary>
        private void DoSetAsFavorite(PostRow post)
        {
            if (post != null)
            {
                post.Item1.IsFavorite = true;
            }
            this.RefreshFavorites();
        }

        /// <summary>
        /// Mirror of DoSetAsFavorite: a null post is skipped and the count is always recomputed.
        /// </summary>
        private void DoSetAsNotFavorite(PostRow post)
        {
            if (post != null)
            {
                post.Item1.IsFavorite = false;
            }
            this.RefreshFavorites();
        }

        /// <summary>
        /// Passes the detail page the selected post, every post on the current tab in displayed
        /// order, an action naming the tab, the category and a feed name. For the fixed tabs the
        /// feed is the page's filter; for a feed tab both action and feed become that tab's title.
        /// </summary>
        private void DoViewPost(ItemSummary summary)
        {
            ItemSummary[] items;

            var currentFeed = this.rssFeed;
            string action;
            switch (this.PivotItemSelectedIndex)
            {
                case 0:
                    action = "all";
                    items = this.All.SelectMany(d => d).Select(d => d.Item1).ToArray();
                    break;
                case 1:
                    items = this.UnRead.SelectMany(d => d).Select(d => d.Item1).ToArray();
                    action = "notread";
                    break;
                case 2:
                    items = this.Favorites.SelectMany(d => d).Select(d => d.Item1).ToArray();
                    action = "favorites";
                    break;
                default:
                    action = this.ItemsCollection[this.PivotItemSelectedIndex].Title;
                    currentFeed = this.ItemsCollection[this.PivotItemSelectedIndex].Title;
                    items = this.ItemsCollection[this.PivotItemSelectedIndex].Collection.SelectMany(d => d).Select(d => d.Item1).ToArray();
                    break;
            }

            ApplicationViewModel.Instance.NavigationService.Navigate(
                new Uri("/Views/PostDetail.xaml", UriKind.Relative),
                Tuple.Create(summary, items, action, this.category, currentFeed));
        }

        #endregion Commands

        #region Listeners

        /// <summary>
        /// Subscribes to item-list changes of every store present when it is built and forwards
        /// them to the view model while it lives. Only a weak reference is held, and the first
        /// change after the view model is collected detaches the handler from every current store.
        /// </summary>
        private class ItemsChangedListener
        {
            /// <summary>
            /// Enables using a weak reference for the ViewModel instance (source) on its own listener.
            /// </summary>
            private readonly WeakReference source;

            public ItemsChangedListener(PostsViewModel vm)
            {
                this.source = new WeakReference(vm);
                foreach (var item in ApplicationViewModel.Instance.RssStore.ItemStores)
                {
                    item.Items.CollectionChanged += this.Items_CollectionChanged;
                }
            }

            private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
            {
                // This is the actual listener.
                var vm = source.Target as PostsViewModel;
                if (vm == null)
                {
                    // Looks like the GC has already finalized the subject ViewModel.
                    foreach (var item in ApplicationViewModel.Instance.RssStore.ItemStores)
                    {
                        item.Items.CollectionChanged -= this.Items_CollectionChanged;
                    }
                }
                else
                {
                    vm.Items_CollectionChanged(sender, e);
                }
            }
        }

        /// <summary>
        /// Enables using a weak reference for the message recipient (the vm parameter).
        /// </summary>
        private class WeakFavoritesItemForwarder
        {
            private WeakReference wr;

            /// <summary>
            /// Registers the forwarder, not the view model, with the default messenger; each
            /// favorites notification rebuilds only the favorites tab, and once the view model is
            /// gone the next message unregisters the forwarder.
            /// </summary>
            public WeakFavoritesItemForwarder(PostsViewModel vm)
            {
                this.wr = new WeakReference(vm);
                Messenger.Default.Register<PostItemFavoritesNotification>(this,
                    _ =>
                    {
                        var viewModel = this.wr.Target as PostsViewModel;
                        if (viewModel != null)
                        {
                            viewModel.RefreshItems(false, false, true);
                        }
                        else
                        {
                            Messenger.Default.Unregister(this);
                        }
                    });
            }
        }

        /// <summary>
        /// Enables using a weak reference for the message recipient (the vm parameter).
        /// </summary>
        private class WeakItemRefreshedForwarder
        {
            private WeakReference wr;

            /// <summary>
            /// Each items-refreshed notification hands its new items to NewItemsDownloaded; once
            /// the view model is collected, the next message unregisters this forwarder.
            /// </summary>
            public WeakItemRefreshedForwarder(PostsViewModel vm)
            {
                this.wr = new WeakReference(vm);
                Messenger.Default.Register<ItemsRefreshedNotification>(this,
                    d =>
                    {
                        var viewModel = this.wr.Target as PostsViewModel;
                        if (viewModel != null)
                        {
                            viewModel.NewItemsDownloaded(d.NewItems);
                        }
                        else
                        {
                            Messenger.Default.Unregister(this);
                        }
                    });
            }
        }

        /// <summary>
        /// Enables using a weak reference for the message recipient (the vm parameter).
        /// </summary>
        private class WeakReadItemForwarder
        {
            private WeakReference wr;

            /// <summary>
            /// Each read notification rebuilds only the unread tab and the counters; once the view
            /// model is collected, the next message unregisters this forwarder.
            /// </summary>
            public WeakReadItemForwarder(PostsViewModel vm)
            {
                this.wr = new WeakReference(vm);
                Messenger.Default.Register<PostItemReadNotification>(this,
                    _ =>
                    {
                        var viewModel = this.wr.Target as PostsViewModel;
                        if (viewModel != null)
                        {
                            viewModel.RefreshItems(false, true, false);
                        }
                        else
                        {
                            Messenger.Default.Unregister(this);
                        }
                    });
            }
        }

        #endregion Listeners
    }
}
