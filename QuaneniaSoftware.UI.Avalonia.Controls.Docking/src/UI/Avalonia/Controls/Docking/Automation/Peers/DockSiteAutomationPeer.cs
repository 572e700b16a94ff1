namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>Exposes <see cref="DockSite" /> types to Microsoft UI Automation.</summary>
public class DockSiteAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="DockSiteAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DockSite" />.</param>
	public DockSiteAutomationPeer(DockSite owner)
		: base(owner) {
	}

	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;
	
	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() => "dock site";
}
