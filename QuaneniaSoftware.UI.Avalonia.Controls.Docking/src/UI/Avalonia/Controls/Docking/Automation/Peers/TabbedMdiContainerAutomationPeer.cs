namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>
/// Exposes <see cref="TabbedMdiContainer"/> types to UI automation.
/// </summary>
public class TabbedMdiContainerAutomationPeer : DockingWindowContainerBaseAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="TabbedMdiContainerAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The element associated with this automation peer.</param>
	public TabbedMdiContainerAutomationPeer(TabbedMdiContainer owner) : base(owner) { }

	/// <summary>
	/// Gets a human readable string that describes the <see cref="TabbedMdiContainer"/> that is associated with this <see cref="TabbedMdiContainerAutomationPeer"/>.
	/// </summary>
	/// <returns>A human readable string that represents the <see cref="TabbedMdiContainer"/> that is associated with this <see cref="TabbedMdiContainerAutomationPeer"/>.</returns>
	protected override string GetLocalizedControlTypeCore() {
		// This text is the only thing that differs from DockingWindowContainerBaseAutomationPeer.
		// Screen readers announce it as the element's type, and it is not localized.
		return "tabbed mdi container";
	}
}
