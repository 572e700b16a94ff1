using Avalonia.Automation.Peers;
using Avalonia.Controls;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a <see cref="Separator"/> that can be used in menu-based <see cref="ItemsControl"/> instances.
/// </summary>
[ToolboxItem(false)]
public class BarMenuSeparator : Separator {
	/// <summary>
	/// Initializes static members of the <see cref="BarMenuSeparator"/> class.
	/// </summary>
	static BarMenuSeparator() {
		// Setting the default per type makes every menu separator report itself as a menu control
		// without any style or attribute in markup.
		BarControlService.IsMenuControlProperty.OverrideDefaultValue(typeof(BarMenuSeparator), true);
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>
	/// The class-specific subclass of <see cref="AutomationPeer"/>.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new Automation.Peers.BarMenuSeparatorAutomationPeer(this);
	}
}
