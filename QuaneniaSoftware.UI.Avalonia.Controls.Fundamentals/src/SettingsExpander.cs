using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a setting whose header toggles a list of further settings in and out of view.
/// </summary>
public class SettingsExpander : HeaderedItemsControl {

	/// <summary>
	/// Identifies the <see cref="IsExpanded"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsExpandedProperty =
		AvaloniaProperty.Register<SettingsExpander, bool>(nameof(IsExpanded), false, defaultBindingMode: BindingMode.TwoWay);

	/// <summary>
	/// Gets or sets whether the items are shown.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the items are shown; otherwise, <see langword="false"/>. The default is <see langword="false"/>.
	/// </value>
	public bool IsExpanded {
		get => GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsExpander"/> class.
	/// </summary>
	public SettingsExpander() {
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Creates a <see cref="SettingsExpanderAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>A <see cref="SettingsExpanderAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new SettingsExpanderAutomationPeer(this);
	}
}
