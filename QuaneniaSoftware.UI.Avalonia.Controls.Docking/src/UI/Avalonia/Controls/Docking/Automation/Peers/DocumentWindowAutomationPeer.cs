namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

/// <summary>Exposes <see cref="DocumentWindow" /> types to Microsoft UI Automation.</summary>
public class DocumentWindowAutomationPeer : DockingWindowAutomationPeerBase{
	/// <summary>
	/// Initializes a new instance of the <see cref="DocumentWindowAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">Instance of the owning <see cref="DocumentWindow" />.</param>
	public DocumentWindowAutomationPeer(DocumentWindow owner)
		: base(owner) {
	}

	/// <summary>
	/// Returns the control type for the automation peer as localized user-readable text.
	/// </summary>
	protected override string? GetLocalizedControlTypeCore() => "document window";
}
