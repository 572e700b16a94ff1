namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="RibbonQuickAccessToolBarOverflowButton"/>.
/// </summary>
public class RibbonQuickAccessToolBarOverflowButtonAutomationPeer : BarButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarOverflowButtonAutomationPeer"/> class.
	/// </summary>
	public RibbonQuickAccessToolBarOverflowButtonAutomationPeer(RibbonQuickAccessToolBarOverflowButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonQuickAccessToolBarOverflowButtonAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "overflow button";
}
