using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Exposes <see cref="SettingsCard" /> types to UI automation.
/// </summary>
public class SettingsCardAutomationPeer : ButtonAutomationPeer
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SettingsCardAutomationPeer" /> class.
	/// </summary>
	/// <param name="owner">The associated <see cref="Control" />.</param>
	public SettingsCardAutomationPeer(SettingsCard owner)
		: base(owner)
	{
	}

	/// <inheritdoc />
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Group;

	/// <inheritdoc />
	protected override string GetLocalizedControlTypeCore()
		=> "settings card";
}
