namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Specifies the spacing a bar control suggests to the panel that arranges it.
/// </summary>
[System.Flags]
public enum PanelSpacingSuggestion {
	/// <summary>
	/// No suggestion: the panel decides.
	/// </summary>
	None = 0,
	/// <summary>
	/// No spacing is required.
	/// </summary>
	NoneRequired = 1,
	/// <summary>
	/// Spacing is suggested before the control.
	/// </summary>
	Before = 2,
	/// <summary>
	/// Spacing is suggested after the control.
	/// </summary>
	After = 4,
	/// <summary>
	/// Spacing is suggested before and after the control.
	/// </summary>
	Both = Before | After,
	/// <summary>
	/// The first child of a group needs spacing before it, so the group does (the same as <see cref="Before"/>).
	/// </summary>
	NeedsSpacer = Before,
	/// <summary>
	/// The last child of a group needs spacing after it, so the group does (the same as <see cref="After"/>).
	/// </summary>
	NeedsOffset = After
}
