namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="StandaloneToolBarOverflowButton"/>.
/// </summary>
public class StandaloneToolBarOverflowButtonAutomationPeer : BarButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="StandaloneToolBarOverflowButtonAutomationPeer"/> class.
	/// </summary>
	public StandaloneToolBarOverflowButtonAutomationPeer(StandaloneToolBarOverflowButton owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'standaloneToolBarOverflowButtonAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "overflow button";
}
