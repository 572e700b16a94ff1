using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents an observable collection whose change notifications can be deferred and then raised as one reset.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public class DeferrableObservableCollection<T> : ObservableCollection<T> {

	private int deferCount;
	private bool hasDeferredChanges;

	/// <summary>
	/// Initializes a new instance of the <see cref="DeferrableObservableCollection{T}"/> class.
	/// </summary>
	public DeferrableObservableCollection() : this(null, false) {
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DeferrableObservableCollection{T}"/> class.
	/// </summary>
	/// <param name="items">The items to start with, or <c>null</c> for none.</param>
	/// <param name="isDeferred">
	/// Whether notifications start deferred; the first <see cref="EndDeferNotifications"/> call then raises them.
	/// </param>
	public DeferrableObservableCollection(IEnumerable<T>? items, bool isDeferred) : base(items ?? Enumerable.Empty<T>()) {
		if (isDeferred)
			this.deferCount = 1;
	}

	/// <summary>
	/// Gets whether change notifications are being deferred.
	/// </summary>
	public bool IsDeferringNotifications => this.deferCount > 0;

	/// <summary>
	/// Adds the specified items, raising one notification for all of them.
	/// </summary>
	/// <param name="items">The items to add.</param>
	public void AddRange(IEnumerable<T> items) {
		ArgumentNullException.ThrowIfNull(items);
		using (this.DeferNotifications()) {
			foreach (var item in items.ToArray())
				this.Add(item);
		}
	}

	/// <summary>
	/// Defers change notifications until the returned object is disposed.
	/// </summary>
	/// <returns>An <see cref="IDisposable"/> that ends the deferral when disposed.</returns>
	public IDisposable DeferNotifications() {
		this.deferCount++;
		return new Deferral(this);
	}

	/// <summary>
	/// Ends one level of deferral; when the last one ends after changes, one reset notification is raised.
	/// </summary>
	public void EndDeferNotifications() {
		if ((this.deferCount == 0) || (--this.deferCount > 0) || !this.hasDeferredChanges)
			return;

		this.hasDeferredChanges = false;
		base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(this.Count)));
		base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
		base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	/// <inheritdoc/>
	protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e) {
		if (this.IsDeferringNotifications)
			this.hasDeferredChanges = true;
		else
			base.OnCollectionChanged(e);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(PropertyChangedEventArgs e) {
		if (!this.IsDeferringNotifications)
			base.OnPropertyChanged(e);
	}

	private sealed class Deferral(DeferrableObservableCollection<T> owner) : IDisposable {

		private DeferrableObservableCollection<T>? owner = owner;

		public void Dispose() {
			this.owner?.EndDeferNotifications();
			this.owner = null;
		}

	}

}
