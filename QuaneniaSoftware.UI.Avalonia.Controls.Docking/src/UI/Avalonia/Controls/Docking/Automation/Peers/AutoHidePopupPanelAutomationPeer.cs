namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Controls;

/// <summary>
/// Exposes the auto-hide popup of a dock host to UI automation.
/// </summary>
public class AutoHidePopupPanelAutomationPeer : ControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="AutoHidePopupPanelAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public AutoHidePopupPanelAutomationPeer(Panel owner)
		: base(owner) {
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Pane;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore() => "auto-hide popup";

}
