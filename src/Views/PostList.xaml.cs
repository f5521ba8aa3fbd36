using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NExtensions;

namespace EvsaVia.Views
{
    public partial class PostList : UserControl
    {
        /// <summary>
        /// isListLoaded makes LoadList run once until Unload; isLoading lets StopLoadList cancel a
        /// pending delayed bind.
        /// </summary>
        bool isListLoaded;
        bool isLoading;

        public PostList()
        {
            InitializeComponent();
        }

        internal void LoadList()
        {
            if (!isListLoaded)
            {
                isLoading = true;
                isListLoaded = true;

                progressBar.IsIndeterminate = true;
                progressBar.Visibility = Visibility.Visible;
                Action a = SetListBinding;

                // The binding is deferred so the pivot can finish its swipe before the groups load.
                a.Delay(TimeSpan.FromSeconds(1));
            }
        }

        /// <summary>
        /// A still-pending SetListBinding returns without binding once isLoading is cleared.
        /// </summary>
        internal void StopLoadList()
        {
            isLoading = false;
            EndLoad();
        }

        /// <summary>
        /// Drops the groups of a tab the user has left; the next LoadList binds them again.
        /// </summary>
        internal void Unload()
        {
            StopLoadList();
            list.ClearValue(Microsoft.Phone.Controls.LongListSelector.ItemsSourceProperty);
            isListLoaded = false;
        }

        void EndLoad()
        {
            if (!isLoading)
            {
                LayoutUpdated -= PostList_LayoutUpdated;
                progressBar.Visibility = Visibility.Collapsed;
                progressBar.IsIndeterminate = false;
            }
        }

        void SetListBinding()
        {
            if (!isLoading)
            {
                return;
            }
            // Cleared before hooking LayoutUpdated so the first layout pass after binding ends the
            // load. The DataContext is the tab's PivotPostList.
            isLoading = false;
            LayoutUpdated += PostList_LayoutUpdated;
            list.SetBinding(Microsoft.Phone.Controls.LongListSelector.ItemsSourceProperty, new Binding("Collection"));
        }

        void PostList_LayoutUpdated(object sender, EventArgs e)
        {
            EndLoad();
        }
    }
}
