namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies how a key tip is placed horizontally against its target.
/// </summary>
public enum KeyTipHorizontalAlignment {
	/// <summary>
	/// The key tip's left edge is at the target's left edge.
	/// </summary>
	KeyTipLeftAtTargetLeft,
	/// <summary>
	/// The key tip's left is at the target's center.
	/// </summary>
	KeyTipLeftAtTargetCenter,
	/// <summary>
	/// The key tip's left edge is at the target's right edge.
	/// </summary>
	KeyTipLeftAtTargetRight,
	/// <summary>
	/// The key tip's center is at the target's left.
	/// </summary>
	KeyTipCenterAtTargetLeft,
	/// <summary>
	/// The key tip's center is at the target's center.
	/// </summary>
	KeyTipCenterAtTargetCenter,
	/// <summary>
	/// The key tip's center is at the target's right.
	/// </summary>
	KeyTipCenterAtTargetRight,
	/// <summary>
	/// The key tip's right edge is at the target's left edge.
	/// </summary>
	KeyTipRightAtTargetLeft,
	/// <summary>
	/// The key tip's right is at the target's center.
	/// </summary>
	KeyTipRightAtTargetCenter,
	/// <summary>
	/// The key tip's right edge is at the target's right edge.
	/// </summary>
	KeyTipRightAtTargetRight
}
