/*
 * A List<T> that raises ListItemsChanging before its own add and remove methods and
 * ListItemsChanged after them. A ListItemsChanging handler can set cancel to stop the change. Each
 * mutating method calls the base List<T> method inside a lock on _sync, and the events are raised
 * outside that lock. These methods hide the base methods rather than override them, so a call made
 * through a List<T> or IList<T> reference goes straight to the base list and raises no event.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Evernote.Core.Entities;

namespace Evernote.Core.Helpers
{
	public class ListHelper<T> : List<T>
	{
		public event ListItemsChangedEventHandler ListItemsChanged;
		public event ListItemsChangingEventHandler<T> ListItemsChanging;

		private readonly object _sync = new object();

		#region Constructor

		public ListHelper()
		{
		}

		public ListHelper(BindableObject bindableObject)
		{
			SetBinableObject(bindableObject);
		}

		public void SetBinableObject(BindableObject bindableObject)
		{
		}

		public ListHelper(int capacity)
			: base(capacity)
		{
		}

		public ListHelper(IEnumerable<T> collection)
			: base(collection)
		{
		}

		#endregion

		#region Overrides

		new public void Add(T item)
		{
			bool cancel; FireListChanging(out cancel, new T[] { item });

			if (cancel == false)
			{
				lock (_sync)
				{
					base.Add(item);
				}
				FireListChanged();
			}
		}

		/// <summary>
		/// Items already in the list are dropped, and repeats collapse in the HashSet. For a list
		/// [a] and input [a, b, b], handlers see only b and the list gains only b.
		/// </summary>
		new public void AddRange(IEnumerable<T> items)
		{
			bool cancel;
			var tempList = new HashSet<T>();

			foreach (var item in items)
			{
				if (!Contains(item))
					tempList.Add(item);
			}

			FireListChanging(out cancel, tempList);

			if (cancel == false)
			{
				lock (_sync)
				{
					base.AddRange(tempList);
				}
				FireListChanged();
			}
		}

		new public bool Remove(T item)
		{
			bool retVal = false;
			bool cancel; FireListChanging(out cancel, new T[] { item });

			if (cancel == false)
			{
				lock (_sync)
				{
					retVal = base.Remove(item);
				}
			}

			FireListChanged();

			return retVal;
		}

		/// <summary>
		/// RemoveAt, RemoveAll and Clear raise only ListItemsChanged, so no handler gets a chance
		/// to cancel them.
		/// </summary>
		new public void RemoveAt(int index)
		{
			lock (_sync)
			{
				base.RemoveAt(index);
			}
			FireListChanged();
		}

		new public void RemoveRange(int index, int count)
		{
			bool cancel; var tempList = GetRange(index, count);
			FireListChanging(out cancel, tempList);

			if (cancel == false)
			{
				lock (_sync)
				{
					base.RemoveRange(index, count);
				}
			}
			FireListChanged();
		}

		/// <summary>
		/// Only items present in the list are passed to handlers and removed, each one once.
		/// </summary>
		new public void RemoveRange(IEnumerable<T> items)
		{
			bool cancel;
			var tempList = new HashSet<T>();

			foreach (var item in items)
			{
				if (Contains(item))
					tempList.Add(item);
			}

			FireListChanging(out cancel, tempList);

			if (cancel == false)
			{
				lock (_sync)
				{
					foreach (var item in tempList)
					{
						base.Remove(item);
					}
				}
			}
			FireListChanged();
		}

		new public void RemoveAll(Predicate<T> match)
		{
			lock (_sync)
			{
				base.RemoveAll(match);
			}
			FireListChanged();
		}

		new public void Clear()
		{
			lock (_sync)
			{
				base.Clear();
			}
			FireListChanged();
		}

		#endregion

		#region Events

		private void FireListChanged()
		{
			var eve = ListItemsChanged;
			if (eve != null)
				eve();
		}

		/// <summary>
		/// cancel starts false and stays false when no handler is attached. Each handler gets it by
		/// ref and sees what earlier handlers set, so the last value written wins.
		/// </summary>
		private void FireListChanging(out bool cancel, IEnumerable<T> items)
		{
			cancel = false;
			var eve = ListItemsChanging;
			if (eve != null)
				eve(ref cancel, items);
		}

		#endregion
	}
}
