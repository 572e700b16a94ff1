namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant that gives one item of a <see cref="IVariantSizeItemContainer"/> a <see cref="VariantSize"/>.
/// </summary>
public interface ISizeVariant : IVariant {
	/// <summary>
	/// Gets the size given to the target item.
	/// </summary>
	VariantSize Size { get; }

	/// <summary>
	/// Gets the key of the target item.
	/// </summary>
	string? TargetKey { get; }
}
