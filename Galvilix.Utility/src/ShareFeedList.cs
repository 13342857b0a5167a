/*
 * Wraps a private List<ShareFeed> behind IList<ShareFeed> and passes every call straight to it,
 * taking no lock of its own. Threads that share one instance must lock the public SyncRoot around
 * each call and each whole enumeration. IndexOf, Contains and Remove match items by the default
 * equality of ShareFeed.
 */
using System;
using System.Collections.Generic;

namespace Galvilix.Utility
{
    // a Collection Class for ShareFeed Data structure
    // callers lock on SyncRoot when sharing the list between threads

    #region SyncronizedList<T> IList<T> interface
    public class ShareFeedList : IList<ShareFeed>
    {

        /// <summary>
        /// Never locked inside this class; it exists only as a shared lock token for callers.
        /// </summary>
        public readonly object SyncRoot = new object();
        private readonly List<ShareFeed> list = new List<ShareFeed>();

        /// <summary>
        /// Returns the first match in insertion order, or null when no feed matches.
        /// </summary>
        public ShareFeed Find(Predicate<ShareFeed> match)
        {
            return list.Find(match);
        }
        
        #region IList<ShareFeed> Members

        public int IndexOf(ShareFeed item)
        {
            return list.IndexOf(item);
        }

        public void Insert(int index, ShareFeed item)
        {
            list.Insert(index, item);
        }

        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the inner list.
        /// </summary>
        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public ShareFeed this[int index]
        {
            get
            {
                return list[index];
            }
            set
            {
                list[index] = value;
            }
        }

        #endregion

        #region ICollection<ShareFeed> Members

        public void Add(ShareFeed item)
        {
            list.Add(item);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(ShareFeed item)
        {
            return list.Contains(item);
        }

        public void CopyTo(ShareFeed[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return true; }
        }

        public bool Remove(ShareFeed item)
        {
            return list.Remove(item);
        }

        #endregion

        #region IEnumerable<ShareFeed> Members

        /// <summary>
        /// Changing the list while this enumerator is in use throws on the next step, so hold
        /// SyncRoot for the whole loop.
        /// </summary>
        public IEnumerator<ShareFeed> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return list.GetEnumerator();
        }

        #endregion
    }
    #endregion


}
