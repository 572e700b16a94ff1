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
	/// Identifies the <see cref="Key"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyProperty = BarControlService.KeyProperty.AddOwner<RibbonBackstageHeaderButton>();

	/// <summary>
	/// Identifies the <see cref="KeyTipText"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> KeyTipTextProperty = KeyTipService.KeyTipTextProperty.AddOwner<RibbonBackstageHeaderButton>();

	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty.AddOwner<RibbonBackstageHeaderButton>();

	/// <summary>
	/// Gets or sets the unique key that identifies the button.
	/// </summary>
	public string? Key {
		get => GetValue(KeyProperty);
		set => SetValue(KeyProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text of the button.
	/// </summary>
	public string? KeyTipText {
		get => GetValue(KeyTipTextProperty);
		set => SetValue(KeyTipTextProperty, value);
	}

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
