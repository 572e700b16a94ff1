using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarMenuControlWrapper"/> types to UI Automation.
/// </summary>
public class BarMenuControlWrapperAutomationPeer : MenuItemAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuControlWrapperAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarMenuControlWrapperAutomationPeer(BarMenuControlWrapper owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar menu control wrapper";
}
