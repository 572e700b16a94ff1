using System;
using Avalonia.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a <see cref="BarToggleButton"/> that has an on and off state.
/// </summary>
public class BarCheckBox : BarToggleButton {
	
	/// <summary>
	/// Creates AutomationPeer (http://msdn.microsoft.com/query/dev12.query?appId=Dev12IDEF1&l=EN-US&k=k(System.Windows.Controls.Control.OnCreateAutomationPeer);k(DevLang-csharp)&rd=true) that represents the <see cref="BarCheckBox"/>.
	/// </summary>
	protected override AutomationPeer? OnCreateAutomationPeer() {
		// Supplies a check-box-specific peer for UI automation in place of the peer the base
		// toggle button would create.
		return new BarCheckBoxAutomationPeer(this);
	}

	/// <summary>
	/// Gets the key to use to reference the style for this control, when theme styles are used or defined.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(BarCheckBox);
}
