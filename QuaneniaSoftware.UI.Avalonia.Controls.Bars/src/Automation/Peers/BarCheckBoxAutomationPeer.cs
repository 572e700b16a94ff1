using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="BarCheckBox"/> types to UI automation.
	/// </summary>
	public class BarCheckBoxAutomationPeer : BarToggleButtonAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BarCheckBoxAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public BarCheckBoxAutomationPeer(BarCheckBox owner)
			: base(owner)
		{ }

		/// <summary>
		/// This only changes the control type text; the ID, the children and the class name come
		/// from the toggle button peer.
		/// </summary>
		protected override string GetLocalizedControlTypeCore() => "bar checkbox";
	}
}
