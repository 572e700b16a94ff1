using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a modal layer that covers a window (or an area of it) and shows its content above what lies beneath,
/// such as an in-window dialog or a backstage.
/// </summary>
/// <remarks>
/// The host takes the keyboard focus on a press and keeps tab navigation within itself; derived hosts close on keys
/// such as Escape. A <see cref="WindowOverlayManager"/> shows hosts over a whole window.
/// </remarks>
public class OverlayHost : ContentControl {

	static OverlayHost() {
		FocusableProperty.OverrideDefaultValue<OverlayHost>(true);
		KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue<OverlayHost>(KeyboardNavigationMode.Cycle);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="OverlayHost"/> class.
	/// </summary>
	public OverlayHost() {
		this.AddHandler(PointerPressedEvent, this.OnPreviewPointerPressed, RoutingStrategies.Tunnel);
	}

	/// <summary>
	/// Called when a pointer is pressed within the host, before the element under the pointer sees the press.
	/// </summary>
	/// <param name="sender">The event sender.</param>
	/// <param name="e">The event data.</param>
	protected virtual void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e) {
		// A press on the host keeps the keyboard within the overlay
		if (!this.IsKeyboardFocusWithin)
			this.Focus(NavigationMethod.Pointer);
	}

}
