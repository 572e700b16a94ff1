using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a <see cref="Ribbon"/> quick access toolbar host, which can customize panel layouts through <see cref="RibbonQuickAccessToolBar.CreatePanel"/> to provide
/// multi-line support.
/// </summary>
public class RibbonQuickAccessToolBarHost : Decorator
{
	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBarHost"/> class.
	/// </summary>
	public RibbonQuickAccessToolBarHost()
	{
	}
}
