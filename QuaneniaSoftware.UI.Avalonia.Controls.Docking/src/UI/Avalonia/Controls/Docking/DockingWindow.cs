using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides the base class of the windows that a <see cref="DockSite"/> docks, floats, auto-hides and tabs.
/// </summary>
public abstract class DockingWindow : ContentControl, DockNode, DockTarget {

	private bool canAttachResolved = true;
	private bool canBecomeDocumentResolved = true;
	private bool canDockResolved = true;
	private bool canDragToLinkedDockSitesResolved = true;
	private bool canFloatResolved = true;
	private DockSite? dockSite;
	private bool isOpen;
	private bool lastIsFloating;
	private DockingWindowState lastState;
	private DockContainer? parentDockContainer;

	#region Styled properties

	/// <summary>Identifies the <see cref="CanAttach"/> property.</summary>
	public static readonly StyledProperty<bool> CanAttachProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanAttach), true);

	/// <summary>Identifies the <see cref="CanClose"/> property.</summary>
	public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanClose), true);

	/// <summary>Identifies the <see cref="CanCloseResolved"/> property.</summary>
	public static readonly StyledProperty<bool> CanCloseResolvedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanCloseResolved), true);

	/// <summary>Identifies the <see cref="CanDock"/> property.</summary>
	public static readonly StyledProperty<bool> CanDockProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanDock), true);

	/// <summary>Identifies the <see cref="CanDragToLinkedDockSites"/> property.</summary>
	public static readonly StyledProperty<bool> CanDragToLinkedDockSitesProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanDragToLinkedDockSites), true);

	/// <summary>Identifies the <see cref="CanFloat"/> property.</summary>
	public static readonly StyledProperty<bool> CanFloatProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanFloat), true);

	/// <summary>Identifies the <see cref="CanStandardMdiMaximize"/> property.</summary>
	public static readonly StyledProperty<bool> CanStandardMdiMaximizeProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanStandardMdiMaximize), true);

	/// <summary>Identifies the <see cref="CanStandardMdiMaximizeResolved"/> property.</summary>
	public static readonly StyledProperty<bool> CanStandardMdiMaximizeResolvedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanStandardMdiMaximizeResolved), true);

	/// <summary>Identifies the <see cref="CanStandardMdiMinimize"/> property.</summary>
	public static readonly StyledProperty<bool> CanStandardMdiMinimizeProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanStandardMdiMinimize), true);

	/// <summary>Identifies the <see cref="CanStandardMdiMinimizeResolved"/> property.</summary>
	public static readonly StyledProperty<bool> CanStandardMdiMinimizeResolvedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(CanStandardMdiMinimizeResolved), true);

	/// <summary>Identifies the <see cref="CloseReason"/> property.</summary>
	public static readonly StyledProperty<CloseReason> CloseReasonProperty = AvaloniaProperty.Register<DockingWindow, CloseReason>(nameof(CloseReason));

	/// <summary>Identifies the <see cref="ContainerMaxSize"/> property.</summary>
	public static readonly StyledProperty<Size> ContainerMaxSizeProperty = AvaloniaProperty.Register<DockingWindow, Size>(nameof(ContainerMaxSize), new Size(double.PositiveInfinity, double.PositiveInfinity));

	/// <summary>Identifies the <see cref="ContainerMinSize"/> property.</summary>
	public static readonly StyledProperty<Size> ContainerMinSizeProperty = AvaloniaProperty.Register<DockingWindow, Size>(nameof(ContainerMinSize), new Size(40, 40));

	/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate?>(nameof(IconTemplate));

	/// <summary>Identifies the <see cref="Icon"/> property.</summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<DockingWindow, object?>(nameof(Icon));

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsActive));

	/// <summary>Identifies the <see cref="IsHosted"/> property.</summary>
	public static readonly StyledProperty<bool> IsHostedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsHosted));

	/// <summary>Identifies the <see cref="IsSelected"/> property.</summary>
	public static readonly StyledProperty<bool> IsSelectedProperty = AvaloniaProperty.Register<DockingWindow, bool>(nameof(IsSelected));

	/// <summary>Identifies the <see cref="SizeToContentModes"/> property.</summary>
	public static readonly StyledProperty<SizeToContentModes> SizeToContentModesProperty = AvaloniaProperty.Register<DockingWindow, SizeToContentModes>(nameof(SizeToContentModes));

	/// <summary>Identifies the <see cref="StandardMdiBounds"/> property.</summary>
	public static readonly StyledProperty<Rect> StandardMdiBoundsProperty = AvaloniaProperty.Register<DockingWindow, Rect>(nameof(StandardMdiBounds), defaultBindingMode: BindingMode.TwoWay);

	/// <summary>Identifies the <see cref="StandardMdiTitleBarContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> StandardMdiTitleBarContextContentTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate?>(nameof(StandardMdiTitleBarContextContentTemplate));

	/// <summary>Identifies the <see cref="StandardMdiWindowState"/> property.</summary>
	public static readonly StyledProperty<WindowState> StandardMdiWindowStateProperty = AvaloniaProperty.Register<DockingWindow, WindowState>(nameof(StandardMdiWindowState), defaultBindingMode: BindingMode.TwoWay);

	/// <summary>Identifies the <see cref="TabbedMdiLayoutKind"/> property.</summary>
	public static readonly StyledProperty<TabLayoutKind> TabbedMdiLayoutKindProperty = AvaloniaProperty.Register<DockingWindow, TabLayoutKind>(nameof(TabbedMdiLayoutKind), defaultBindingMode: BindingMode.TwoWay);

	/// <summary>Identifies the <see cref="TabbedMdiTabContextContentTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> TabbedMdiTabContextContentTemplateProperty = AvaloniaProperty.Register<DockingWindow, IDataTemplate?>(nameof(TabbedMdiTabContextContentTemplate));

	/// <summary>Identifies the <see cref="TabFlashColor"/> property.</summary>
	public static readonly StyledProperty<Color?> TabFlashColorProperty = AvaloniaProperty.Register<DockingWindow, Color?>(nameof(TabFlashColor));

	/// <summary>Identifies the <see cref="TabFlashMode"/> property.</summary>
	public static readonly StyledProperty<TabFlashMode> TabFlashModeProperty = AvaloniaProperty.Register<DockingWindow, TabFlashMode>(nameof(TabFlashMode));

	/// <summary>Identifies the <see cref="TabTintColor"/> property.</summary>
	public static readonly StyledProperty<Color> TabTintColorProperty = AvaloniaProperty.Register<DockingWindow, Color>(nameof(TabTintColor), Colors.Transparent);

	/// <summary>Identifies the <see cref="TabToolTip"/> property.</summary>
	public static readonly StyledProperty<object?> TabToolTipProperty = AvaloniaProperty.Register<DockingWindow, object?>(nameof(TabToolTip));

	/// <summary>Identifies the <see cref="Title"/> property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<DockingWindow, string?>(nameof(Title));

	/// <summary>Identifies the <see cref="WindowGroupName"/> property.</summary>
	public static readonly StyledProperty<string?> WindowGroupNameProperty = AvaloniaProperty.Register<DockingWindow, string?>(nameof(WindowGroupName));

	#endregion

	/// <summary>
	/// Initializes static members of the <see cref="DockingWindow"/> class.
	/// </summary>
	static DockingWindow() {
		FocusableProperty.OverrideDefaultValue<DockingWindow>(true);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindow"/> class.
	/// </summary>
	/// <param name="state">The state that the window has before it is first opened.</param>
	private protected DockingWindow(DockingWindowState state) {
		this.lastState = state;
	}

	#region Properties

	/// <summary>Gets or sets a value indicating whether other windows can be attached to this window as tabs.</summary>
	public bool CanAttach { get => GetValue(CanAttachProperty); set => SetValue(CanAttachProperty, value); }

	/// <summary>Gets a value indicating whether other windows can be attached to this window, after the settings of the dock site.</summary>
	public bool CanAttachResolved => this.canAttachResolved;

	/// <summary>Gets a value indicating whether the window can become a document, after the settings of the dock site.</summary>
	public bool CanBecomeDocumentResolved => this.canBecomeDocumentResolved;

	/// <summary>Gets or sets a value indicating whether the window can be closed.</summary>
	public bool CanClose { get => GetValue(CanCloseProperty); set => SetValue(CanCloseProperty, value); }

	/// <summary>Gets a value indicating whether the window can be closed, after the settings of the dock site.</summary>
	public bool CanCloseResolved => GetValue(CanCloseResolvedProperty);

	/// <summary>Gets or sets a value indicating whether the window can be docked.</summary>
	public bool CanDock { get => GetValue(CanDockProperty); set => SetValue(CanDockProperty, value); }

	/// <summary>Gets a value indicating whether the window can be docked, after the settings of the dock site.</summary>
	public bool CanDockResolved => this.canDockResolved;

	/// <summary>Gets or sets a value indicating whether the window can be dragged to the dock sites linked to its own.</summary>
	public bool CanDragToLinkedDockSites { get => GetValue(CanDragToLinkedDockSitesProperty); set => SetValue(CanDragToLinkedDockSitesProperty, value); }

	/// <summary>Gets a value indicating whether the window can be dragged to linked dock sites, after the settings of the dock site.</summary>
	public bool CanDragToLinkedDockSitesResolved => this.canDragToLinkedDockSitesResolved;

	/// <summary>Gets or sets a value indicating whether the window can float.</summary>
	public bool CanFloat { get => GetValue(CanFloatProperty); set => SetValue(CanFloatProperty, value); }

	/// <summary>Gets a value indicating whether the window can float, after the settings of the dock site.</summary>
	public bool CanFloatResolved => this.canFloatResolved;

	/// <summary>Gets or sets a value indicating whether the window can be maximized in standard MDI.</summary>
	public bool CanStandardMdiMaximize { get => GetValue(CanStandardMdiMaximizeProperty); set => SetValue(CanStandardMdiMaximizeProperty, value); }

	/// <summary>Gets a value indicating whether the window can be maximized in standard MDI, after the settings of the dock site.</summary>
	public bool CanStandardMdiMaximizeResolved => GetValue(CanStandardMdiMaximizeResolvedProperty);

	/// <summary>Gets or sets a value indicating whether the window can be minimized in standard MDI.</summary>
	public bool CanStandardMdiMinimize { get => GetValue(CanStandardMdiMinimizeProperty); set => SetValue(CanStandardMdiMinimizeProperty, value); }

	/// <summary>Gets a value indicating whether the window can be minimized in standard MDI, after the settings of the dock site.</summary>
	public bool CanStandardMdiMinimizeResolved => GetValue(CanStandardMdiMinimizeResolvedProperty);

	/// <summary>Gets the reason why the window was last closed.</summary>
	public CloseReason CloseReason => GetValue(CloseReasonProperty);

	/// <summary>Gets or sets the size that the container of the window has when docked.</summary>
	public Size ContainerDockedSize { get; set; } = new Size(300, 200);

	/// <summary>Gets or sets the maximum size of the container of the window.</summary>
	public Size ContainerMaxSize { get => GetValue(ContainerMaxSizeProperty); set => SetValue(ContainerMaxSizeProperty, value); }

	/// <summary>Gets the maximum size of the container of the window, never smaller than the minimum size.</summary>
	public Size ContainerMaxSizeResolved => new Size(Math.Max(this.ContainerMinSizeResolved.Width, this.ContainerMaxSize.Width), Math.Max(this.ContainerMinSizeResolved.Height, this.ContainerMaxSize.Height));

	/// <summary>Gets or sets the minimum size of the container of the window.</summary>
	public Size ContainerMinSize { get => GetValue(ContainerMinSizeProperty); set => SetValue(ContainerMinSizeProperty, value); }

	/// <summary>Gets the minimum size of the container of the window, never negative.</summary>
	public Size ContainerMinSizeResolved => new Size(Math.Max(0, this.ContainerMinSize.Width), Math.Max(0, this.ContainerMinSize.Height));

	/// <summary>Gets the dock host that shows the window, if it is open.</summary>
	public DockHost? DockHost => this.parentDockContainer?.DockHost;

	/// <summary>Gets or sets the dock site that manages the window.</summary>
	public DockSite? DockSite {
		get => this.dockSite;
		set {
			if (this.dockSite == value)
				return;

			var oldDockSite = this.dockSite;
			this.dockSite = value;
			oldDockSite?.UnregisterWindow(this);
			value?.RegisterWindow(this);
		}
	}

	/// <summary>Gets or sets the icon of the window.</summary>
	public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

	/// <summary>Gets or sets the template of the icon.</summary>
	public IDataTemplate? IconTemplate { get => GetValue(IconTemplateProperty); set => SetValue(IconTemplateProperty, value); }

	/// <summary>Gets a value indicating whether the window is the active window of its dock site.</summary>
	public bool IsActive => GetValue(IsActiveProperty);

	/// <summary>Gets a value indicating whether the window is open in a container.</summary>
	public bool IsCurrentlyOpen => this.parentDockContainer is not null;

	/// <summary>Gets a value indicating whether the window floats, or floated when it was last open.</summary>
	public bool IsFloating => this.IsCurrentlyOpen ? (this.DockHost?.IsFloatingDockHost() ?? false) : this.lastIsFloating;

	/// <summary>Gets a value indicating whether the window is hosted in a container.</summary>
	public bool IsHosted => GetValue(IsHostedProperty);

	/// <summary>Gets a value indicating whether the window is open.</summary>
	public bool IsOpen => this.isOpen;

	/// <summary>Gets or sets a value indicating whether the window is the selected window of its container.</summary>
	public bool IsSelected { get => GetValue(IsSelectedProperty); set => SetValue(IsSelectedProperty, value); }

	/// <summary>Gets the time when the window was last active.</summary>
	public DateTime LastActiveDateTime { get; internal set; }

	/// <summary>Gets the element that last had the focus within the window.</summary>
	public IInputElement? LastFocusedElement { get; private set; }

	/// <summary>Gets the tool window container or tabbed MDI container of the window, if any.</summary>
	public DockingWindowContainerBase? ParentContainer => this.parentDockContainer as DockingWindowContainerBase;

	/// <summary>Gets the container of the window, if any.</summary>
	internal DockContainer? ParentDockContainer => this.parentDockContainer;

	/// <summary>Gets or sets where the window takes the size of its content.</summary>
	public SizeToContentModes SizeToContentModes { get => GetValue(SizeToContentModesProperty); set => SetValue(SizeToContentModesProperty, value); }

	/// <summary>Gets or sets the bounds of the window in standard MDI.</summary>
	public Rect StandardMdiBounds { get => GetValue(StandardMdiBoundsProperty); set => SetValue(StandardMdiBoundsProperty, value); }

	/// <summary>Gets or sets the template of the context content of the title bar in standard MDI.</summary>
	public IDataTemplate? StandardMdiTitleBarContextContentTemplate { get => GetValue(StandardMdiTitleBarContextContentTemplateProperty); set => SetValue(StandardMdiTitleBarContextContentTemplateProperty, value); }

	/// <summary>Gets or sets the state of the window in standard MDI.</summary>
	public WindowState StandardMdiWindowState { get => GetValue(StandardMdiWindowStateProperty); set => SetValue(StandardMdiWindowStateProperty, value); }

	/// <summary>Gets or sets the kind of the tab of the window in tabbed MDI.</summary>
	public TabLayoutKind TabbedMdiLayoutKind { get => GetValue(TabbedMdiLayoutKindProperty); set => SetValue(TabbedMdiLayoutKindProperty, value); }

	/// <summary>Gets or sets the template of the context content of the tab in tabbed MDI.</summary>
	public IDataTemplate? TabbedMdiTabContextContentTemplate { get => GetValue(TabbedMdiTabContextContentTemplateProperty); set => SetValue(TabbedMdiTabContextContentTemplateProperty, value); }

	/// <summary>Gets or sets the color that the tab flashes with.</summary>
	public Color? TabFlashColor { get => GetValue(TabFlashColorProperty); set => SetValue(TabFlashColorProperty, value); }

	/// <summary>Gets or sets how the tab flashes.</summary>
	public TabFlashMode TabFlashMode { get => GetValue(TabFlashModeProperty); set => SetValue(TabFlashModeProperty, value); }

	/// <summary>Gets or sets the color that tints the tab.</summary>
	public Color TabTintColor { get => GetValue(TabTintColorProperty); set => SetValue(TabTintColorProperty, value); }

	/// <summary>Gets or sets the tool tip of the tab.</summary>
	public object? TabToolTip { get => GetValue(TabToolTipProperty); set => SetValue(TabToolTipProperty, value); }

	/// <summary>Gets or sets the title of the window.</summary>
	public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

	/// <summary>Gets or sets the unique ID of the window, which breadcrumbs and saved layouts use.</summary>
	public Guid UniqueId { get; set; } = Guid.NewGuid();

	/// <summary>Gets or sets the name of the group of the window: a window opens next to the last active open window of its group.</summary>
	public string? WindowGroupName { get => GetValue(WindowGroupNameProperty); set => SetValue(WindowGroupNameProperty, value); }

	#endregion

	#region Public methods

	/// <summary>
	/// Opens the window if needed and selects it.
	/// </summary>
	/// <param name="focus">A value indicating whether the window becomes the active window and takes the focus.</param>
	public void Activate(bool focus) => this.DockSite?.DockingManager.ShowWindow(this, focus);

	/// <summary>
	/// Closes the window.
	/// </summary>
	/// <returns><see langword="true"/> if the window was closed; otherwise, <see langword="false"/> if the closing was canceled.</returns>
	public bool Close() => this.DockSite?.DockingManager.Close(this, CloseReason.User, false, true) ?? false;

	/// <summary>
	/// Opens the window if needed, selects it and activates it.
	/// </summary>
	public void Open() => this.Activate(true);

	/// <summary>
	/// Opens the window at the place it had before it was last moved, or at its default location.
	/// </summary>
	public void Restore() => this.DockSite?.DockingManager.Restore(new SetterCollection<DockingWindow>(this), null!, null);

	#endregion

	#region Internal methods

	/// <summary>
	/// Returns the state of the window, or the state it had when it was last open.
	/// </summary>
	/// <returns>The state of the window.</returns>
	public DockingWindowState GetCurrentState() {
		if (this.parentDockContainer is IPanelNode)
			return DockingWindowState.Document;
		if (this.parentDockContainer is ToolWindowContainer toolWindowContainer)
			return toolWindowContainer.State;
		return this.lastState;
	}

	/// <summary>
	/// Returns the size that the window takes when it floats for the first time.
	/// </summary>
	/// <returns>The floating size.</returns>
	internal Size GetDefaultFloatingSize() {
		var size = this.ContainerDockedSize;
		return new Size(Math.Max(200, size.Width), Math.Max(150, size.Height));
	}

	/// <summary>
	/// Returns the index of the window in its container.
	/// </summary>
	/// <returns>The index, or -1 when the window isn't in a container.</returns>
	internal int GetIndexInContainer() => this.ParentContainer?.Windows.IndexOf(this) ?? -1;

	/// <summary>
	/// Called when the window opens with no previous location, before the dock site is asked; a derived window can choose
	/// its location in the arguments.
	/// </summary>
	/// <param name="e">The arguments of the default location.</param>
	protected internal virtual void HandleOpeningDefaultLocation(DockingWindowDefaultLocationEventArgs e) {
	}

	/// <summary>
	/// Sets the container that holds the window.
	/// </summary>
	/// <param name="container">The container, or <see langword="null"/> when the window leaves its container.</param>
	internal void SetParentDockContainer(DockContainer? container) {
		if (this.parentDockContainer == container)
			return;

		if (this.parentDockContainer is not null) {
			// The state and floating flag are remembered, so a closed window reopens as it was
			this.lastState = this.GetCurrentState();
			this.lastIsFloating = this.IsFloating;
		}
		this.parentDockContainer = container;
		if (container is not null) {
			this.lastState = this.GetCurrentState();
			this.SetCurrentValue(IsHostedProperty, true);
		}
	}

	/// <summary>
	/// Sets whether the window is open.
	/// </summary>
	/// <param name="value">A value indicating whether the window is open.</param>
	internal void SetIsOpen(bool value) => this.isOpen = value;

	/// <summary>
	/// Updates <see cref="CanAttachResolved"/>.
	/// </summary>
	internal void UpdateCanAttachResolved() => this.canAttachResolved = this.CanAttach;

	/// <summary>
	/// Updates <see cref="CanDockResolved"/>.
	/// </summary>
	internal void UpdateCanDockResolved() => this.canDockResolved = this.CanDock;

	/// <summary>
	/// Updates whether the tab of the window can be dragged: the tabs of a container drag when its windows can move.
	/// </summary>
	internal void UpdateCanDragTabResolved() {
		var tabControl = this.ParentContainer?.TabControl;
		if (tabControl is not null)
			tabControl.CanTabsDrag = this.ParentContainer!.Windows.Any(x => x.CanDockResolved || x.CanFloatResolved);
	}

	/// <summary>
	/// Updates the resolved values of the window.
	/// </summary>
	internal void UpdateResolvedValues() {
		this.UpdateCanAttachResolved();
		this.UpdateCanDockResolved();
		this.canBecomeDocumentResolved = this.GetCanBecomeDocument();
		this.canDragToLinkedDockSitesResolved = this.CanDragToLinkedDockSites;
		this.canFloatResolved = this.CanFloat;
		this.SetCurrentValue(CanCloseResolvedProperty, this.CanClose);
		this.SetCurrentValue(CanStandardMdiMaximizeResolvedProperty, this.CanStandardMdiMaximize);
		this.SetCurrentValue(CanStandardMdiMinimizeResolvedProperty, this.CanStandardMdiMinimize);
		this.UpdateCanDragTabResolved();
	}

	/// <summary>
	/// Returns whether the window can become a document.
	/// </summary>
	/// <returns><see langword="true"/> if it can; otherwise, <see langword="false"/>.</returns>
	private protected virtual bool GetCanBecomeDocument() => true;

	#endregion

	#region Overrides

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		base.OnGotFocus(e);
		if (e.Source is IInputElement element)
			this.LastFocusedElement = element;
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		if ((change.Property == CanCloseProperty) || (change.Property == CanFloatProperty) || (change.Property == CanDockProperty)
			|| (change.Property == CanAttachProperty) || (change.Property == CanDragToLinkedDockSitesProperty)
			|| (change.Property == CanStandardMdiMaximizeProperty) || (change.Property == CanStandardMdiMinimizeProperty)) {
			this.UpdateResolvedValues();
		}
		else if (change.Property == IsActiveProperty) {
			if (change.GetNewValue<bool>())
				this.LastActiveDateTime = DateTime.Now;
		}
		else if (change.Property == IsSelectedProperty) {
			// A window that is selected becomes the selected window of its container
			if (change.GetNewValue<bool>() && (this.ParentContainer is { } container) && (container.SelectedWindow != this))
				container.SelectedWindow = this;
		}
		else if (change.Property == IsKeyboardFocusWithinProperty) {
			// The window that holds the focus is the active window of its dock site
			if (change.GetNewValue<bool>() && this.IsCurrentlyOpen && (this.DockSite is { } site) && (site.ActiveWindow != this))
				site.ActiveWindow = this;
		}
	}

	#endregion

	#region DockNode and DockTarget

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => Array.Empty<DockNode>();

	/// <inheritdoc/>
	bool DockTarget.HasDockGuides => false;

	/// <inheritdoc/>
	bool DockTarget.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	DockingWindowState DockTarget.GetState(Dock? side) {
		var state = this.GetCurrentState();
		return (side.HasValue && (state == DockingWindowState.AutoHide)) ? DockingWindowState.Docked : state;
	}

	/// <inheritdoc/>
	bool DockTarget.SupportsAttach(DockHost source) => false;

	/// <inheritdoc/>
	bool DockTarget.SupportsInnerSideDock(DockHost source) => false;

	/// <inheritdoc/>
	bool DockTarget.SupportsOuterSideDock(DockHost source) => false;

	#endregion

}
