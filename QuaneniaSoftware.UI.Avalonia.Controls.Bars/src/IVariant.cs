namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant: a step that a <see cref="IVariantSizeItemContainer"/> takes to fit its items into the available size.
/// </summary>
public interface IVariant {
}
