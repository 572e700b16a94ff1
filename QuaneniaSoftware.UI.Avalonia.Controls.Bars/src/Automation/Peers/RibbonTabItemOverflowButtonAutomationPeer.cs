namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="RibbonTabItemOverflowButton"/>.
/// </summary>
public class RibbonTabItemOverflowButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabItemOverflowButtonAutomationPeer"/> class.
	/// </summary>
	public RibbonTabItemOverflowButtonAutomationPeer(RibbonTabItemOverflowButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonTabItemOverflowButtonAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon tab overflow button";
}
