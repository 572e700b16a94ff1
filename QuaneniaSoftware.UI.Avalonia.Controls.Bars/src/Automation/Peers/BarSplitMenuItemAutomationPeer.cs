using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarSplitMenuItem"/> types to UI Automation.
/// </summary>
public class BarSplitMenuItemAutomationPeer : MenuItemAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarSplitMenuItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarSplitMenuItemAutomationPeer(BarSplitMenuItem owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar split menu item";
}
