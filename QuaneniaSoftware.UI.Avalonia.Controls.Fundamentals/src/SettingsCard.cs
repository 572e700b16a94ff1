using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents one setting: a card-shaped button that holds the setting's content and controls.
/// </summary>
public class SettingsCard : Button {

	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsCard"/> class.
	/// </summary>
	public SettingsCard() {
		AssemblyInfo.Instance.ValidateLicense(this);
	}

	/// <summary>
	/// Creates a <see cref="SettingsCardAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>A <see cref="SettingsCardAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new SettingsCardAutomationPeer(this);
	}
}
