namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>Exposes <see cref="StandardMdiHost" /> types to Microsoft UI Automation.</summary>
public class StandardMdiHostAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="StandardMdiHostAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="StandardMdiHost" />.</param>
	public StandardMdiHostAutomationPeer(StandardMdiHost owner)
		: base(owner) {
	}
	
	/// <summary>Returns the type name associated with the automation control type.</summary>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

	/// <summary>
	/// Gets the collection of child elements of the <see cref="StandardMdiHost" /> that are associated with
	/// <see cref="StandardMdiHostAutomationPeer" />.
	/// </summary>
	/// <remarks>This method is called by <see cref="GetChildren" />.</remarks>
	protected override IReadOnlyList<AutomationPeer>? GetChildrenCore() {
		List<AutomationPeer>? collection = null;

		// Children are the host's windows in collection order; null entries and windows without a
		// peer are skipped.
		if (Owner is StandardMdiHost standardMdiHost) {
			foreach (var dockingWindow in standardMdiHost.Windows) {
				if (dockingWindow != null) {
					var peer = ControlAutomationPeer.CreatePeerForElement(dockingWindow);
					if (peer is not null) {
						(collection ??= new()).Add(peer);
					}
				}
			}
		}

		// Returns null rather than an empty list when the host has no windows.
		return collection?.AsReadOnly();
	}

	/// <summary>Returns the class name for the automation peer.</summary>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() => "standard mdi host";
}
