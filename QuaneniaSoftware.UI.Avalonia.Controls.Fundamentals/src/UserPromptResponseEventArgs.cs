using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extended information for a user prompt response event.
/// </summary>
public class UserPromptResponseEventArgs : CancelRoutedEventArgs
{
	/// <summary>
	/// Gets or sets the user's response.
	/// </summary>
	public object? Response
	{
		// The response is left untyped so a standard MessageBoxResult or a custom button's value
		// can both be carried; it is null until set.
		get;
		set;
	}
}
