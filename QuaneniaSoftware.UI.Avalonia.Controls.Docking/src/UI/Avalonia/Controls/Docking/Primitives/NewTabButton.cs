using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the button of an <see cref="AdvancedTabControl"/> that requests a new tab.
/// </summary>
public class NewTabButton : Button {
}
