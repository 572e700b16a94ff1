using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarMainMenu"/> types to UI Automation.
/// </summary>
public class BarMainMenuAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMainMenuAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarMainMenuAutomationPeer(BarMainMenu owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.MenuBar;

	/// <inheritdoc />
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar main menu";
}
