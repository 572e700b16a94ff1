namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the status image shown by a message box or user prompt.
/// </summary>
public enum MessageBoxImage {
	/// <summary>No image.</summary>
	None = 0,
	/// <summary>An error image.</summary>
	Error,
	/// <summary>A question image.</summary>
	Question,
	/// <summary>A warning image.</summary>
	Warning,
	/// <summary>An information image.</summary>
	Information,
}
