namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies how an <see cref="AvatarGroup"/> presents the items that do not fit.
/// </summary>
public enum AvatarGroupOverflowKind {
	/// <summary>Items never overflow.</summary>
	None = 0,
	/// <summary>Overflowed items are shown in a popup opened from the overflow button.</summary>
	Popup,
	/// <summary>Overflowed items are shown inline, after the overflow button.</summary>
	Inline,
}
