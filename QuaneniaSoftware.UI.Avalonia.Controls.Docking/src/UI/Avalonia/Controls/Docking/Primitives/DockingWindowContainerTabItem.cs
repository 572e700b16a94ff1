using System;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives {
	/// <summary>
	/// Represents a tab item for docking window containers.
	/// </summary>
	public class DockingWindowContainerTabItem : AdvancedTabItem {
		/// <summary>
		/// Returns class-specific implementations of <see cref="AutomationPeer" /> base class.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer() {
			// Supplies a docking-specific automation peer, while styling still resolves under
			// AdvancedTabItem, so this type needs no theme of its own.
			return new DockingWindowContainerTabItemAutomationPeer(this);
		}

		/// <summary>
		/// Gets the key of <see cref="Avalonia.Styling.Style" /> to use for this object.
		/// </summary>
		/// <remarks>Default value is <see cref="AdvancedTabItem" />.</remarks>
		/// <seealso href="https://docs.avaloniaui.net/docs/data/resources#style-inheritance"/>
		protected override Type StyleKeyOverride => typeof(AdvancedTabItem);
	}
}
