using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

/// <summary>
/// Exposes <see cref="BarPopupButton"/> types to UI Automation.
/// </summary>
public class BarPopupButtonAutomationPeer : BarPopupButtonBaseAutomationPeer {
	/// <summary>
	/// Initializes a new instance of the <see cref="BarPopupButtonAutomationPeer"/> class.
	/// </summary>
	/// <param name="owner">The control that the peer exposes.</param>
	public BarPopupButtonAutomationPeer(BarPopupButton owner)
		: base(owner) {
	}

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore() => "bar popup button";
}
