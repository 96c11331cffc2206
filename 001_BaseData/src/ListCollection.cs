/*
 * A Collection<T> over a List<T> that raises CollectionChanged on edits and EmptyStateChanged when
 * an edit starts from or ends at an empty list. Single-item edits pass through the InsertItem,
 * SetItem, RemoveItem and ClearItems overrides and report Added, Replaced, Removed or Cleared with
 * the index and items. Range operations call List<T> directly and raise one Refresh. When built
 * with a capacity, Add drops the oldest items to stay within Capacity. The collection also acts as
 * its own type descriptor, exposing one property per element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Reflection;

namespace BaseData
{
	[Serializable]
	public class ListCollection<T> : Collection<T>, ICollectionChanged<T>, IEquatable<ListCollection<T>>, ICustomTypeDescriptor
	{
		private event EventHandler<ListCollectionChangedEventArgs<T>> CollectionChangedEvent;
		private event EventHandler EmptyStateChangedEvent;
		/// <summary>
		/// Set only by the capacity constructor; it turns Add into a bounded buffer that drops
		/// items from index 0.
		/// </summary>
		private bool fixedCapacity;

		public ListCollection() : base(new List<T>())
		{
		}

		public ListCollection(IList<T> list) : base(new List<T>(list))
		{
		}

		/// <summary>
		/// The list starts empty with exactly capacity slots, and Capacity is the limit that Add
		/// then enforces.
		/// </summary>
		public ListCollection(int capacity) : base(new List<T>(capacity))
		{
			fixedCapacity = true;
		}

		public void AddRange(IEnumerable<T> collection)
		{
			// Every constructor here passes a List<T>, so this cast succeeds for them.
			// List.AddRange skips InsertItem, so one Refresh is raised instead of one Added per
			// item, and no capacity trimming happens.
			List<T> list = Items as List<T>;
			if (list != null)
			{
				int oldCount = Count;
				list.AddRange(collection);
				if (CollectionChangedEvent != null)
					CollectionChangedEvent(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Refresh));
				if (oldCount == 0)
					OnRaiseEmptyChanged(this);
			}
		}

		public void InsertRange(int index, IEnumerable<T> collection)
		{
			List<T> list = Items as List<T>;
			if (list != null)
			{
				int oldCount = Count;
				// The index must be from 0 to Count, as List.InsertRange requires; otherwise it
				// throws before any event is raised.
				list.InsertRange(index, collection);
				if (CollectionChangedEvent != null)
					CollectionChangedEvent(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Refresh));
				if (oldCount == 0)
					OnRaiseEmptyChanged(this);
			}
		}

		public void Sort()
		{
			List<T> list = Items as List<T>;
			if (list != null)
			{
				// Uses the default comparer of T, so T must be comparable; because the whole order
				// can change, one Refresh is raised.
				list.Sort();
				if (CollectionChangedEvent != null)
					CollectionChangedEvent(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Refresh));
			}
		}

		public void RemoveRange(int index, int count)
		{
			List<T> list = Items as List<T>;
			if (list != null)
			{
				list.RemoveRange(index, count);
				if (CollectionChangedEvent != null)
					CollectionChangedEvent(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Refresh));
				// Checked after the removal, so emptying the list by a range raises
				// EmptyStateChanged.
				if (Count == 0)
					OnRaiseEmptyChanged(this);
			}
		}

		/// <summary>
		/// Bypasses InsertItem/RemoveItem, so a single Refresh is raised here instead of one
		/// Removed per item.
		/// </summary>
		public int RemoveAll(Predicate<T> match)
		{
			List<T> list = Items as List<T>;
			if (list != null)
			{
				int removed = list.RemoveAll(match);
				if (removed > 0)
				{
					OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Refresh));
					if (Count == 0)
						OnRaiseEmptyChanged(this);
				}
				return removed;
			}
			return -1;
		}

		public T Find(Predicate<T> match)
		{
			List<T> list = Items as List<T>;
			if (list != null)
				return list.Find(match);
			return default(T);
		}

		public T FindLast(Predicate<T> match)
		{
			List<T> list = Items as List<T>;
			if (list != null)
				return list.FindLast(match);
			return default(T);
		}

		public int FindIndex(Predicate<T> match)
		{
			List<T> list = Items as List<T>;
			if (list != null)
				return list.FindIndex(match);
			return -1;
		}

		public T[] ToArray()
		{
			List<T> list = Items as List<T>;
			if (list != null)
				return list.ToArray();
			return new T[0];
		}

		/// <summary>
		/// Reads and writes the inner List&lt;T&gt; capacity, which is also the trim limit for a
		/// fixed-capacity collection; setting it below Count throws, as List&lt;T&gt; does.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public int Capacity
		{
			get
			{
				List<T> list = Items as List<T>;
				if (list != null)
					return list.Capacity;
				return 0;
			}
			set
			{
				List<T> list = Items as List<T>;
				if (list != null)
					list.Capacity = value;
			}
		}

		#region Collection<T> Overrides

		public event EventHandler<ListCollectionChangedEventArgs<T>> CollectionChanged
		{
			add { CollectionChangedEvent += value; }
			remove { CollectionChangedEvent -= value; }
		}

		public event EventHandler EmptyStateChanged
		{
			add { EmptyStateChangedEvent += value; }
			remove { EmptyStateChangedEvent -= value; }
		}

		/// <summary>
		/// Hides Collection&lt;T&gt;.Add rather than overriding it, so only calls through a
		/// ListCollection&lt;T&gt; reference get the capacity trimming; calls through
		/// ICollection&lt;T&gt; or Collection&lt;T&gt; go straight to InsertItem.
		/// </summary>
		public new void Add(T item)
		{
			int oldCount = Count;
			if (fixedCapacity)
			{
				// Locks the update of the collection
				OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.LockUpdate));
				// Drops items from the front until there is room. With capacity 3 and items a, b,
				// c, adding d removes a (one Removed event) and appends d at index 2 (one Added
				// event), giving b, c, d.
				while (Count >= Capacity)
					RemoveAt(0);
			}

			base.Add(item);

			if (fixedCapacity)
			{
				// Unlocks the update of the collection
				OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.UnlockUpdate));
			}
			if (oldCount == 0)
				OnRaiseEmptyChanged(this);
		}

		protected override void InsertItem(int index, T item)
		{
			int oldCount = Count;
			base.InsertItem(index, item);
			// Raised after the base insert, so handlers already see the item in place.
			OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Added, index, item));
			if (oldCount == 0)
				OnRaiseEmptyChanged(this);
		}

		protected override void SetItem(int index, T item)
		{
			// The old item must be read before base.SetItem overwrites it, so that Replaced can
			// report both items.
			T oldItem = Items[index];
			base.SetItem(index, item);
			OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Replaced, index, oldItem, item));
		}

		protected override void RemoveItem(int index)
		{
			// Captured before removal, so that Removed can report the item that was at the index.
			T oldItem = Items[index];
			base.RemoveItem(index);
			OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Removed, index, oldItem));
			if (Count == 0)
				OnRaiseEmptyChanged(this);
		}

		protected override void ClearItems()
		{
			base.ClearItems();
			OnRaiseChanged(this, new ListCollectionChangedEventArgs<T>(ListCollectionChangeType.Cleared));
			// Raised even when the list was already empty, unlike the other edits, which check the
			// count.
			OnRaiseEmptyChanged(this);
		}

		private void OnRaiseChanged(object sender, ListCollectionChangedEventArgs<T> e)
		{
			if (CollectionChangedEvent != null)
				CollectionChangedEvent(sender, e);
		}

		private void OnRaiseEmptyChanged(object sender)
		{
			if (EmptyStateChangedEvent != null)
				EmptyStateChangedEvent(sender, new EventArgs());
		}

		#endregion

		#region Implement IEquatable interface

		public bool Equals(ListCollection<T> other)
		{
			if (other == null)
				return false;

			if (this.Count != other.Count)
				return false;

			// Elements are compared pairwise in order with each element's Equals, so the same
			// items in another order are not equal.
			for (int i = 0; i < Count; i++)
			{
				if (!this[i].Equals(other[i]))
					return false;
			}
			return true;
		}

		#endregion

		#region Implement ICustomTypeDescriptor interface

		public AttributeCollection GetAttributes()
		{
			// Each call passes true to skip custom type descriptors, so TypeDescriptor does not
			// call back into this class and recurse.
			return TypeDescriptor.GetAttributes(this, true);
		}

		public string GetClassName()
		{
			return TypeDescriptor.GetClassName(this, true);
		}

		public string GetComponentName()
		{
			return TypeDescriptor.GetComponentName(this, true);
		}

		public TypeConverter GetConverter()
		{
			return TypeDescriptor.GetConverter(this, true);
		}

		public EventDescriptor GetDefaultEvent()
		{
			return TypeDescriptor.GetDefaultEvent(this, true);
		}

		public PropertyDescriptor GetDefaultProperty()
		{
			return TypeDescriptor.GetDefaultProperty(this, true);
		}

		public object GetEditor(Type editorBaseType)
		{
			return TypeDescriptor.GetEditor(this, editorBaseType, true);
		}

		public EventDescriptorCollection GetEvents(Attribute[] attributes)
		{
			return TypeDescriptor.GetEvents(this, attributes, true);
		}

		public EventDescriptorCollection GetEvents()
		{
			return TypeDescriptor.GetEvents(this, true);
		}

		public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
		{
			// The attribute filter is ignored; the same per-element properties are returned either
			// way.
			return GetProperties();
		}

		public PropertyDescriptorCollection GetProperties()
		{
			PropertyDescriptorCollection properties = new PropertyDescriptorCollection(null);
			// Builds one descriptor per index from this collection and that index; an empty
			// collection yields none.
			for (int i = 0; i < Count; i++)
			{
				TypeConverter converter = null;
				List<Attribute> attributes = new List<Attribute>();
				// An ExistsConverter is attached only when T is exactly object; otherwise the
				// converter stays null.
				if (typeof(T) == typeof(object))
				{
					converter = new ExistsConverter();
				}

				CollectionPropertyDescriptor<T> property = new CollectionPropertyDescriptor<T>(this, i, converter, attributes.ToArray());
				properties.Add(property);
			}
			return properties;
		}

		public object GetPropertyOwner(PropertyDescriptor pd)
		{
			return this;
		}

		#endregion
	}
}
