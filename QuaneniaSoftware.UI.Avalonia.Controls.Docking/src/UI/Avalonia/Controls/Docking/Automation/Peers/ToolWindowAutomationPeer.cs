namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="ToolWindow"/> types to UI automation.
/// </summary>
public class ToolWindowAutomationPeer : DockingWindowAutomationPeerBase {

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindowAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public ToolWindowAutomationPeer(ToolWindow owner) : base(owner) { }

	/// <summary>
	/// Gets a human readable string that describes the <see cref="ToolWindow"/> that is associated with this <see cref="ToolWindowAutomationPeer"/>.
	/// </summary>
	/// <returns>A human readable string that represents the <see cref="ToolWindow"/> that is associated with this <see cref="ToolWindowAutomationPeer"/>.</returns>
	protected override string GetLocalizedControlTypeCore() {
		// Announced as the element's type. Everything else comes from
		// DockingWindowAutomationPeerBase.
		return "tool window";
	}
}
