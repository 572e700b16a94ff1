using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarMenuSeparator"/> types to UI Automation.
/// </summary>
public class BarMenuSeparatorAutomationPeer : ControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuSeparatorAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarMenuSeparatorAutomationPeer(BarMenuSeparator owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Separator;

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar menu separator";

	/// <inheritdoc />
	protected override bool IsContentElementCore() => false;
}
