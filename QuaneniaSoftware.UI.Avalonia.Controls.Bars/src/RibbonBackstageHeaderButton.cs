using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a button among the headers of a <see cref="RibbonBackstage"/>, which runs a command instead of showing a tab.
/// </summary>
[ToolboxItem(false)]
public class RibbonBackstageHeaderButton : Button {
	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonBackstageHeaderButton>();

	/// <summary>
	/// Gets or sets the label of the button.
	/// </summary>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageHeaderButtonAutomationPeer(this);
}
