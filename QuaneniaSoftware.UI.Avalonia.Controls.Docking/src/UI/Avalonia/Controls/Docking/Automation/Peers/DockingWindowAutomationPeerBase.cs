namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;

/// <summary>
/// Provides a basic automation peer for a docking window type that can add and remove child items.
/// </summary>
public abstract class DockingWindowAutomationPeerBase : ContentControlAutomationPeer, IInvokeProvider {
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowAutomationPeerBase" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DockingWindow" />.</param>
	protected DockingWindowAutomationPeerBase(DockingWindow owner)
		: base(owner) {
	}

	/// <summary>
	/// Invoke activates the window and does nothing when it has no dock site.
	/// </summary>
	void IInvokeProvider.Invoke() {
		// A disabled window throws instead of silently ignoring the request.
		if (!IsEnabled())
			throw new ElementNotEnabledException();
		
		if (Owner is DockingWindow { DockSite: {} } dockingWindow)
			dockingWindow.Activate(true);
	}

	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Pane;

	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Returns the text label of the control that is associated with the automation peer.
	/// </summary>
	protected override string? GetNameCore() {
		// The window title is the name; an empty or null title falls back to the base name.
		string? name = (Owner is DockingWindow dockingWindow) ? dockingWindow.Title : null;

		return String.IsNullOrEmpty(name) ? base.GetNameCore() : name;
	}
}
