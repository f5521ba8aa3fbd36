// Replacement for the NExtensions library (not available): the extension methods that hand work to
// the UI thread or the thread pool, and the sequence helpers.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using NExtensions.Collections.ObjectModel;

namespace NExtensions
{
    public static class ActionExtensions
    {
        public static void BeginInvokeOnUIDispatcher(this Action action)
        {
            Deployment.Current.Dispatcher.BeginInvoke(action);
        }

        public static void BeginInvokeOnUIDispatcher<T>(this Action<T> action, T argument)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => action(argument));
        }

        public static void QueueUserWorkItem(this Action action)
        {
            ThreadPool.QueueUserWorkItem(_ => action());
        }

        public static void QueueUserWorkItem<T>(this Action<T> action, T argument)
        {
            ThreadPool.QueueUserWorkItem(_ => action(argument));
        }
    }

    public static class EnumerableExtensions
    {
        public static void Foreach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items)
        {
            return new ObservableCollection<T>(items);
        }
    }
}
