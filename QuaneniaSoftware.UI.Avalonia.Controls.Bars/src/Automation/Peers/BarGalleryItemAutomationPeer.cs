using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarGalleryItem"/> types to UI Automation.
/// </summary>
public class BarGalleryItemAutomationPeer : ListItemAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarGalleryItemAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarGalleryItemAutomationPeer(BarGalleryItem owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string? GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

	/// <inheritdoc />
	protected override string GetClassNameCore() => this.Owner.GetType().Name;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar gallery item";

	/// <inheritdoc />
	protected override string? GetNameCore() => this.ResolveName(base.GetNameCore);
}
