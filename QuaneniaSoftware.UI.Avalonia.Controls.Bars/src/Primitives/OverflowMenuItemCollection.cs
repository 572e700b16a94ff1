using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a composite collection of items for an overflow menu.
	/// </summary>
	public class OverflowMenuItemCollection : AvaloniaObject, IEnumerable<object>, IList, INotifyCollectionChanged
	{
		private IEnumerable<object> aboveMenuItems;
		private IEnumerable<object> belowMenuItems;
		private List<object> items;
		private object primaryMenuItem;

		/// <summary>
		/// Identifies the <see cref="AboveMenuItems"/> property.
		/// </summary>
		public static readonly DirectProperty<OverflowMenuItemCollection, IEnumerable<object>> AboveMenuItemsProperty =
			AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, IEnumerable<object>>(
				nameof(AboveMenuItems),
				o => o.AboveMenuItems,
				(o, v) => o.AboveMenuItems = v);

		/// <summary>
		/// Identifies the <see cref="BelowMenuItems"/> property.
		/// </summary>
		public static readonly DirectProperty<OverflowMenuItemCollection, IEnumerable<object>> BelowMenuItemsProperty =
			AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, IEnumerable<object>>(
				nameof(BelowMenuItems),
				o => o.BelowMenuItems,
				(o, v) => o.BelowMenuItems = v);

		/// <summary>
		/// Identifies the <see cref="PrimaryMenuItem"/> property.
		/// </summary>
		public static readonly DirectProperty<OverflowMenuItemCollection, object> PrimaryMenuItemProperty =
			AvaloniaProperty.RegisterDirect<OverflowMenuItemCollection, object>(
				nameof(PrimaryMenuItem),
				o => o.PrimaryMenuItem,
				(o, v) => o.PrimaryMenuItem = v);

		/// <summary>
		/// Occurs when the collection has changed.
		/// </summary>
		public event NotifyCollectionChangedEventHandler CollectionChanged;

		IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();

		/// <summary>
		/// Dropping the cached list forces a rebuild on next access; listeners get a Reset, not
		/// granular changes.
		/// </summary>
		private void Invalidate()
		{
			this.items = null;

			// The Reset is raised only when something has subscribed.
			if (this.CollectionChanged != null)
				this.CollectionChanged(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}

		private IList<object> Items
		{
			get
			{
				// The combined list is built lazily in fixed order: above items, then the primary
				// item, then below items. A null part is skipped, so all null gives an empty list.
				if (this.items == null)
				{
					this.items = new List<object>();

					// The above and below sequences are enumerated once and copied; later changes
					// inside them are not seen until one of the three properties is set again.
					if (this.aboveMenuItems !=  null)
						this.items.AddRange(this.aboveMenuItems);

					if (this.primaryMenuItem != null)
						this.items.Add(primaryMenuItem);

					if (this.belowMenuItems != null)
						this.items.AddRange(this.belowMenuItems);
				}

				return this.items;
			}
		}

		/// <summary>
		/// Gets or sets the above overflow menu items to appear above the primary menu item.
		/// </summary>
		public IEnumerable<object> AboveMenuItems
		{
			get => this.aboveMenuItems;
			set => this.SetAndRaise(AboveMenuItemsProperty, ref this.aboveMenuItems, value);
		}

		/// <summary>
		/// Gets or sets the below overflow menu items to appear below the primary menu item.
		/// </summary>
		public IEnumerable<object> BelowMenuItems
		{
			get => this.belowMenuItems;
			set => this.SetAndRaise(BelowMenuItemsProperty, ref this.belowMenuItems, value);
		}

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		public IEnumerator<object> GetEnumerator() => this.Items.GetEnumerator();

		/// <summary>
		/// Invoked when a property value has been changed.
		/// </summary>
		/// <param name="change">The change details.</param>
		protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
		{
			base.OnPropertyChanged(change);

			// A change to any of the three composing properties rebuilds the list.
			switch (change.Property.Name)
			{
				case nameof(AboveMenuItems):
				case nameof(PrimaryMenuItem):
				case nameof(BelowMenuItems):
					this.Invalidate();
					break;
			}
		}

		/// <summary>
		/// Not supported since the collection is read-only.
		/// </summary>
		/// <param name="value">The item to add.</param>
		/// <returns>This method does not return.</returns>
		public int Add(object value) => throw new NotSupportedException();

		/// <summary>
		/// Not supported since the collection is read-only.
		/// </summary>
		public void Clear() => throw new NotSupportedException();

		/// <summary>
		/// Determines whether the list contains a specific value.
		/// </summary>
		/// <param name="value">The item to locate.</param>
		/// <returns><c>true</c> if the item is found; otherwise, <c>false</c>.</returns>
		public bool Contains(object value) => this.Items.Contains(value);

		/// <summary>
		/// Copies the elements of the collection to an array, starting at the specified index.
		/// </summary>
		/// <param name="array">The destination array.</param>
		/// <param name="index">The index in the array at which copying begins.</param>
		public void CopyTo(Array array, int index) => ((IList) this.Items).CopyTo(array, index);

		/// <summary>
		/// Gets the number of elements contained in the list.
		/// </summary>
		/// <returns>The number of elements contained in the list.</returns>
		public int Count => this.Items.Count;

		/// <summary>
		/// Determines the index of a specific item in the list.
		/// </summary>
		/// <param name="value">The item to locate.</param>
		/// <returns>The index of the item if found; otherwise, <c>-1</c>.</returns>
		public int IndexOf(object value) => this.Items.IndexOf(value);

		/// <summary>
		/// Not supported since the collection is read-only.
		/// </summary>
		/// <param name="index">The index at which to insert.</param>
		/// <param name="value">The item to insert.</param>
		public void Insert(int index, object value) => throw new NotSupportedException();

		/// <summary>
		/// Gets a value indicating whether the list has a fixed size.
		/// </summary>
		public bool IsFixedSize => false;

		/// <summary>
		/// Gets a value indicating whether the list is read-only.
		/// </summary>
		public bool IsReadOnly => true;

		/// <summary>
		/// Gets a value indicating whether access to the collection is synchronized.
		/// </summary>
		public bool IsSynchronized => false;

		/// <summary>
		/// Gets or sets the primary overflow menu item.
		/// </summary>
		public object PrimaryMenuItem
		{
			get => this.primaryMenuItem;
			set => this.SetAndRaise(PrimaryMenuItemProperty, ref this.primaryMenuItem, value);
		}

		/// <summary>
		/// Not supported since the collection is read-only.
		/// </summary>
		/// <param name="value">The item to remove.</param>
		public void Remove(object value) => throw new NotSupportedException();

		/// <summary>
		/// Not supported since the collection is read-only.
		/// </summary>
		/// <param name="index">The index of the item to remove.</param>
		public void RemoveAt(int index) => throw new NotSupportedException();

		/// <summary>
		/// Gets an object that can be used to synchronize access to the collection.
		/// </summary>
		public object SyncRoot => this;

		/// <summary>
		/// Gets the item at the specified index; setting is not supported.
		/// </summary>
		/// <param name="index">The index of the item.</param>
		public object this[int index]
		{
			get => this.Items[index];
			set => throw new NotSupportedException();
		}
	}
}
