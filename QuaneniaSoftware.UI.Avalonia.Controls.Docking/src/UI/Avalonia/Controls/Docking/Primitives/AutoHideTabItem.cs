using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the tab of an auto-hidden tool window; hovering or clicking it opens the window in the auto-hide popup.
/// </summary>
/// <remarks>
/// The tab shows the title of its tool window, its data context, and not the window itself, which the popup shows.
/// </remarks>
[PseudoClasses(":active", ":open", ":flashing", ":left", ":top", ":right", ":bottom")]
public class AutoHideTabItem : TemplatedControl {

	/// <summary>Identifies the <see cref="FlashColor"/> property.</summary>
	public static readonly StyledProperty<Color?> FlashColorProperty = AvaloniaProperty.Register<AutoHideTabItem, Color?>(nameof(FlashColor));

	/// <summary>Identifies the <see cref="FlashMode"/> property.</summary>
	public static readonly StyledProperty<TabFlashMode> FlashModeProperty = AvaloniaProperty.Register<AutoHideTabItem, TabFlashMode>(nameof(FlashMode));

	/// <summary>Identifies the <see cref="IsAutoHidePopupOpen"/> property.</summary>
	public static readonly StyledProperty<bool> IsAutoHidePopupOpenProperty = AvaloniaProperty.Register<AutoHideTabItem, bool>(nameof(IsAutoHidePopupOpen));

	/// <summary>Identifies the <see cref="Placement"/> property.</summary>
	public static readonly StyledProperty<Dock> PlacementProperty = AvaloniaProperty.Register<AutoHideTabItem, Dock>(nameof(Placement), Dock.Left);

	/// <summary>Identifies the <see cref="TintColor"/> property.</summary>
	public static readonly StyledProperty<Color> TintColorProperty = AvaloniaProperty.Register<AutoHideTabItem, Color>(nameof(TintColor), Colors.Transparent);

	/// <summary>Gets or sets the color that the tab flashes with.</summary>
	public Color? FlashColor { get => GetValue(FlashColorProperty); set => SetValue(FlashColorProperty, value); }

	/// <summary>Gets or sets how the tab flashes.</summary>
	public TabFlashMode FlashMode { get => GetValue(FlashModeProperty); set => SetValue(FlashModeProperty, value); }

	/// <summary>Gets or sets a value indicating whether the auto-hide popup shows the tool window.</summary>
	public bool IsAutoHidePopupOpen { get => GetValue(IsAutoHidePopupOpenProperty); set => SetValue(IsAutoHidePopupOpenProperty, value); }

	/// <summary>Gets or sets the side of the dock host where the tab is.</summary>
	public Dock Placement { get => GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }

	/// <summary>Gets or sets the color that tints the tab.</summary>
	public Color TintColor { get => GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }

	/// <summary>
	/// Gets the tool window of the tab.
	/// </summary>
	private ToolWindow? ToolWindow => this.DataContext as ToolWindow;

	/// <summary>
	/// Updates the pseudo-classes of the tab.
	/// </summary>
	internal void UpdateVisualState() {
		this.PseudoClasses.Set(":active", this.ToolWindow?.IsActive ?? false);
		this.PseudoClasses.Set(":open", this.IsAutoHidePopupOpen);
		this.PseudoClasses.Set(":flashing", (this.FlashMode != TabFlashMode.None) && this.FlashColor.HasValue);
		var placement = this.Placement;
		this.PseudoClasses.Set(":left", placement == Dock.Left);
		this.PseudoClasses.Set(":top", placement == Dock.Top);
		this.PseudoClasses.Set(":right", placement == Dock.Right);
		this.PseudoClasses.Set(":bottom", placement == Dock.Bottom);
	}

	/// <inheritdoc/>
	protected override void OnPointerEntered(PointerEventArgs e) {
		base.OnPointerEntered(e);
		if ((this.ToolWindow is { } toolWindow) && (toolWindow.DockHost is { } dockHost))
			dockHost.autoHidePopupController.ScheduleAutoHide(toolWindow, false);
	}

	/// <inheritdoc/>
	protected override void OnPointerExited(PointerEventArgs e) {
		base.OnPointerExited(e);
		if ((this.ToolWindow is { } toolWindow) && (toolWindow.DockHost is { } dockHost)) {
			dockHost.autoHidePopupController.ScheduleAutoHide(null!, false);
			dockHost.autoHidePopupController.Resume();
		}
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		base.OnPointerPressed(e);

		// A click opens the popup and activates the window
		if (!e.Handled && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && (this.ToolWindow is { } toolWindow)) {
			e.Handled = true;
			toolWindow.Activate(true);
		}
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if ((change.Property == IsAutoHidePopupOpenProperty) || (change.Property == PlacementProperty)
			|| (change.Property == FlashModeProperty) || (change.Property == FlashColorProperty)) {
			this.UpdateVisualState();
		}
	}

}
