using System.Collections;
using System.Collections.Specialized;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// A view over a source collection that groups its items by a group name and filters them; pass it as an <c>ItemsSource</c>
/// (e.g. to show a categorized gallery).
/// </summary>
/// <remarks>
/// The view follows a source that implements <see cref="INotifyCollectionChanged"/>, and raises a reset whenever it is rebuilt.
/// </remarks>
public class CollectionView : ICollectionView, INotifyCollectionChanged {

	private readonly IEnumerable source;
	private readonly Func<object, string?>? groupNameSelector;
	private Predicate<object>? filter;
	private List<object>? items;
	private List<CollectionViewGroup>? groups;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="source">The source collection.</param>
	/// <param name="groupNameSelector">The function that gives an item's group name, or <see langword="null"/> for a view that does not group.</param>
	public CollectionView(IEnumerable source, Func<object, string?>? groupNameSelector = null) {
		this.source = source ?? throw new ArgumentNullException(nameof(source));
		this.groupNameSelector = groupNameSelector;
		if (source is INotifyCollectionChanged notifying)
			notifying.CollectionChanged += (_, _) => this.Refresh();
	}

	/// <inheritdoc/>
	public event NotifyCollectionChangedEventHandler? CollectionChanged;

	/// <inheritdoc/>
	public Predicate<object>? Filter {
		get => this.filter;
		set {
			if (this.filter == value)
				return;
			this.filter = value;
			this.Refresh();
		}
	}

	/// <inheritdoc/>
	public IEnumerable<CollectionViewGroup> Groups {
		get {
			this.EnsureBuilt();
			return this.groups!;
		}
	}

	/// <inheritdoc/>
	public bool HasFilter => this.filter is not null;

	/// <inheritdoc/>
	public bool HasGroups => this.groupNameSelector is not null;

	/// <inheritdoc/>
	public IEnumerator GetEnumerator() {
		this.EnsureBuilt();
		return this.items!.GetEnumerator();
	}

	/// <inheritdoc/>
	public IEnumerable<string?> GetGroupNames(bool includeEmpty) {
		if (!this.HasGroups)
			return Enumerable.Empty<string?>();

		if (includeEmpty)
			return this.source.Cast<object>().Select(this.ResolveGroupName).Distinct().ToList();

		return this.Groups.Select(g => g.Name as string).ToList();
	}

	/// <inheritdoc/>
	public void Refresh() {
		this.items = null;
		this.groups = null;
		this.CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
	}

	/// <inheritdoc/>
	public string? ResolveGroupName(object item) => item is null ? null : this.groupNameSelector?.Invoke(item);

	private void EnsureBuilt() {
		if (this.items is not null)
			return;

		var passed = this.source.Cast<object>().Where(item => this.filter?.Invoke(item) ?? true).ToList();
		if (this.groupNameSelector is null) {
			this.groups = new List<CollectionViewGroup>();
			this.items = passed;
			return;
		}

		// Groups keep the order in which their names first occur in the source.
		this.groups = passed
			.GroupBy(this.ResolveGroupName)
			.Select(g => new CollectionViewGroup(g.Key, g.ToList()))
			.ToList();
		this.items = this.groups.SelectMany(g => g.Items.Cast<object>()).ToList();
	}

}
