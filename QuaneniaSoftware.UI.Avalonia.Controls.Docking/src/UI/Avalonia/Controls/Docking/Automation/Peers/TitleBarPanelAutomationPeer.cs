using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="TitleBarPanel"/> types to UI automation.
/// </summary>
public class TitleBarPanelAutomationPeer : global::Avalonia.Automation.Peers.ControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="TitleBarPanelAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public TitleBarPanelAutomationPeer(TitleBarPanel owner) : base(owner) { }

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override global::Avalonia.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() {
		// Reported as a Pane, a generic container that groups the title bar's parts.
		return global::Avalonia.Automation.Peers.AutomationControlType.Pane;
	}

	/// <summary>
	/// Gets the class name for this <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/>.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() {
		// Uses the runtime type, so subclasses report their own class name instead of
		// TitleBarPanel.
		return this.Owner.GetType().Name;
	}

	/// <summary>
	/// Gets a human readable string that describes the <see cref="TitleBarPanel"/> that is associated with this <see cref="TitleBarPanelAutomationPeer"/>.
	/// </summary>
	/// <returns>A human readable string that represents the <see cref="TitleBarPanel"/> that is associated with this <see cref="TitleBarPanelAutomationPeer"/>.</returns>
	protected override string GetLocalizedControlTypeCore() {
		// A fixed English string announced as the element's type. It is not looked up from
		// resources.
		return "title bar panel";
	}
}
