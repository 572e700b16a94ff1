using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarSeparator"/> types to UI Automation.
/// </summary>
public class BarSeparatorAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSeparatorAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarSeparatorAutomationPeer(BarSeparator owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Separator;

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar separator";

	/// <inheritdoc />
	protected override bool IsContentElementCore() => false;
}
