using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the footer of a <see cref="Ribbon"/>, which shows the ribbon's <see cref="Ribbon.FooterContent"/> below
/// its tabs, for instance a message bar that the ribbon's <see cref="Ribbon.ClearFooterCommand"/> closes.
/// </summary>
public class RibbonFooterControl : ContentControl {
	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonFooterControlAutomationPeer(this);
}
