using System.Collections;

namespace QuaneniaSoftware.UI.Avalonia.Data;

/// <summary>
/// Represents a group of items in an <see cref="ICollectionView"/>.
/// </summary>
public class CollectionViewGroup {

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="name">The group name.</param>
	/// <param name="items">The items of the group.</param>
	public CollectionViewGroup(object? name, IEnumerable items) {
		this.Name = name;
		this.Items = items ?? throw new ArgumentNullException(nameof(items));
	}

	/// <summary>
	/// Gets the items of the group.
	/// </summary>
	public IEnumerable Items { get; }

	/// <summary>
	/// Gets the group name (shown as the group header).
	/// </summary>
	public object? Name { get; }

	/// <inheritdoc/>
	public override string ToString() => this.Name?.ToString() ?? string.Empty;

}
