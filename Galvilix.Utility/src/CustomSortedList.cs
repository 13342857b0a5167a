using System;
using System.Collections;

namespace Galvilix.Utility
{
	/// <summary>
	/// A sorted list of key and value that tells when an item comes or goes: ItemAdded and
	/// ItemRemoved are raised with the item as sender and its position in the list.
	/// </summary>
	public class CustomSortedList<TKey, TValue>
	{
		private SortedList mList;
		private IParentUserControl mParent;

		public event EventHandler<ItemOperationEventArgs> ItemAdded;
		public event EventHandler<ItemOperationEventArgs> ItemRemoved;

		/// <summary>
		/// comparer orders the keys; null orders them by their own IComparable.
		/// </summary>
		public CustomSortedList(IComparer comparer)
		{
			mList = comparer == null ? new SortedList() : new SortedList(comparer);
		}

		/// <summary>
		/// The control whose children the list holds; null for the top level.
		/// </summary>
		public IParentUserControl Parent
		{
			get { return mParent; }
			set { mParent = value; }
		}

		public int Count
		{
			get { return mList.Count; }
		}

		public TValue this[TKey key]
		{
			get { return (TValue)mList[key]; }
		}

		public void Add(TKey key, TValue value)
		{
			mList.Add(key, value);
			if (ItemAdded != null)
				ItemAdded(value, new ItemOperationEventArgs(mList.IndexOfKey(key), mParent));
		}

		public void Remove(TKey key)
		{
			int index = mList.IndexOfKey(key);
			if (index < 0)
				return;
			object value = mList.GetByIndex(index);
			mList.RemoveAt(index);
			if (ItemRemoved != null)
				ItemRemoved(value, new ItemOperationEventArgs(index, mParent));
		}

		public TValue GetByIndex(int index)
		{
			return (TValue)mList.GetByIndex(index);
		}

		public TKey GetKey(int index)
		{
			return (TKey)mList.GetKey(index);
		}

		public int IndexOfKey(TKey key)
		{
			return mList.IndexOfKey(key);
		}

		public int IndexOfValue(TValue value)
		{
			return mList.IndexOfValue(value);
		}
	}

	public class ItemOperationEventArgs : EventArgs
	{
		private int mPosition;
		private IParentUserControl mParent;

		public ItemOperationEventArgs(int position, IParentUserControl parent)
		{
			mPosition = position;
			mParent = parent;
		}

		/// <summary>
		/// Where the item stands (or stood) in its list.
		/// </summary>
		public int Position
		{
			get { return mPosition; }
		}

		public IParentUserControl Parent
		{
			get { return mParent; }
		}
	}

	public class ItemStateChangedEventArgs : EventArgs
	{
		private int mPosition;

		public ItemStateChangedEventArgs(int position)
		{
			mPosition = position;
		}

		public int Position
		{
			get { return mPosition; }
		}
	}

	public class SelectedItemChangedEventArgs : EventArgs
	{
		private IExtendedPanelKey mKey;
		private ICustomUserControl mValue;

		public SelectedItemChangedEventArgs(IExtendedPanelKey key, ICustomUserControl value)
		{
			mKey = key;
			mValue = value;
		}

		public IExtendedPanelKey Key
		{
			get { return mKey; }
		}

		public ICustomUserControl Value
		{
			get { return mValue; }
		}
	}
}
