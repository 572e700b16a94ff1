namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the standard buttons shown by a message box or user prompt; the values can be combined.
/// </summary>
[System.Flags]
public enum MessageBoxButtons {
	/// <summary>No standard button.</summary>
	None = 0,
	/// <summary>The OK button.</summary>
	OK = 0x1,
	/// <summary>The Yes button.</summary>
	Yes = 0x2,
	/// <summary>The No button.</summary>
	No = 0x4,
	/// <summary>The Abort button.</summary>
	Abort = 0x8,
	/// <summary>The Retry button.</summary>
	Retry = 0x10,
	/// <summary>The Ignore button.</summary>
	Ignore = 0x20,
	/// <summary>The Close button.</summary>
	Close = 0x40,
	/// <summary>The Cancel button.</summary>
	Cancel = 0x80,
	/// <summary>The Help button.</summary>
	Help = 0x100,
}
