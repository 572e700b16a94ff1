namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies why an <see cref="InfoBar"/> is closing.
/// </summary>
public enum InfoBarCloseReason {
	/// <summary>The bar was closed by code, through <see cref="InfoBar.IsOpen"/>.</summary>
	Programmatic = 0,
	/// <summary>The user clicked the close button.</summary>
	CloseButton,
}
