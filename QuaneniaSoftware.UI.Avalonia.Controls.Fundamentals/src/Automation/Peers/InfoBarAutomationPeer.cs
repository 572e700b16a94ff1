using Avalonia.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

/// <summary>
/// Represents the automation peer class for the <see cref="InfoBar" /> class.
/// </summary>
public class InfoBarAutomationPeer : ContentControlAutomationPeer {

	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBarAutomationPeer" /> class.
	/// </summary>
	public InfoBarAutomationPeer(InfoBar owner) : base(owner) {
	}

	/// <inheritdoc />
	/// 
	protected override AutomationControlType GetAutomationControlTypeCore() {
		// The status bar type lets screen readers treat the bar as a status message area.
		return AutomationControlType.StatusBar;
	}

	/// <inheritdoc />
	/// 
	protected override string? GetClassNameCore() {
		// The runtime type name is reported, so subclasses report their own name.
		return Owner.GetType().Name;
	}

	/// <inheritdoc />
	/// 
	protected override string? GetLocalizedControlTypeCore() {
		return "info bar";
	}
} 
