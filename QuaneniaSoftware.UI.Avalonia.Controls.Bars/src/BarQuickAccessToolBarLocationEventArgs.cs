using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides data for the QuickAccessToolBarLocationChanged routed event.
/// </summary>
public class BarQuickAccessToolBarLocationEventArgs : RoutedEventArgs {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarQuickAccessToolBarLocationEventArgs"/> class.
	/// </summary>
	/// <param name="routedEvent">The routed event.</param>
	/// <param name="oldValue">The previous location.</param>
	/// <param name="newValue">The new location.</param>
	public BarQuickAccessToolBarLocationEventArgs(RoutedEvent routedEvent, RibbonQuickAccessToolBarLocation oldValue, RibbonQuickAccessToolBarLocation newValue)
		: base(routedEvent) {
		this.OldValue = oldValue;
		this.NewValue = newValue;
	}

	/// <summary>
	/// Gets the new location of the quick access toolbar.
	/// </summary>
	public RibbonQuickAccessToolBarLocation NewValue { get; }

	/// <summary>
	/// Gets the previous location of the quick access toolbar.
	/// </summary>
	public RibbonQuickAccessToolBarLocation OldValue { get; }
}
