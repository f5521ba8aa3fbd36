/*
 * Keeps the feed item stores for serialization and derives from their categories a sorted,
 * lowercase, de-duplicated category list, a set of letter groups and a flat sorted list, notifying
 * bindings as they change. RefreshCategories builds these views and runs when ItemStores is
 * assigned, when that collection changes, and when a CategoriesChanged message arrives through a
 * listener that holds the store only weakly. Refreshes add missing categories at their sorted
 * position and never remove any. Change events are raised directly when the calling thread has
 * dispatcher access and otherwise passed to BeginInvokeOnUIDispatcher.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using EvsaVia.Messaging;
using GalaSoft.MvvmLight.Messaging;
using NExtensions;
using NExtensions.Collections.ObjectModel;
using NExtensions.ViewModel;


namespace EvsaVia.Model
{
    [DataContract]
    public class RssStore : INotifyPropertyChanged
    {
        /// <summary>
        /// Assigning ItemStores goes through its setter, so the empty collection is subscribed and
        /// RefreshCategories runs once, creating an empty category list, the 27 letter groups and
        /// an empty flat list.
        /// </summary>
        public RssStore()
        {
            IsGroupedCategories = false;
            categoriesListener = new WeakCategoriesChangedListener(this);
            ItemStores = new ObservableCollection<ItemStore>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        ObservableCollection<string> categories;
        // Not serialized: loading the feeds rebuilds it, and a saved list would be appended to the
        // rebuilt one, doubling every category after a restart.
        public ObservableCollection<string> Categories
        {
            get { return categories; }
            set
            {
                // Replacing the list invalidates the three grouped views, so all four names are
                // raised; the views themselves are not recomputed here.
                if (categories != value)
                {
                    categories = value;
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.Categories));
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.GroupedCategories));
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.IsGroupedCategories));
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.FlatGroupedCategories));
                }
            }
        }


        WeakCategoriesChangedListener categoriesListener;
        /// <summary>
        /// Refers to the store only through a WeakReference; if a CategoriesChanged message arrives
        /// after the store has been collected, the listener unregisters itself instead of
        /// refreshing.
        /// </summary>
        class WeakCategoriesChangedListener
        {
            WeakReference wr;

            public WeakCategoriesChangedListener(RssStore store)
            {
                wr = new WeakReference(store);

                Messenger.Default.Register<CategoriesChanged>(this, _ =>
                {
                    var target = wr.Target as RssStore;
                    if (target != null)
                    {
                        target.RefreshCategories();
                    } else
                    {
                        Messenger.Default.Unregister(this);
                    }
                });
            }
        }

        /// <summary>
        /// One Grouping per character of categoryGroups, keyed by that character; RefreshCategories
        /// inserts each category into its group at its sorted position.
        /// </summary>
        public IEnumerable<Grouping<char, string>> GroupedCategories
        {
            get { return groupedCategories; }
            set
            {
                if (groupedCategories != value)
                {
                    groupedCategories = value;
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.GroupedCategories));
                }
            }
        }
        IEnumerable<Grouping<char, string>> groupedCategories;

        public IEnumerable<string> FlatGroupedCategories
        {
            get { return flatGroupedCategories; }
            set
            {
                if (flatGroupedCategories != value)
                {
                    flatGroupedCategories = value;
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.FlatGroupedCategories));
                }
            }
        }
        IEnumerable<string> flatGroupedCategories;

        /// <summary>
        /// '#' plus a to z gives 27 group keys; '#' collects every category whose first character
        /// maps to no letter.
        /// </summary>
        static readonly string categoryGroups = "#abcdefghijklmnopqrstuvwxyz";
        bool isGroupedCategories;
        public bool IsGroupedCategories
        {
            get { return isGroupedCategories; }
            set
            {
                if (isGroupedCategories != value)
                {
                    isGroupedCategories = value;
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.IsGroupedCategories));
                }
            }
        }

        ObservableCollection<ItemStore> itemStores;
        [DataMember(Order = 2)]
        public ObservableCollection<ItemStore> ItemStores
        {
            get { return itemStores; }
            set
            {
                if (itemStores != value)
                {
                    // Moving the handler from the old collection to the new one means only the
                    // current collection triggers refreshes.
                    if (itemStores != null) itemStores.CollectionChanged -= Items_CollectionChanged;
                    itemStores = value;
                    if (itemStores != null) itemStores.CollectionChanged += Items_CollectionChanged;

                    // A null value must not be assigned: RefreshCategories enumerates ItemStores,
                    // and LINQ throws ArgumentNullException on a null source.
                    RefreshCategories();
                    this.RaisePropertyChanged(this.GetPropertyName(_ => _.ItemStores));
                }
            }
        }
        /// <summary>
        /// Order fixes the serialized sequence: LastCheck, then ItemStores, then Version.
        /// </summary>
        [DataMember(Order = 1)]
        public DateTime LastCheck { get; set; }

        public string LastCheckString { get { return LastCheck.ToString(); } }
        /// <summary>
        /// LastCheck raises nothing itself, so call this after changing it to update both the raw
        /// value and its string form.
        /// </summary>
        public void RaiseLastCheckChanged()
        {
            RaisePropertyChanged("LastCheck");
            RaisePropertyChanged("LastCheckString");
        }
        [DataMember(Order = 3)]
        public string Version { get; set; }
        /// <summary>
        /// Has no DataMember attribute, so it is not serialized.
        /// </summary>
        public bool IsDirty { get; set; }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // PropertyChanged is read when the action runs, not when it is created, so a deferred
            // call sees the handlers present at that moment.
            Action action = () =>
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            };
            if (Deployment.Current.Dispatcher.CheckAccess())
            {
                action();
                return;
            }
            action.BeginInvokeOnUIDispatcher();
        }

        char GetFirstChar(string cat)
        {
            // The category must be non-empty; an empty string throws here.
            char c = cat[0];
            // ASCII characters, digits and punctuation included, are returned unchanged; for
            // "1news" no group has key '1', so the caller falls back to '#'.
            if (c < 128)
            {
                return c;
            }
            else
            {
                // Accented letters map to their base letter, so "économie" lands in the 'e' group.
                if ("àâäåãáÂÄÀÅÃÁæÆ".Contains(c)) return 'a';
                if ("çÇ".Contains(c)) return 'c';
                if ("éèêëÉÊËÈ".Contains(c)) return 'e';
                if ("ïîìíÏÎÌÍ".Contains(c)) return 'i';
                if ("ñÑ".Contains(c)) return 'n';
                if ("öôóòõÓÔÖÒÕ".Contains(c)) return 'o';
                if ("š".Contains(c)) return 's';
                if ("ùûüúÜÛÙÚ".Contains(c)) return 'u';
                if ("ýÿ".Contains(c)) return 'y';
                if ("ž".Contains(c)) return 'z';
                return c;
            }
        }

        void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Other parts are notified before the category views are rebuilt.
            Messenger.Default.Send<FeedCollectionChangedNotification>(new FeedCollectionChangedNotification());
            RefreshCategories();
        }

        void RefreshCategories()
        {
            // First build: all categories, lowercased, de-duplicated and sorted.
            if (Categories == null)
            {
                Categories = new ObservableCollection<string>(
                    ItemStores.Where(a => a.Categories != null).SelectMany(a => a.Categories).Select(a => a.ToLower()).Distinct().OrderBy(a => a));
            }
            else
            {
                var correctCategories = ItemStores.Where(a => a.Categories != null).SelectMany(a => a.Categories).Select(a => a.ToLower()).Distinct();

                var newCategories = correctCategories.Where(a => !Categories.Contains(a)).ToArray();
                foreach (var item in newCategories)
                {
                    // The count of smaller entries is the sorted insertion point: with [art,
                    // news], "music" is greater only than "art", so it goes in at index 1.
                    var index = Categories.Count(a => a.CompareTo(item) < 0);
                    Categories.Insert(index, item);
                }

                // Inserting mutates the collection without assigning it, so the setter does not
                // fire and the dependent names are raised here.
                this.RaisePropertyChanged(this.GetPropertyName(_ => _.GroupedCategories));
                this.RaisePropertyChanged(this.GetPropertyName(_ => _.IsGroupedCategories));
                this.RaisePropertyChanged(this.GetPropertyName(_ => _.FlatGroupedCategories));
            }

            if (GroupedCategories == null)
            {
                var list = new List<Grouping<char, string>>();
                foreach (var c in categoryGroups)
                {
                    list.Add(new Grouping<char, string>(c));
                }
                GroupedCategories = list;
            }

            if (FlatGroupedCategories == null)
            {
                FlatGroupedCategories = new List<string>();
            }

            // Categories not yet placed in any group: on the first refresh every category, later
            // only newly seen ones.
            var firstrefreshcategories = ItemStores.Where(a => a.Categories != null).SelectMany(a => a.Categories).Select(a => a.ToLower()).Distinct().Where(cat => !GroupedCategories.Any(a => a.Contains(cat))).ToArray();
            // More than 8 newly placed categories in one refresh turn on grouped display; 9 set it
            // true, 8 do not. This method never sets it back to false.
            if (firstrefreshcategories.Count() > 8)
            {
                IsGroupedCategories = true;
            }


            var flatGroupedCategoriesList = FlatGroupedCategories.ToList();

            foreach (var cat in firstrefreshcategories)
            {
                // A category whose first character maps to no letter key goes into the '#' group.
                var group = groupedCategories.FirstOrDefault(a => a.Key == GetFirstChar(cat))
                            ?? groupedCategories.First(a => a.Key == '#');

                var index = group.Count(a => a.CompareTo(cat) < 0);
                group.Insert(index, cat);

                flatGroupedCategoriesList.Add(cat);
                // Re-sorting after every add keeps the flat list in default string order.
                flatGroupedCategoriesList.Sort();
            }

            // ToList produced a new list, so the reference always differs and the setter always
            // raises FlatGroupedCategories.
            FlatGroupedCategories = flatGroupedCategoriesList;
        }
    }
}
