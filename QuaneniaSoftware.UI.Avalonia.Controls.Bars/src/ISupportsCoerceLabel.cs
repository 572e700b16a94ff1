namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Marks a control whose empty label is generated from its command or key.
/// </summary>
public interface ISupportsCoerceLabel {
}
