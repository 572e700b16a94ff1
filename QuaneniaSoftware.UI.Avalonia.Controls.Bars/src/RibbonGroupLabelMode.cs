namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how the labels of ribbon groups are shown.
/// </summary>
public enum RibbonGroupLabelMode {
	/// <summary>
	/// Labels are shown as the layout mode shows them.
	/// </summary>
	Default
}
