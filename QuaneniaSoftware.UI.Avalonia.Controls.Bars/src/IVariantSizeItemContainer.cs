using System.Collections.Generic;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a container that fits its <see cref="IVariantSizeItem"/> items into the available size by stepping
/// them through their variant sizes.
/// </summary>
public interface IVariantSizeItemContainer : IOrientedElement {
	/// <summary>
	/// Gets or sets a value indicating whether the container has items that could not be shown in place.
	/// </summary>
	bool HasOverflowedItems { get; set; }

	/// <summary>
	/// Gets the items of the container, in order.
	/// </summary>
	IEnumerable<IVariantSizeItem> Items { get; }

	/// <summary>
	/// Gets the variants defined for the container, in the order they apply, or <c>null</c> when there are none.
	/// </summary>
	IEnumerable<IVariant>? Variants { get; }

	/// <summary>
	/// Steps the items through their variant sizes until they fit the available size.
	/// </summary>
	/// <param name="availableSize">The available size.</param>
	/// <returns>The measured size of the container.</returns>
	Size ApplyVariantSizing(Size availableSize);
}
