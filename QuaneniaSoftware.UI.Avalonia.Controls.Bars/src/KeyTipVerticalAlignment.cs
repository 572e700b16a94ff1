namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how a key tip is placed vertically against its target.
/// </summary>
public enum KeyTipVerticalAlignment {
	/// <summary>
	/// The key tip's top edge is at the target's top edge.
	/// </summary>
	KeyTipTopAtTargetTop,
	/// <summary>
	/// The key tip's top is at the target's center.
	/// </summary>
	KeyTipTopAtTargetCenter,
	/// <summary>
	/// The key tip's top edge is at the target's bottom edge.
	/// </summary>
	KeyTipTopAtTargetBottom,
	/// <summary>
	/// The key tip's center is at the target's top.
	/// </summary>
	KeyTipCenterAtTargetTop,
	/// <summary>
	/// The key tip's center is at the target's center.
	/// </summary>
	KeyTipCenterAtTargetCenter,
	/// <summary>
	/// The key tip's center is at the target's bottom.
	/// </summary>
	KeyTipCenterAtTargetBottom,
	/// <summary>
	/// The key tip's bottom edge is at the target's top edge.
	/// </summary>
	KeyTipBottomAtTargetTop,
	/// <summary>
	/// The key tip's bottom is at the target's center.
	/// </summary>
	KeyTipBottomAtTargetCenter,
	/// <summary>
	/// The key tip's bottom edge is at the target's bottom edge.
	/// </summary>
	KeyTipBottomAtTargetBottom
}
