using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides data for the QuickAccessToolBarModeChanged routed event.
/// </summary>
public class BarQuickAccessToolBarModeEventArgs : RoutedEventArgs {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarQuickAccessToolBarModeEventArgs"/> class.
	/// </summary>
	/// <param name="routedEvent">The routed event.</param>
	/// <param name="oldValue">The previous mode.</param>
	/// <param name="newValue">The new mode.</param>
	public BarQuickAccessToolBarModeEventArgs(RoutedEvent routedEvent, RibbonQuickAccessToolBarMode oldValue, RibbonQuickAccessToolBarMode newValue)
		: base(routedEvent) {
		this.OldValue = oldValue;
		this.NewValue = newValue;
	}

	/// <summary>
	/// Gets the new mode of the quick access toolbar.
	/// </summary>
	public RibbonQuickAccessToolBarMode NewValue { get; }

	/// <summary>
	/// Gets the previous mode of the quick access toolbar.
	/// </summary>
	public RibbonQuickAccessToolBarMode OldValue { get; }
}
