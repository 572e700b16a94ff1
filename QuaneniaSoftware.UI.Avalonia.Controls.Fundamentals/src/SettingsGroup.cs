using Avalonia.Automation.Peers;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a titled group of settings, such as <see cref="SettingsCard"/> and <see cref="SettingsExpander"/> items.
/// </summary>
public class SettingsGroup : HeaderedItemsControl {

	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsGroup"/> class.
	/// </summary>
	public SettingsGroup() {
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Creates a <see cref="SettingsGroupAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>A <see cref="SettingsGroupAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new SettingsGroupAutomationPeer(this);
	}
}
