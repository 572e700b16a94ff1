using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarMenuGalleryFilterButton"/> types to UI Automation.
/// </summary>
public class BarMenuGalleryFilterButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGalleryFilterButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarMenuGalleryFilterButtonAutomationPeer(BarMenuGalleryFilterButton owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar menu gallery filter button";
}
