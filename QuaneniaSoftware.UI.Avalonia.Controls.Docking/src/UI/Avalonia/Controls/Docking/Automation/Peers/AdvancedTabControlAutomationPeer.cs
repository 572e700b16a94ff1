namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// Exposes an <see cref="AdvancedTabControl"/> to UI automation.
/// </summary>
public class AdvancedTabControlAutomationPeer : SelectingItemsControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="AdvancedTabControlAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The owner.</param>
	public AdvancedTabControlAutomationPeer(AdvancedTabControl owner)
		: base(owner) {
	}

	/// <inheritdoc/>
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Tab;

	/// <inheritdoc/>
	protected override string GetClassNameCore() => Owner.GetType().Name;

	/// <inheritdoc/>
	protected override string GetLocalizedControlTypeCore() => "advanced tab control";

}
