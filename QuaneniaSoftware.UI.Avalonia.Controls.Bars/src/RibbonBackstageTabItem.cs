using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a tab of a <see cref="RibbonBackstage"/>: a header that, when selected, shows its content beside the headers.
/// </summary>
[ToolboxItem(false)]
public class RibbonBackstageTabItem : TabItem {
	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonBackstageTabItem>();

	/// <summary>
	/// Gets or sets the label of the tab.
	/// </summary>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageTabItemAutomationPeer(this);
}
