namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the severity of an <see cref="InfoBar"/>, which sets its colour and default icon.
/// </summary>
public enum InfoBarSeverity {
	/// <summary>An informational message.</summary>
	Information = 0,
	/// <summary>A message reporting success.</summary>
	Success,
	/// <summary>A warning.</summary>
	Warning,
	/// <summary>An error.</summary>
	Error,
}
