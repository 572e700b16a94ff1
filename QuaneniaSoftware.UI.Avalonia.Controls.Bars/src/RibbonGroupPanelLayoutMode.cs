namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how the panel of a ribbon control group arranges its children.
/// </summary>
public enum RibbonGroupPanelLayoutMode {
	/// <summary>
	/// Children are stacked along the group's orientation.
	/// </summary>
	Stacking,
	/// <summary>
	/// Children are stacked horizontally in a single row.
	/// </summary>
	HorizontalStacking,
	/// <summary>
	/// Children are arranged in two rows.
	/// </summary>
	TwoRow,
	/// <summary>
	/// Children are arranged in three rows.
	/// </summary>
	ThreeRow
}
