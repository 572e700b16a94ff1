namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies whether the title bar of a user prompt overlay shows a title.
/// </summary>
public enum UserPromptOverlayTitleMode {
	/// <summary>The title is shown only when the prompt has no header.</summary>
	ShowWhenNoHeader = 0,
	/// <summary>The title is never shown.</summary>
	AlwaysHide,
	/// <summary>The title is always shown.</summary>
	AlwaysShow,
}
