using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the title bar of a window drawn within another window (such as an MDI child): it shows the title, the
/// icon and the minimize, maximize, restore and close buttons, and raises <see cref="MenuOpening"/> before it shows
/// its window menu.
/// </summary>
/// <remarks>
/// The buttons act through <see cref="WindowState"/>, which the window's template binds two-way to the window, and
/// through <see cref="CloseCommand"/>, which the window supplies.
/// </remarks>
[TemplatePart(CloseButtonPartName, typeof(Button))]
[TemplatePart(IconPartName, typeof(Control))]
[TemplatePart(MaximizeButtonPartName, typeof(Button))]
[TemplatePart(MinimizeButtonPartName, typeof(Button))]
[TemplatePart(RestoreButtonPartName, typeof(Button))]
[PseudoClasses(":maximized", ":minimized")]
public class ChromedTitleBar : TemplatedControl {

	private const string CloseButtonPartName = "PART_CloseButton";
	private const string IconPartName = "PART_Icon";
	private const string MaximizeButtonPartName = "PART_MaximizeButton";
	private const string MinimizeButtonPartName = "PART_MinimizeButton";
	private const string RestoreButtonPartName = "PART_RestoreButton";

	/// <summary>
	/// Identifies the <see cref="CloseCommand"/> property.
	/// </summary>
	public static readonly StyledProperty<ICommand?> CloseCommandProperty = AvaloniaProperty.Register<ChromedTitleBar, ICommand?>(nameof(CloseCommand));

	/// <summary>
	/// Identifies the <see cref="Icon"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<ChromedTitleBar, object?>(nameof(Icon));

	/// <summary>
	/// Identifies the <see cref="IconTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<ChromedTitleBar, IDataTemplate?>(nameof(IconTemplate));

	/// <summary>
	/// Identifies the <see cref="IsCloseButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsCloseButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsCloseButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsIconVisible"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsIconVisibleProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsIconVisible), true);

	/// <summary>
	/// Identifies the <see cref="IsMaximizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMaximizeButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMaximizeButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsMinimizeButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizeButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsMinimizeButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="IsRestoreButtonAllowed"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsRestoreButtonAllowedProperty = AvaloniaProperty.Register<ChromedTitleBar, bool>(nameof(IsRestoreButtonAllowed), true);

	/// <summary>
	/// Identifies the <see cref="Title"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> TitleProperty = AvaloniaProperty.Register<ChromedTitleBar, object?>(nameof(Title));

	/// <summary>
	/// Identifies the <see cref="WindowState"/> property.
	/// </summary>
	public static readonly StyledProperty<WindowState> WindowStateProperty = AvaloniaProperty.Register<ChromedTitleBar, WindowState>(
		nameof(WindowState), defaultBindingMode: BindingMode.TwoWay);

	private Button? closeButton;
	private Control? icon;
	private Button? maximizeButton;
	private Button? minimizeButton;
	private Button? restoreButton;

	static ChromedTitleBar() {
		IsCloseButtonAllowedProperty.Changed.AddClassHandler<ChromedTitleBar>((x, _) => x.UpdateButtons());
		IsMaximizeButtonAllowedProperty.Changed.AddClassHandler<ChromedTitleBar>((x, _) => x.UpdateButtons());
		IsMinimizeButtonAllowedProperty.Changed.AddClassHandler<ChromedTitleBar>((x, _) => x.UpdateButtons());
		IsRestoreButtonAllowedProperty.Changed.AddClassHandler<ChromedTitleBar>((x, _) => x.UpdateButtons());
		WindowStateProperty.Changed.AddClassHandler<ChromedTitleBar>((x, _) => x.UpdateButtons());
		ContextRequestedEvent.AddClassHandler<ChromedTitleBar>((x, e) => e.Handled = e.Handled || x.ShowWindowMenu());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedTitleBar"/> class.
	/// </summary>
	public ChromedTitleBar() {
		this.MaximizeCommand = new DelegateCommand<object?>(_ => this.SetCurrentValue(WindowStateProperty, WindowState.Maximized));
		this.MinimizeCommand = new DelegateCommand<object?>(_ => this.SetCurrentValue(WindowStateProperty, WindowState.Minimized));
		this.RestoreCommand = new DelegateCommand<object?>(_ => this.SetCurrentValue(WindowStateProperty, WindowState.Normal));
		this.UpdateButtons();
	}

	/// <summary>
	/// Occurs before the window menu opens; handlers may change the menu, cancel it or show their own.
	/// </summary>
	public event EventHandler<MenuEventArgs>? MenuOpening;

	/// <summary>
	/// Gets or sets the command that closes the window.
	/// </summary>
	public ICommand? CloseCommand {
		get => this.GetValue(CloseCommandProperty);
		set => this.SetValue(CloseCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the icon.
	/// </summary>
	public object? Icon {
		get => this.GetValue(IconProperty);
		set => this.SetValue(IconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template that displays <see cref="Icon"/>.
	/// </summary>
	public IDataTemplate? IconTemplate {
		get => this.GetValue(IconTemplateProperty);
		set => this.SetValue(IconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the close button may show.
	/// </summary>
	public bool IsCloseButtonAllowed {
		get => this.GetValue(IsCloseButtonAllowedProperty);
		set => this.SetValue(IsCloseButtonAllowedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the icon shows.
	/// </summary>
	public bool IsIconVisible {
		get => this.GetValue(IsIconVisibleProperty);
		set => this.SetValue(IsIconVisibleProperty, value);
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

	/// <summary>
	/// Gets the command that maximizes the window.
	/// </summary>
	public ICommand? MaximizeCommand { get; }

	/// <summary>
	/// Gets the command that minimizes the window.
	/// </summary>
	public ICommand? MinimizeCommand { get; }

	/// <summary>
	/// Gets the command that restores the window to its normal state.
	/// </summary>
	public ICommand? RestoreCommand { get; }

	/// <summary>
	/// Gets or sets the title.
	/// </summary>
	public object? Title {
		get => this.GetValue(TitleProperty);
		set => this.SetValue(TitleProperty, value);
	}

	/// <summary>
	/// Gets or sets the state of the window, which the window's template binds two-way to the window.
	/// </summary>
	public WindowState WindowState {
		get => this.GetValue(WindowStateProperty);
		set => this.SetValue(WindowStateProperty, value);
	}

	private MenuFlyout CreateWindowMenu() {
		var factory = MenuFactory.Current;
		var state = this.WindowState;
		MenuItem CreateItem(string name, SRName text, ICommand? command, bool isEnabled) {
			var menuItem = factory.CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = name, Text = SR.GetString(text), Command = command, Owner = this });
			menuItem.IsEnabled = isEnabled;
			return menuItem;
		}

		return factory.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions() {
			MenuItems = [
				CreateItem("RestoreMenuItem", SRName.WindowMenuRestoreText, this.RestoreCommand, this.IsRestoreButtonAllowed && (state != WindowState.Normal)),
				CreateItem("MinimizeMenuItem", SRName.WindowMenuMinimizeText, this.MinimizeCommand, this.IsMinimizeButtonAllowed && (state != WindowState.Minimized)),
				CreateItem("MaximizeMenuItem", SRName.WindowMenuMaximizeText, this.MaximizeCommand, this.IsMaximizeButtonAllowed && (state != WindowState.Maximized)),
				factory.CreateMenuSeparator(),
				CreateItem("CloseMenuItem", SRName.WindowMenuCloseText, this.CloseCommand, this.IsCloseButtonAllowed),
			],
		});
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.icon is not null)
			this.icon.PointerPressed -= this.OnIconPointerPressed;

		this.closeButton = e.NameScope.Find<Button>(CloseButtonPartName);
		this.icon = e.NameScope.Find<Control>(IconPartName);
		this.maximizeButton = e.NameScope.Find<Button>(MaximizeButtonPartName);
		this.minimizeButton = e.NameScope.Find<Button>(MinimizeButtonPartName);
		this.restoreButton = e.NameScope.Find<Button>(RestoreButtonPartName);

		this.closeButton?.Bind(Button.CommandProperty, this.GetObservable(CloseCommandProperty));
		this.maximizeButton?.SetCurrentValue(Button.CommandProperty, this.MaximizeCommand);
		this.minimizeButton?.SetCurrentValue(Button.CommandProperty, this.MinimizeCommand);
		this.restoreButton?.SetCurrentValue(Button.CommandProperty, this.RestoreCommand);
		if (this.icon is not null)
			this.icon.PointerPressed += this.OnIconPointerPressed;
		this.UpdateButtons();
	}

	private void OnIconPointerPressed(object? sender, PointerPressedEventArgs e) {
		if (!e.Handled && e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			e.Handled = this.ShowWindowMenu();
	}

	/// <summary>
	/// Raises <see cref="MenuOpening"/> with the window menu and shows the menu unless a handler cancelled it or
	/// showed it itself.
	/// </summary>
	/// <returns><c>true</c> if the menu was shown or handled; otherwise <c>false</c>.</returns>
	private bool ShowWindowMenu() {
		var e = new MenuEventArgs() { Menu = this.CreateWindowMenu(), Source = this };
		this.MenuOpening?.Invoke(this, e);
		if (e.Cancel)
			return false;
		if (!e.Handled && (e.Menu is { } menu))
			menu.ShowAt(this, true);
		return true;
	}

	private void UpdateButtons() {
		var state = this.WindowState;
		this.PseudoClasses.Set(":maximized", state == WindowState.Maximized);
		this.PseudoClasses.Set(":minimized", state == WindowState.Minimized);

		if (this.closeButton is not null)
			this.closeButton.IsVisible = this.IsCloseButtonAllowed;
		if (this.minimizeButton is not null)
			this.minimizeButton.IsVisible = this.IsMinimizeButtonAllowed && (state != WindowState.Minimized);
		if (this.maximizeButton is not null)
			this.maximizeButton.IsVisible = this.IsMaximizeButtonAllowed && (state != WindowState.Maximized);
		if (this.restoreButton is not null)
			this.restoreButton.IsVisible = this.IsRestoreButtonAllowed && (state != WindowState.Normal);
	}

}
