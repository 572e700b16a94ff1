using System.Collections.Generic;
using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers
{
	/// <summary>
	/// Exposes <see cref="BarButton"/> types to UI automation.
	/// </summary>
	public class BarButtonAutomationPeer : ButtonAutomationPeer
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BarButtonAutomationPeer"/> class.
		/// </summary>
		/// <param name="owner">The owner.</param>
		public BarButtonAutomationPeer(BarButton owner)
			: base(owner)
		{ }

		/// <summary>
		/// When no ID, Name or distinct key is set, the ID falls back to the ID from the base peer.
		/// </summary>
		protected override string GetAutomationIdCore() => this.ResolveAutomationId(base.GetAutomationIdCore);

		/// <summary>
		/// Returning null here hides the button's template contents from automation clients.
		/// </summary>
		protected override IReadOnlyList<AutomationPeer> GetChildrenCore() => null;

		/// <summary>
		/// The class name reported is the runtime type, so subclasses report their own names.
		/// </summary>
		protected override string GetClassNameCore() => this.Owner.GetType().Name;

		protected override string GetLocalizedControlTypeCore() => "bar button";
	}
}
