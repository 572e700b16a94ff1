namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="RibbonOptionsButton"/>.
/// </summary>
public class RibbonOptionsButtonAutomationPeer : BarPopupButtonBaseAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonOptionsButtonAutomationPeer"/> class.
	/// </summary>
	public RibbonOptionsButtonAutomationPeer(RibbonOptionsButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonOptionsButtonAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon options button";
}
