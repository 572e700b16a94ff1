using System.ComponentModel;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a separator among the headers of a <see cref="RibbonBackstage"/>.
/// </summary>
[ToolboxItem(false)]
public class RibbonBackstageHeaderSeparator : Separator {
	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonBackstageHeaderSeparatorAutomationPeer(this);
}
