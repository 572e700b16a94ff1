using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarMenuGallery"/> types to UI Automation.
/// </summary>
public class BarMenuGalleryAutomationPeer : BarGalleryBaseAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuGalleryAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarMenuGalleryAutomationPeer(BarMenuGallery owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar menu gallery";
}
