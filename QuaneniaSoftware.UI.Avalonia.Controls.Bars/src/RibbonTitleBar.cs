using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the title bar of a <see cref="RibbonWindow"/>, styled by <see cref="RibbonWindow.TitleBarTheme"/>. It
/// hosts the quick access toolbar through a <see cref="Primitives.RibbonQuickAccessToolBarHost"/>, and shows as its
/// content the tabs of a minimized ribbon, built by the ribbon from <see cref="MinimizedTopTabCanvasDataTemplate"/> or,
/// while the ribbon's popup is open, from <see cref="OpenedMinimizedTopTabCanvasDataTemplate"/>.
/// </summary>
public class RibbonTitleBar : ContentControl {
	/// <summary>
	/// Identifies the <see cref="MinimizedTopTabCanvasDataTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> MinimizedTopTabCanvasDataTemplateProperty =
		AvaloniaProperty.Register<RibbonTitleBar, IDataTemplate?>(nameof(MinimizedTopTabCanvasDataTemplate));

	/// <summary>
	/// Identifies the <see cref="OpenedMinimizedTopTabCanvasDataTemplate"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> OpenedMinimizedTopTabCanvasDataTemplateProperty =
		AvaloniaProperty.Register<RibbonTitleBar, IDataTemplate?>(nameof(OpenedMinimizedTopTabCanvasDataTemplate));

	/// <summary>
	/// Gets or sets the template, built for the ribbon, that shows its tabs in the title bar while it is minimized.
	/// </summary>
	public IDataTemplate? MinimizedTopTabCanvasDataTemplate {
		get => GetValue(MinimizedTopTabCanvasDataTemplateProperty);
		set => SetValue(MinimizedTopTabCanvasDataTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the template, built for the ribbon, that shows its tabs in the title bar while it is minimized and its
	/// popup is open.
	/// </summary>
	public IDataTemplate? OpenedMinimizedTopTabCanvasDataTemplate {
		get => GetValue(OpenedMinimizedTopTabCanvasDataTemplateProperty);
		set => SetValue(OpenedMinimizedTopTabCanvasDataTemplateProperty, value);
	}
}
