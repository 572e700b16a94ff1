namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a <see cref="IVariantSizeItem"/> that heads the items following it in its container, such as a
/// ribbon group in the simplified layout.
/// </summary>
public interface ISubContainerVariantSizeItem : IVariantSizeItem {
	/// <summary>
	/// Gets a value indicating whether the item currently acts as a sub-container.
	/// </summary>
	bool IsSubContainer { get; }

	/// <summary>
	/// Gets a value indicating whether the collapsed items of the sub-container overflow into the sub-container
	/// itself instead of into its container.
	/// </summary>
	bool OverflowsToSelf { get; }

	/// <summary>
	/// Gets or sets a value indicating whether items of the sub-container have overflowed into it.
	/// </summary>
	bool HasOverflowedItems { get; set; }
}
