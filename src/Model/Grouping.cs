using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvsaVia.Model
{
    /// <summary>
    /// Class used to group elements.
    /// </summary>
    /// <typeparam name="TKey">The type of the key.</typeparam>
    /// <typeparam name="TElement">The type of the element.</typeparam>
    public class Grouping<TKey, TElement> : ObservableCollection<TElement>, IGrouping<TKey, TElement>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Grouping&lt;TKey, TElement&gt;"/> class with the given key.
        /// </summary>
        /// <param name="key">The key.</param>
        public Grouping(TKey key)
        {
            // Key is set only in constructors and its setter is private, so a group never changes
            // key after creation.
            Key = key;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Grouping&lt;TKey, TElement&gt;"/> class with the given key and element.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="element">The element.</param>
        public Grouping(TKey key, TElement element)
        {
            Key = key;
            Add(element);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Grouping&lt;TKey, TElement&gt;"/> class with the given key and elements.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="elements">The elements.</param>
        public Grouping(TKey key, IEnumerable<TElement> elements)
        {
            Key = key;
            // A null sequence throws here, unlike the enumerator overload, which treats null as
            // empty.
            foreach (TElement elem in elements)
                Add(elem);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Grouping&lt;TKey, TElement&gt;"/> class with the given key and elements.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="elements">The elements.</param>
        public Grouping(TKey key, IEnumerator<TElement> elements)
        {
            Key = key;
            // A null enumerator gives an empty group instead of throwing.
            if (elements == null)
                return;

            // Consumes the enumerator from its current position and leaves it exhausted. It is not
            // reset or disposed.
            while (elements.MoveNext())
                Add(elements.Current);
        }

        #region IGrouping<TKey,TElement> Members

        /// <summary>
        /// Gets the key of the <see cref="IGrouping&lt;TKey,TElement&gt;"/>
        /// </summary>
        public TKey Key { get; private set; }

        #endregion

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.Collections.IEnumerator"/> that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            // Explicit non-generic implementation that forwards to the collection's own
            // enumerator.
            return this.GetEnumerator();
        }

        /// <summary>
        /// Gets a value indicating whether this instance has items.
        /// </summary>
        /// <value><c>true</c> if this instance has items; otherwise, <c>false</c>.</value>
        public bool HasItems {get{return this.Count > 0;}}
    }
}
