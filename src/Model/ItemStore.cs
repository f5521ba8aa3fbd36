/*
 * Serializable store of item summaries with a name, last-check time and category list. Categories
 * is derived: every change to the Items collection recomputes it as the sorted distinct union of
 * the items' categories. Each change sends CategoriesChanged and FeedCollectionChangedNotification
 * through the default Messenger. Property-change events are raised on the UI dispatcher.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using NExtensions.Collections.ObjectModel;
using NExtensions;
using NExtensions.ViewModel;
using System.Windows;
using EvsaVia.Messaging;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Specialized;

namespace EvsaVia.Model
{
    [DataContract]
    public class ItemStore : System.ComponentModel.INotifyPropertyChanged
    {
        public ItemStore()
        {
            Items = new ObservableCollection<ItemSummary>();
        }

        ObservableCollection<ItemSummary> items;
        [DataMember(Order=1)]
        public ObservableCollection<ItemSummary> Items
        {
            get 
	        {	        
		        return items;
	        }
	        set 
	        {
		        // Unhooks the old collection before swapping so only the current one drives
		        // category updates. Because hooking happens in the setter, a collection assigned
		        // during deserialization, which skips the constructor, is also tracked.
		        if(Items != null)
                    Items.CollectionChanged -= Items_CollectionChanged;
                items = value;
                if (Items != null)
                    Items.CollectionChanged += Items_CollectionChanged;
	        }
        }

        [DataMember(Order=4)]
        public DateTime LastCheck { get; set; }

        string[] categories;

        [DataMember(Order=2)]
        public string[] Categories
        {
            get
            {
                return categories;
            }
            set
            {
                // Arrays are compared by reference, and each recompute builds a new array, so
                // every collection change sends CategoriesChanged even when the contents are the
                // same.
                if (categories != value)
                {
                    categories = value;
                    Messenger.Default.Send(new CategoriesChanged());
                    this.RaisePropertyChanged(this.GetPropertyName(n => n.Categories));
                }
            }
        }

        string name;
        [DataMember(Order=3)]
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    this.RaisePropertyChanged(this.GetPropertyName(n => n.Name));
                }
            }
        }

        /// <summary>
        /// Raises a notification that the LastCheck has been changed.
        /// This is used when the property gets changed outside the model.
        /// </summary>
        public void RaiseLastCheckChanged()
        {
            this.RaisePropertyChanged("LastCheck");
            this.RaisePropertyChanged("LastCheckString");
        }

        /// <summary>
        /// The INotifyPropertyChanged event.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected virtual void RaisePropertyChanged(string propertyName)
        {
            Action action = () =>
                   {
                       if (PropertyChanged != null)
                           PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
                   };
            // On the UI thread the event fires immediately; otherwise it is queued through
            // BeginInvokeOnUIDispatcher, and PropertyChanged is checked only when it runs.
            if (Deployment.Current.Dispatcher.CheckAccess())
                action();
            else
                action.BeginInvokeOnUIDispatcher();
        }

        void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items whose Categories is null are skipped. For example, ["b","a"] and ["a"] yield
            // ["a","b"]. Assigning through the property sends CategoriesChanged before the
            // collection notification.
            Categories = Items.Where(i => i.Categories != null)
                              .SelectMany(i => i.Categories, (i, c) => c)
                              .Distinct()
                              .OrderBy(a => a)
                              .ToArray();
            Messenger.Default.Send(new FeedCollectionChangedNotification());
        }
        
    }
}
