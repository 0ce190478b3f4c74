/*
 * Keeps CoordinationModelWrapper items in a private List and exposes them through the non-generic
 * IList, raising CollectionChanged after each change so bound views can update. Each change goes
 * to the list first, and the event follows only if that call returns without throwing. An indexed
 * set reports Replace with the old and new items, and Add and Insert report Add with no index.
 * Remove, RemoveAt and Clear all report Reset. The internal Add and Remove route through the IList
 * members so they raise the same events, and GetModel looks items up by path.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Autodesk.TeldeVan.Excalibur
{
	public sealed class CoordinationModelWrapperList : IList, INotifyCollectionChanged
	{
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		public CoordinationModelWrapperList()
		{
			m_CoordinationModels = new List<CoordinationModelWrapper>();
		}

		#region IList Members

		object IList.this[int index]
		{
			get
			{
				return ((IList)m_CoordinationModels)[index];
			}
			set
			{
				// The List's IList indexer does the work, so an out-of-range index or a value that
				// is not a CoordinationModelWrapper throws before any event is raised.
				object oldValue = ((IList)m_CoordinationModels)[index];
				((IList)m_CoordinationModels)[index] = value;
				NotifyCollectionChangedEventArgs e =  new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, value, oldValue, index);
				OnCollectionChanged(e);
			}
		}

		bool IList.IsReadOnly
		{
			get
			{
				return ((IList)m_CoordinationModels).IsReadOnly;
			}
		}

		bool IList.IsFixedSize
		{
			get
			{
				return ((IList)m_CoordinationModels).IsFixedSize;
			}
		}

		int IList.Add(object value)
		{
			// The index returned by the List is passed back to the caller, but the event itself
			// carries no position.
			int index = ((IList)m_CoordinationModels).Add(value);
			NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value);
			OnCollectionChanged(e);
			
			return (index);
		}

		public void Clear()
		{
			((IList)m_CoordinationModels).Clear();
			NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(e);
		}

		/// <summary>
		/// Matches with Equals, which CoordinationModelWrapper does not override. A different
		/// wrapper with the same path therefore does not match.
		/// </summary>
		public bool Contains(object value)
		{
			return ((IList)m_CoordinationModels).Contains(value);
		}

		int IList.IndexOf(object value)
		{
			return ((IList)m_CoordinationModels).IndexOf(value);
		}

		void IList.Insert(int index, object value)
		{
			((IList)m_CoordinationModels).Insert(index, value);
			// Raised without the insert position, exactly like an append.
			NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, value);
			OnCollectionChanged(e);
		}

		void IList.Remove(object value)
		{
			((IList)m_CoordinationModels).Remove(value);
			// Reset is raised even when the value was not in the list and nothing was removed.
			NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(e);
		}

		public void RemoveAt(int index)
		{
			((IList)m_CoordinationModels).RemoveAt(index);
			// Reset rather than Remove, so listeners rebuild from the whole list instead of being
			// told which item left.
			NotifyCollectionChangedEventArgs e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
			OnCollectionChanged(e);
		}

		#endregion

		#region ICollection Members

		public int Count
		{
			get
			{
				return ((ICollection)m_CoordinationModels).Count;
			}
		}

		object ICollection.SyncRoot
		{
			get
			{
				return ((ICollection)m_CoordinationModels).SyncRoot;
			}
		}

		bool ICollection.IsSynchronized
		{
			get
			{
				return ((ICollection)m_CoordinationModels).IsSynchronized;
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			((ICollection)m_CoordinationModels).CopyTo(array, index);
		}

		#endregion

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return ((IEnumerable)m_CoordinationModels).GetEnumerator();
		}

		#endregion

		internal void Add(CoordinationModelWrapper coordinationModelWrapper)
		{
			((IList)this).Add(coordinationModelWrapper);
		}

		internal void Remove(CoordinationModelWrapper coordinationModelWrapper)
		{
			((IList)this).Remove(coordinationModelWrapper);
		}

		/// <summary>
		/// A linear scan using case-sensitive ordinal string equality on FilePath. When paths
		/// repeat it returns the first match in list order, and it returns null when none match.
		/// </summary>
		internal CoordinationModelWrapper GetModel(string filePath)
		{
			foreach (CoordinationModelWrapper coordinationModelWrapper in m_CoordinationModels)
			{
				if(coordinationModelWrapper.FilePath == filePath)
					return (coordinationModelWrapper);
			}

			return (null);
		}

		#region private implementation

		private void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
		{
			if (CollectionChanged != null)
				CollectionChanged(this, e);
		}

		List<CoordinationModelWrapper> m_CoordinationModels;

		#endregion
	}
}
