namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="Workspace"/> types to UI automation.
/// </summary>
public class WorkspaceAutomationPeer : global::Avalonia.Automation.Peers.ContentControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="WorkspaceAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public WorkspaceAutomationPeer(Workspace owner) : base(owner) { }

	/// <summary>
	/// Gets the control type for the element that is associated with the UI Automation peer.
	/// </summary>
	/// <returns>
	/// The control type.
	/// </returns>
	protected override global::Avalonia.Automation.Peers.AutomationControlType GetAutomationControlTypeCore() {
		// Reported as a Pane, a plain container for the docked content, overriding the content
		// control default.
		return global::Avalonia.Automation.Peers.AutomationControlType.Pane;
	}

	/// <summary>
	/// Gets the class name for this <see cref="global::Avalonia.Automation.Peers.AutomationPeer"/>.
	/// </summary>
	/// <returns>The class name.</returns>
	protected override string GetClassNameCore() {
		// The runtime type name, so a derived workspace reports its own class name.
		return this.Owner.GetType().Name;
	}

	/// <summary>
	/// Gets a human readable string that describes the <see cref="Workspace"/> that is associated with this <see cref="WorkspaceAutomationPeer"/>.
	/// </summary>
	/// <returns>A human readable string that represents the <see cref="Workspace"/> that is associated with this <see cref="WorkspaceAutomationPeer"/>.</returns>
	protected override string GetLocalizedControlTypeCore() {
		// A fixed English string announced as the element's type.
		return "workspace";
	}
}
