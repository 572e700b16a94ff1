using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarGalleryBase"/> types to UI Automation.
/// </summary>
public class BarGalleryBaseAutomationPeer : SelectingItemsControlAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarGalleryBaseAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarGalleryBaseAutomationPeer(BarGalleryBase owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.List;

	/// <inheritdoc />
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar gallery";

	/// <inheritdoc />
	protected override string? GetNameCore() => this.ResolveName(base.GetNameCore);
}
