namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="RibbonWindow"/>.
/// </summary>
public class RibbonWindowAutomationPeer : WindowAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonWindowAutomationPeer"/> class.
	/// </summary>
	public RibbonWindowAutomationPeer(RibbonWindow owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The class name.
	/// </returns>
	protected override string GetClassNameCore()
		=> this.Owner.GetType().Name;

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonWindowAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon window";
}
