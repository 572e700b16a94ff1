using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a <see cref="Separator"/> that can be used in <see cref="ToolBar"/> instances.
/// </summary>
[PseudoClasses(":horizontal", ":vertical")]
public class BarSeparator : Separator {
	/// <summary>
	/// Initializes static members of the <see cref="BarSeparator"/> class.
	/// </summary>
	static BarSeparator() {
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.OverrideDefaultValue<BarSeparator>(true);
		BarControlService.IsVerticalLayoutOrientationSupportedProperty.Changed.AddClassHandler<BarSeparator>((x, e) => x.OnAssociatedItemMetricsChanged());
		BarControlService.ItemLayoutOrientationProperty.Changed.AddClassHandler<BarSeparator>((x, e) => x.OnAssociatedItemMetricsChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarSeparator"/> class.
	/// </summary>
	public BarSeparator() {
		// The class handler above only fires on changes, so the pseudo-classes are set once here
		// for a separator whose properties keep their defaults.
		this.OnAssociatedItemMetricsChanged();
	}

	private void OnAssociatedItemMetricsChanged() {
		// Pseudoclasses: vertical only where the item is laid out vertically and supports it
		var isHorizontal = !BarControlService.GetIsVerticalLayoutOrientationSupported(this) || (BarControlService.GetItemLayoutOrientation(this) == Orientation.Horizontal);
		this.PseudoClasses.SetWorkaround(":horizontal", isHorizontal);
		this.PseudoClasses.SetWorkaround(":vertical", !isHorizontal);
	}

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>
	/// The class-specific subclass of <see cref="AutomationPeer"/>.
	/// </returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new BarSeparatorAutomationPeer(this);
	}
}
