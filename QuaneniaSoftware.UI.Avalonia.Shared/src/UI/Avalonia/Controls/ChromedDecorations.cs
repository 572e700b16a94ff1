namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies which window decorations are drawn by the application instead of the system.
/// </summary>
public enum ChromedDecorations {

	/// <summary>The system draws all decorations.</summary>
	None,

	/// <summary>The application draws the title bar; the system draws the frame.</summary>
	TitleBarOnly,

	/// <summary>
	/// The application draws the title bar where that is well supported; on Linux it draws the full frame.
	/// </summary>
	TitleBarOnlyPreferred,

	/// <summary>The application draws the title bar and the frame, with its shadow and resize borders.</summary>
	Full,

}
