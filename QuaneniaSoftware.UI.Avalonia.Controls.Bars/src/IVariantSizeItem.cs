using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an item whose size a <see cref="IVariantSizeItemContainer"/> changes, through its <see cref="VariantSize"/>
/// and the steps within each size, to fit its items into the available size.
/// </summary>
public interface IVariantSizeItem {
	/// <summary>
	/// Returns the count of steps the item offers within the specified <see cref="VariantSize"/>.
	/// </summary>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns>The count of steps; the last step is the largest.</returns>
	int GetVariantStepCount(VariantSize variantSize);

	/// <summary>
	/// Returns a value indicating whether the item supports the specified <see cref="VariantSize"/> in the specified container.
	/// </summary>
	/// <param name="container">The container of the item.</param>
	/// <param name="variantSize">The <see cref="VariantSize"/> to check.</param>
	/// <returns><c>true</c> if the size is supported; otherwise, <c>false</c>.</returns>
	bool IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize);

	/// <summary>
	/// Gets the key that variants use to target the item.
	/// </summary>
	string? Key { get; }

	/// <summary>
	/// Measures the item at its current size and step, and returns its desired size.
	/// </summary>
	/// <param name="container">The container of the item.</param>
	/// <param name="availableSize">The available size, which may be infinite.</param>
	/// <returns>The desired size of the item.</returns>
	Size MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize);

	/// <summary>
	/// Gets or sets the current size of the item.
	/// </summary>
	VariantSize VariantSize { get; set; }

	/// <summary>
	/// Gets or sets the current step within <see cref="VariantSize"/>.
	/// </summary>
	int VariantStepIndex { get; set; }
}
