using System.Collections;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a view over a source collection that groups and filters its items.
/// </summary>
/// <remarks>
/// Enumerating the view gives the items that pass the filter, group by group when the view groups.
/// </remarks>
public interface ICollectionView : IEnumerable {

	/// <summary>
	/// Gets or sets the predicate that an item must match to be in the view, or <see langword="null"/> for no filter.
	/// </summary>
	Predicate<object>? Filter { get; set; }

	/// <summary>
	/// Gets the groups of the items that pass the filter, in group order; empty when the view does not group.
	/// </summary>
	IEnumerable<CollectionViewGroup> Groups { get; }

	/// <summary>
	/// Gets whether a filter is set.
	/// </summary>
	bool HasFilter { get; }

	/// <summary>
	/// Gets whether the view groups its items.
	/// </summary>
	bool HasGroups { get; }

	/// <summary>
	/// Returns the names of the groups of the source items, in group order.
	/// </summary>
	/// <param name="includeEmpty"><see langword="true"/> to include groups whose items are all filtered out; otherwise, <see langword="false"/>.</param>
	/// <returns>The group names.</returns>
	IEnumerable<string?> GetGroupNames(bool includeEmpty);

	/// <summary>
	/// Rebuilds the view, applying the filter and grouping again.
	/// </summary>
	void Refresh();

	/// <summary>
	/// Returns the name of the group that an item belongs to.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <returns>The group name, or <see langword="null"/> when the view does not group or the item has no group.</returns>
	string? ResolveGroupName(object item);

}
