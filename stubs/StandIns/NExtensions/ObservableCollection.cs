// Replacement for the NExtensions library (not available): an observable collection that can add a
// range and hold back its change notifications while it is being rebuilt.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;

namespace NExtensions.Collections.ObjectModel
{
    public class ObservableCollection<T> : System.Collections.ObjectModel.ObservableCollection<T>
    {
        int locks;
        bool changedWhileLocked;

        public ObservableCollection()
        {
        }

        public ObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        public void AddRange(IEnumerable<T> items)
        {
            LockCollectionChanged();
            try
            {
                foreach (var item in items)
                    Add(item);
            }
            finally
            {
                UnlockCollectionChanged();
            }
        }

        public void LockCollectionChanged()
        {
            lock (Items)
                locks++;
        }

        /// <summary>
        /// When the last lock is released after changes, one Reset tells listeners to read the
        /// collection again.
        /// </summary>
        public void UnlockCollectionChanged()
        {
            lock (Items)
            {
                if (locks == 0 || --locks > 0 || !changedWhileLocked)
                    return;
                changedWhileLocked = false;
            }
            base.OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            lock (Items)
            {
                if (locks > 0)
                {
                    changedWhileLocked = true;
                    return;
                }
            }
            base.OnCollectionChanged(e);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (locks == 0)
                base.OnPropertyChanged(e);
        }
    }
}
