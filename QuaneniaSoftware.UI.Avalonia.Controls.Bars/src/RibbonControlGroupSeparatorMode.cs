namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies when separators are drawn between the children of a ribbon control group.
/// </summary>
public enum RibbonControlGroupSeparatorMode {
	/// <summary>
	/// Separators are always drawn.
	/// </summary>
	Always,
	/// <summary>
	/// Separators are never drawn.
	/// </summary>
	Never,
	/// <summary>
	/// When stacking, a separator is drawn between neighbors of different variant sizes.
	/// </summary>
	StackingNeighborDifferentVariantSize,
	/// <summary>
	/// When stacking, a separator is drawn between neighbors of the same variant size.
	/// </summary>
	StackingNeighborSameVariantSize,
	/// <summary>
	/// In a multi-row group, separators are drawn only in the three-row layout.
	/// </summary>
	MultiRowThreeRowOnly,
	/// <summary>
	/// In a multi-row group, separators are drawn only in the two-row layout.
	/// </summary>
	MultiRowTwoRowOnly
}
