/*
 * Extends ObservableCollection with a bulk add and a remove-from-front that change the underlying
 * Items list directly and then raise a single Reset notification, so bound views refresh once per
 * batch instead of once per element.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace SensorViewer.Common
{
    public class ObservableRangeCollection<T> : ObservableCollection<T>
    {
        public void AddRange(IEnumerable<T> collection)
        {
            if (collection == null)
                throw new ArgumentNullException("collection");

            foreach (T i in collection)
                Items.Add(i);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>
        /// count must not exceed Count, since RemoveAt(0) throws once the list is empty; a count of
        /// zero or less removes nothing but still raises Reset.
        /// </summary>
        public void RemoveFirstElements(int count)
        {
            for (int i = 0; i <count; i++)
                Items.RemoveAt(0);

            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public ObservableRangeCollection()
        {
        }

        public ObservableRangeCollection(IEnumerable<T> collection) : base(collection)
        {
        }
    }
}
