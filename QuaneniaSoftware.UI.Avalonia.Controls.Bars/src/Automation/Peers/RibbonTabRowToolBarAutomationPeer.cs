namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;

/// <summary>
/// An automation peer for a <see cref="RibbonTabRowToolBar"/>.
/// </summary>
public class RibbonTabRowToolBarAutomationPeer : ControlAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabRowToolBarAutomationPeer"/> class.
	/// </summary>
	public RibbonTabRowToolBarAutomationPeer(RibbonTabRowToolBar owner)
		: base(owner)
	{
	}

	/// <summary>
	/// Gets the <see cref="AutomationControlType"/> for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType"/>.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.ToolBar;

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
	/// By default, the value of JSON key 'ribbonTabRowToolBarAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon tab row toolbar";
}
