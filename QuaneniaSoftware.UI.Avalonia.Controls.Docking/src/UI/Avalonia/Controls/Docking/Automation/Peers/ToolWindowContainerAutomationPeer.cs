namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="ToolWindowContainer"/> types to UI automation.
/// </summary>
public class ToolWindowContainerAutomationPeer : DockingWindowContainerBaseAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="ToolWindowContainerAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public ToolWindowContainerAutomationPeer(ToolWindowContainer owner) : base(owner) { }

	/// <summary>
	/// Gets a human readable string that describes the <see cref="ToolWindowContainer"/> that is associated with this <see cref="ToolWindowContainerAutomationPeer"/>.
	/// </summary>
	/// <returns>A human readable string that represents the <see cref="ToolWindowContainer"/> that is associated with this <see cref="ToolWindowContainerAutomationPeer"/>.</returns>
	protected override string GetLocalizedControlTypeCore() {
		// Only this text differs from DockingWindowContainerBaseAutomationPeer. It is announced as
		// the element's type and is not localized.
		return "tool window container";
	}
}
