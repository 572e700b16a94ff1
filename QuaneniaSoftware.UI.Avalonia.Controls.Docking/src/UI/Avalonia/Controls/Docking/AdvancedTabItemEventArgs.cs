using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides data for TabItem-related events.
/// </summary>
public class AdvancedTabItemEventArgs : CancelRoutedEventArgs
{
	/// <summary>
	/// Gets the AdvancedTabItem.
	/// </summary>
	public AdvancedTabItem TabItem { get; init; }
}
