// Replacement for the NExtensions library (not available): navigation that keeps the navigations it
// made and hands a typed parameter to the page that takes it.
using System;
using System.Collections.Generic;

namespace NExtensions.Navigation
{
    public interface IPageWithParameters<T>
    {
        void Load(T parameters);
    }

    public class NavigationService
    {
        readonly Func<Uri, object> showPage;

        /// <param name="showPage">The frame: shows the page of a URI and returns it; none is shown
        /// when it is null.</param>
        public NavigationService(Func<Uri, object> showPage = null)
        {
            this.showPage = showPage;
            Navigations = new List<KeyValuePair<Uri, object>>();
        }

        /// <summary>
        /// Every navigation made, in order, with the parameter that went with it.
        /// </summary>
        public List<KeyValuePair<Uri, object>> Navigations { get; private set; }

        public void Navigate(Uri uri)
        {
            Navigate<object>(uri, null);
        }

        public void Navigate<T>(Uri uri, T parameters)
        {
            lock (Navigations)
                Navigations.Add(new KeyValuePair<Uri, object>(uri, parameters));
            var page = showPage == null ? null : showPage(uri) as IPageWithParameters<T>;
            if (page != null)
                page.Load(parameters);
        }
    }
}
