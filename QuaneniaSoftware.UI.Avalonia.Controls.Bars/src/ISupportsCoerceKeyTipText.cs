namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Marks a control whose empty key tip text is generated from its label.
/// </summary>
public interface ISupportsCoerceKeyTipText {
}
