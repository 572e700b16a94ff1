using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a title bar drawn by the application for a top-level <see cref="Window"/>: it shows its content and the
/// minimize, maximize, restore and close buttons, acts on the window with them, and moves the window when dragged.
/// </summary>
/// <remarks>
/// A press that is still unhandled once it has gone through its route, and whose pointer no element outside the title
/// bar has captured, starts a system move of the window; a double press maximizes or restores it.
/// </remarks>
[TemplatePart(CloseButtonPartName, typeof(Button))]
[TemplatePart(MaximizeButtonPartName, typeof(Button))]
[TemplatePart(MinimizeButtonPartName, typeof(Button))]
[TemplatePart(RestoreButtonPartName, typeof(Button))]
[PseudoClasses(":maximized")]
public class WindowTitleBar : ContentControl {

	private const string CloseButtonPartName = "PART_CloseButton";
	private const string MaximizeButtonPartName = "PART_MaximizeButton";
	private const string MinimizeButtonPartName = "PART_MinimizeButton";
	private const string RestoreButtonPartName = "PART_RestoreButton";

	/// <summary>
	/// Identifies the <see cref="CanConfigureWindowClientArea"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> CanConfigureWindowClientAreaProperty = AvaloniaProperty.Register<WindowTitleBar, bool>(
		nameof(CanConfigureWindowClientArea), true);

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty = AvaloniaProperty.Register<WindowTitleBar, bool>(
		nameof(IsCloseButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty = AvaloniaProperty.Register<WindowTitleBar, bool>(
		nameof(IsMaximizeButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty = AvaloniaProperty.Register<WindowTitleBar, bool>(
		nameof(IsMinimizeButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty = AvaloniaProperty.Register<WindowTitleBar, bool>(
		nameof(IsRestoreButtonAllowed), true);

	private Button? closeButton;
	private Button? maximizeButton;
	private Button? minimizeButton;
	private Button? restoreButton;
	private Window? window;

	static WindowTitleBar() {
		CanConfigureWindowClientAreaProperty.Changed.AddClassHandler<WindowTitleBar>((x, _) => x.ConfigureWindowClientArea());
		IsCloseButtonAllowedProperty.Changed.AddClassHandler<WindowTitleBar>((x, _) => x.UpdateButtons());
		IsMaximizeButtonAllowedProperty.Changed.AddClassHandler<WindowTitleBar>((x, _) => x.UpdateButtons());
		IsMinimizeButtonAllowedProperty.Changed.AddClassHandler<WindowTitleBar>((x, _) => x.UpdateButtons());
		IsRestoreButtonAllowedProperty.Changed.AddClassHandler<WindowTitleBar>((x, _) => x.UpdateButtons());
	}

	/// <summary>
	/// Gets or sets whether the title bar extends the window's client area into its decorations, so that it replaces
	/// the system title bar.
	/// </summary>
	/// <value><c>true</c> to extend the client area; otherwise <c>false</c>. The default is <c>true</c>.</value>
	public bool CanConfigureWindowClientArea {
		get => this.GetValue(CanConfigureWindowClientAreaProperty);
		set => this.SetValue(CanConfigureWindowClientAreaProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the close button may show.
	/// </summary>
	public bool IsCloseButtonAllowed {
		get => this.GetValue(IsCloseButtonAllowedProperty);
		set => this.SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the maximize button may show.
	/// </summary>
	public bool IsMaximizeButtonAllowed {
		get => this.GetValue(IsMaximizeButtonAllowedProperty);
		set => this.SetValue(IsMaximizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the minimize button may show.
	/// </summary>
	public bool IsMinimizeButtonAllowed {
		get => this.GetValue(IsMinimizeButtonAllowedProperty);
		set => this.SetValue(IsMinimizeButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the restore button may show.
	/// </summary>
	public bool IsRestoreButtonAllowed {
		get => this.GetValue(IsRestoreButtonAllowedProperty);
		set => this.SetValue(IsRestoreButtonAllowedProperty, value);
	}

	private void ConfigureWindowClientArea() {
		if ((this.window is not { } window) || !this.CanConfigureWindowClientArea || (window.SystemDecorations == SystemDecorations.None))
			return;

		window.ExtendClientAreaToDecorationsHint = true;
		window.ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.NoChrome;
		window.ExtendClientAreaTitleBarHeightHint = -1;
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		SetClickHandler(ref this.closeButton, e.NameScope.Find<Button>(CloseButtonPartName), (_, _) => this.window?.Close());
		SetClickHandler(ref this.maximizeButton, e.NameScope.Find<Button>(MaximizeButtonPartName), (_, _) => this.SetWindowState(WindowState.Maximized));
		SetClickHandler(ref this.minimizeButton, e.NameScope.Find<Button>(MinimizeButtonPartName), (_, _) => this.SetWindowState(WindowState.Minimized));
		SetClickHandler(ref this.restoreButton, e.NameScope.Find<Button>(RestoreButtonPartName), (_, _) => this.SetWindowState(WindowState.Normal));
		this.UpdateButtons();
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);

		this.window = TopLevel.GetTopLevel(this) as Window;
		if (this.window is not null)
			this.window.PropertyChanged += this.OnWindowPropertyChanged;
		this.ConfigureWindowClientArea();
		this.UpdateButtons();
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		if (this.window is not null)
			this.window.PropertyChanged -= this.OnWindowPropertyChanged;
		this.window = null;

		base.OnDetachedFromVisualTree(e);
	}

	/// <inheritdoc/>
	protected override void OnPointerPressed(PointerPressedEventArgs e) {
		base.OnPointerPressed(e);
		if (e.Handled || (this.window is not { } window) || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		if (e.ClickCount == 2) {
			if (window.WindowState == WindowState.Maximized) {
				if (this.IsRestoreButtonAllowed)
					this.SetWindowState(WindowState.Normal);
			}
			else if (this.IsMaximizeButtonAllowed && window.CanResize)
				this.SetWindowState(WindowState.Maximized);
			e.Handled = true;
			return;
		}

		// The move starts once the press has gone through its whole route, so that a window which moves itself
		// (by handling the press or taking the pointer) is left to do so
		Dispatcher.UIThread.Post(() => {
			if (!e.Handled && ((e.Pointer.Captured is not Visual captured) || this.IsVisualAncestorOf(captured) || (captured == this)))
				window.BeginMoveDrag(e);
		}, DispatcherPriority.Send);
	}

	private void OnWindowPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
		if ((e.Property == Window.WindowStateProperty) || (e.Property == Window.CanResizeProperty))
			this.UpdateButtons();
	}

	private static void SetClickHandler(ref Button? field, Button? button, EventHandler<RoutedEventArgs> handler) {
		field = button;
		if (button is not null)
			button.Click += handler;
	}

	private void SetWindowState(WindowState state) {
		if (this.window is not null)
			this.window.WindowState = state;
	}

	private void UpdateButtons() {
		var isMaximized = this.window?.WindowState == WindowState.Maximized;
		var canResize = this.window?.CanResize ?? true;
		this.PseudoClasses.Set(":maximized", isMaximized);

		if (this.closeButton is not null)
			this.closeButton.IsVisible = this.IsCloseButtonAllowed;
		if (this.minimizeButton is not null)
			this.minimizeButton.IsVisible = this.IsMinimizeButtonAllowed;
		if (this.maximizeButton is not null)
			this.maximizeButton.IsVisible = this.IsMaximizeButtonAllowed && canResize && !isMaximized;
		if (this.restoreButton is not null)
			this.restoreButton.IsVisible = this.IsRestoreButtonAllowed && isMaximized;
	}

}
