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
	/// Identifies the <see cref="Key"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonBackstageTabItem>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RibbonBackstageTabItem>();

	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonBackstageTabItem>();

	/// <summary>
	/// Gets or sets the unique key that identifies the tab.
	/// </summary>
	public string? Key {
		get => GetValue(KeyProperty);
		set => SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text of the tab.
	/// </summary>
	public string? KeyTipText {
		get => GetValue(KeyTipTextProperty);
		set => SetValue(KeyTipTextProperty, value);
	}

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
