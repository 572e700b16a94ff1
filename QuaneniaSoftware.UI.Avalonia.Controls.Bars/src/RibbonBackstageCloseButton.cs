using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents the close button that appears in the upper-left corner of the backstage.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonBackstageCloseButton : Button
	{
		/// <summary>
		/// Creates and returns an <see cref="AutomationPeer"/> for this control.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			// A dedicated automation peer lets accessibility tools identify this button separately
			// from a plain Button.
			return new Automation.Peers.RibbonBackstageCloseButtonAutomationPeer(this);
		}
	}
}
