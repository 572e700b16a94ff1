namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="RibbonQuickAccessToolBarCustomizeButton"/>.
/// </summary>
public class RibbonQuickAccessToolBarCustomizeButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarCustomizeButtonAutomationPeer"/> class.
	/// </summary>
	public RibbonQuickAccessToolBarCustomizeButtonAutomationPeer(RibbonQuickAccessToolBarCustomizeButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonQuickAccessToolBarCustomizeButtonAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "customize button";
}
