using System.Collections.Specialized;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents the host of a docking layout: the primary one of a dock site, or a floating one; it shows its child, the
/// auto-hide tab strips at its four sides and the auto-hide popup.
/// </summary>
[TemplatePart("PART_ContentArea", typeof(Panel))]
[TemplatePart("PART_LeftAutoHideTabStrip", typeof(AutoHideTabStrip))]
[TemplatePart("PART_TopAutoHideTabStrip", typeof(AutoHideTabStrip))]
[TemplatePart("PART_RightAutoHideTabStrip", typeof(AutoHideTabStrip))]
[TemplatePart("PART_BottomAutoHideTabStrip", typeof(AutoHideTabStrip))]
[PseudoClasses(":active", ":empty", ":floating")]
public class DockHost : TemplatedControl, DockNode, DockTarget {

	#region Styled properties

	/// <summary>Identifies the <see cref="CanClose"/> property.</summary>
	public static readonly StyledProperty<bool> CanCloseProperty = AvaloniaProperty.Register<DockHost, bool>(nameof(CanClose), true);

	/// <summary>Identifies the <see cref="Child"/> property.</summary>
	public static readonly StyledProperty<Control?> ChildProperty = AvaloniaProperty.Register<DockHost, Control?>(nameof(Child));

	/// <summary>Identifies the <see cref="IconTemplate"/> property.</summary>
	public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty = AvaloniaProperty.Register<DockHost, IDataTemplate?>(nameof(IconTemplate));

	/// <summary>Identifies the <see cref="Icon"/> property.</summary>
	public static readonly StyledProperty<object?> IconProperty = AvaloniaProperty.Register<DockHost, object?>(nameof(Icon));

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockHost, bool>(nameof(IsActive));

	/// <summary>Identifies the <see cref="Title"/> property.</summary>
	public static readonly StyledProperty<string?> TitleProperty = AvaloniaProperty.Register<DockHost, string?>(nameof(Title));

	#endregion

	/// <summary>
	/// The popup that shows an auto-hidden tool window, while it is open.
	/// </summary>
	internal AutoHidePopupPanel? autoHidePopup;

	/// <summary>
	/// The host on which the pointer was pressed to start the current drag, if any.
	/// </summary>
	internal DockHost? _mouseDownHost;

	/// <summary>
	/// The controller that opens and closes the auto-hide popup on timers.
	/// </summary>
	internal readonly AutoHidePopupController autoHidePopupController;

	private readonly ToolWindowContainerCollection autoHideLeftContainers = new ToolWindowContainerCollection();
	private readonly ToolWindowContainerCollection autoHideTopContainers = new ToolWindowContainerCollection();
	private readonly ToolWindowContainerCollection autoHideRightContainers = new ToolWindowContainerCollection();
	private readonly ToolWindowContainerCollection autoHideBottomContainers = new ToolWindowContainerCollection();
	private Panel? contentArea;
	private DockNode? deferredContent;
	private DockSite? dockSite;
	private Vector? floatingOffset;
	private Point? floatingLocation;
	private Size floatingSize = new Size(300, 200);
	private WindowState floatingWindowState;
	private bool isChildChanging;
	private DockHost? pendingHost;
	private DockingWindowState? pendingState;
	private DockHost? sourceDockHost;
	private DockingWindowState? sourceState;
	private IWindowHost? windowHost;
	private EventHandler? activeStateChanged;
	private EventHandler? dockHostChanged;
	private EventHandler? dockSiteChanged;
	private EventHandler? layoutUpdated;
	private EventHandler? sizeChanged;

	/// <summary>
	/// Raised when a drag of the host is requested.
	/// </summary>
	internal event EventHandler<PointerPressRoutedEventArgs>? DragRequested;

	/// <summary>
	/// Initializes a new instance of the <see cref="DockHost"/> class.
	/// </summary>
	public DockHost() {
		this.autoHidePopupController = new AutoHidePopupController(this);
		this.Focusable = true;
		foreach (var containers in new[] { this.autoHideLeftContainers, this.autoHideTopContainers, this.autoHideRightContainers, this.autoHideBottomContainers })
			containers.CollectionChanged += this.OnAutoHideContainersChanged;
	}

	#region Properties

	/// <summary>Gets the tool window containers auto-hidden at the bottom side.</summary>
	public ToolWindowContainerCollection AutoHideBottomContainers => this.autoHideBottomContainers;

	/// <summary>Gets the tool window containers auto-hidden at the left side.</summary>
	public ToolWindowContainerCollection AutoHideLeftContainers => this.autoHideLeftContainers;

	/// <summary>Gets the tool window containers auto-hidden at the right side.</summary>
	public ToolWindowContainerCollection AutoHideRightContainers => this.autoHideRightContainers;

	/// <summary>Gets the tool window containers auto-hidden at the top side.</summary>
	public ToolWindowContainerCollection AutoHideTopContainers => this.autoHideTopContainers;

	/// <summary>Gets the tool window shown in the auto-hide popup, if any.</summary>
	public ToolWindow? AutoHidePopupToolWindow { get; private set; }

	/// <summary>Gets the tab strip of the tool windows auto-hidden at the bottom side.</summary>
	internal AutoHideTabStrip? BottomAutoHideTabStrip { get; private set; }

	/// <summary>Gets a value indicating whether all the windows of the host can be closed.</summary>
	public bool CanClose { get => GetValue(CanCloseProperty); private set => SetValue(CanCloseProperty, value); }

	/// <summary>Gets or sets the root of the layout of the host.</summary>
	[Content]
	public Control? Child { get => GetValue(ChildProperty); set => SetValue(ChildProperty, value); }

	/// <summary>Gets or sets the function that moves the windows of deferred content when a deferred drag ends.</summary>
	internal Func<DockingManager, DockHost, bool, DockNode>? DeferredContentFactory { get; set; }

	/// <summary>Gets the dock site of the host.</summary>
	public DockSite? DockSite {
		get => this.dockSite;
		internal set {
			if (this.dockSite == value)
				return;

			// The host is told to leave while it still refers to its dock site, so its window host can release it there
			if (this.dockSite is not null)
				this.dockSiteChanged?.Invoke(this, EventArgs.Empty);
			this.dockSite = value;
		}
	}

	/// <summary>Gets or sets the offset applied to a native floating window when its drag starts.</summary>
	internal Vector? DragOffset { get => this.floatingOffset; set => this.floatingOffset = value; }

	/// <summary>Gets or sets the size of the floating window.</summary>
	internal Size FloatingWindowDockedSize { get => this.floatingSize; set => this.floatingSize = value; }

	/// <summary>Gets or sets the location of the floating window.</summary>
	internal Point? FloatingWindowOrigin { get => this.floatingLocation; set => this.floatingLocation = value; }

	/// <summary>Sets the state of the floating window.</summary>
	internal WindowState FloatingWindowState {
		set {
			if (this.floatingWindowState == value)
				return;
			this.floatingWindowState = value;
			this.sizeChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>Gets or sets the icon of the host.</summary>
	public object? Icon { get => GetValue(IconProperty); set => SetValue(IconProperty, value); }

	/// <summary>Gets or sets the template of the icon.</summary>
	public IDataTemplate? IconTemplate { get => GetValue(IconTemplateProperty); set => SetValue(IconTemplateProperty, value); }

	/// <summary>Gets a value indicating whether the host holds the active window.</summary>
	public bool IsActive { get => GetValue(IsActiveProperty); internal set => SetValue(IsActiveProperty, value); }

	/// <summary>Gets a value indicating whether the auto-hide popup is open.</summary>
	public bool IsAutoHidePopupOpen { get; private set; }

	/// <summary>Gets a value indicating whether the host holds no window.</summary>
	public bool IsEmpty { get; private set; }

	/// <summary>Gets the role and content of the host.</summary>
	public DockLayoutKind LayoutKind {
		get {
			if (this.IsPrimaryDockHost())
				return DockLayoutKind.Root;
			if ((this.GetDeferredContent() ?? this.Child as DockNode) is Workspace workspace)
				return (workspace.Content is IWindowNode) ? DockLayoutKind.MdiWorkspace : DockLayoutKind.Workspace;
			return DockLayoutKind.Floating;
		}
	}

	/// <summary>Gets the tab strip of the tool windows auto-hidden at the left side.</summary>
	internal AutoHideTabStrip? LeftAutoHideTabStrip { get; private set; }

	/// <summary>Gets the largest size that the content of the host allows.</summary>
	internal Size MaximumContentSize => (this.Child as DockablePanel)?.MaxSize ?? new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <summary>Gets the smallest size that the content of the host allows.</summary>
	internal Size MinimumContentSize => (this.Child as DockablePanel)?.MinSize ?? default;

	/// <summary>Sets the host that the windows go to, instead of closing, when the host closes.</summary>
	internal DockHost? PendingHost { set => this.pendingHost = value; }

	/// <summary>Gets the tab strip of the tool windows auto-hidden at the right side.</summary>
	internal AutoHideTabStrip? RightAutoHideTabStrip { get; private set; }

	/// <summary>Gets the size of the splitters.</summary>
	internal double SplitterSize => Math.Round(Math.Max(1, this.DockSite?.SplitterSize ?? 5));

	/// <summary>Gets or sets the title of the host, which its floating window shows.</summary>
	public string? Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }

	/// <summary>Gets the tab strip of the tool windows auto-hidden at the top side.</summary>
	internal AutoHideTabStrip? TopAutoHideTabStrip { get; private set; }

	/// <summary>Gets the workspace of the host, if any.</summary>
	public Workspace? Workspace => NodeSearch.FindNodes<Workspace>(this).Select(x => x.GetNode()).FirstOrDefault();

	#endregion

	#region Layout tree

	/// <summary>
	/// Returns the MDI host in the workspace of the host, if any.
	/// </summary>
	/// <returns>The MDI host.</returns>
	internal IWindowNode? GetMdiHost() => this.Workspace?.Content as IWindowNode;

	/// <summary>
	/// Returns whether this is the primary dock host of its dock site.
	/// </summary>
	/// <returns><see langword="true"/> if it is; otherwise, <see langword="false"/>.</returns>
	internal bool IsPrimaryDockHost() => (this.DockSite is { } site) && (site.PrimaryDockHost == this);

	/// <summary>
	/// Returns whether this is a floating dock host of its dock site.
	/// </summary>
	/// <returns><see langword="true"/> if it is; otherwise, <see langword="false"/>.</returns>
	internal bool IsFloatingDockHost() => (this.DockSite is not null) && !this.IsPrimaryDockHost();

	/// <summary>
	/// Returns whether the host is shown in a floating window.
	/// </summary>
	/// <returns><see langword="true"/> if it is; otherwise, <see langword="false"/>.</returns>
	internal bool IsFloating() => this.windowHost is not null;

	/// <summary>
	/// Returns whether the host is shown in a native window.
	/// </summary>
	/// <returns><see langword="true"/> if it is; otherwise, <see langword="false"/>.</returns>
	internal bool IsHostedInWindow() => this.windowHost is NativeFloatingWindowHost;

	/// <summary>
	/// Returns whether the update of the host is suppressed, which it is while it holds deferred content.
	/// </summary>
	/// <returns><see langword="true"/> if it is; otherwise, <see langword="false"/>.</returns>
	internal bool IsUpdateSuppressed() => this.HasDeferredContent();

	/// <summary>
	/// Returns the windows that a drag of the host moves.
	/// </summary>
	/// <returns>The windows.</returns>
	internal IEnumerable<DockingWindow> GetDraggedWindows() {
		var root = this.GetDeferredContent();
		if (root is DockingWindow window)
			return new[] { window };
		return NodeSearch.FindNodes<DockingWindow>(root ?? this).Select(x => x.GetNode());
	}

	/// <summary>
	/// Sets whether the child is being replaced as part of a docking operation.
	/// </summary>
	/// <param name="value">A value indicating whether the child is being replaced.</param>
	internal void SetIsChildChanging(bool value) => this.isChildChanging = value;

	/// <summary>
	/// Sets whether a docking operation has changed the host; the host keeps no flag of its own, since the docking manager
	/// keeps the hosts that an operation changed and refreshes them when it ends.
	/// </summary>
	/// <param name="value">A value indicating whether the host was changed.</param>
	internal void SetIsInvalidated(bool value) {
	}

	/// <summary>
	/// Sets whether the layout of the host needs a new pass.
	/// </summary>
	/// <param name="value">A value indicating whether a pass is needed.</param>
	internal void SetIsLayoutPending(bool value) {
		if (value)
			this.InvalidateMeasure();
	}

	/// <summary>
	/// Sets whether the native window of the host must measure again.
	/// </summary>
	/// <param name="value">A value indicating whether a measure is needed.</param>
	internal void SetIsMeasureInvalid(bool value) {
		if (value)
			(TopLevel.GetTopLevel(this) ?? (Layoutable)this).InvalidateMeasure();
	}

	/// <summary>
	/// Refers every node of the layout to the host, and every window to the dock site.
	/// </summary>
	internal void UpdateChildren() {
		var dockSite = this.DockSite;
		foreach (var match in NodeSearch.FindNodes<DockNode>(this)) {
			switch (match.GetNode()) {
				case DockingWindowContainerBase container:
					container.DockHost = this;
					break;
				case SplitContainer splitContainer:
					splitContainer.DockHost = this;
					break;
				case Workspace workspace:
					workspace.DockHost = this;
					break;
				case IWindowNode windowNode:
					windowNode.DockHost = this;
					break;
				case DockingWindow window when (window.DockSite is null) && (dockSite is not null):
					window.DockSite = dockSite;
					break;
			}
		}
		this.layoutUpdated?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>
	/// Updates <see cref="IsEmpty"/>.
	/// </summary>
	internal void UpdateIsEmpty() {
		this.IsEmpty = !NodeSearch.FindNodes<DockingWindow>(this).Any();
		this.PseudoClasses.Set(":empty", this.IsEmpty);
	}

	/// <summary>
	/// Updates the title, closability and visual state of the host after a docking operation.
	/// </summary>
	internal void UpdateVisualState() {
		var windows = NodeSearch.FindNodes<DockingWindow>(this).Select(x => x.GetNode()).ToArray();
		this.CanClose = windows.All(x => x.CanCloseResolved);

		// A floating host shows the title of its selected window
		var titleWindow = windows.FirstOrDefault(x => x.IsActive) ?? windows.FirstOrDefault(x => x.IsSelected) ?? windows.FirstOrDefault();
		if (!this.IsPrimaryDockHost()) {
			this.Title = titleWindow?.Title;
			this.Icon = titleWindow?.Icon;
			this.IconTemplate = titleWindow?.IconTemplate;
		}

		foreach (var strip in new[] { this.LeftAutoHideTabStrip, this.TopAutoHideTabStrip, this.RightAutoHideTabStrip, this.BottomAutoHideTabStrip })
			strip?.UpdateVisibility();

		this.PseudoClasses.Set(":floating", this.IsFloatingDockHost());
		this.dockHostChanged?.Invoke(this, EventArgs.Empty);
		this.activeStateChanged?.Invoke(this, EventArgs.Empty);
	}

	#endregion

	#region Closing

	/// <summary>
	/// Closes the windows of the host and removes a floating host from its dock site.
	/// </summary>
	/// <param name="force">A value indicating whether the windows close even if the closing is canceled.</param>
	/// <returns><see langword="true"/> if the host closed; otherwise, <see langword="false"/>.</returns>
	internal bool Close(bool force) {
		var dockSite = this.DockSite;
		if (dockSite is null)
			return true;

		// Deferred content still lives at its source, so only the host goes away
		if (this.HasDeferredContent()) {
			this.SetDeferredContent(null);
			this.DeferredContentFactory = null;
		}
		else {
			var windows = NodeSearch.FindNodes<DockingWindow>(this).Select(x => x.GetNode()).ToArray();
			if (windows.Length > 0) {
				if (this.pendingHost is not null) {
					// A pending host takes the windows back instead of closing them
					var pendingHost = this.pendingHost;
					var pendingState = this.pendingState;
					this.pendingHost = null;
					this.pendingState = null;
					dockSite.DockingManager.Restore(windows, pendingHost, pendingState);
				}
				else if (!dockSite.DockingManager.Close(windows, CloseReason.User, force, true) && !force) {
					return false;
				}
			}
		}

		if (!this.IsPrimaryDockHost())
			dockSite.RemoveFloatingDockHost(this);
		return true;
	}

	/// <summary>
	/// Returns the state the windows are restored to when the host closes, if any.
	/// </summary>
	/// <returns>The state.</returns>
	internal DockingWindowState? GetPendingState() => this.pendingState;

	/// <summary>
	/// Sets the state the windows are restored to when the host closes.
	/// </summary>
	/// <param name="value">The state, or <see langword="null"/> to close them.</param>
	internal void SetPendingState(DockingWindowState? value) => this.pendingState = value;

	#endregion

	#region Floating window

	/// <summary>Returns the state of the floating window.</summary>
	/// <returns>The window state.</returns>
	internal WindowState GetActualWindowState() => this.floatingWindowState;

	/// <summary>Returns the state of the floating window.</summary>
	/// <returns>The window state.</returns>
	internal WindowState GetFloatingWindowState() => this.floatingWindowState;

	/// <summary>Stores the state of the floating window.</summary>
	/// <param name="value">The window state.</param>
	internal void SaveFloatingWindowState(WindowState value) => this.floatingWindowState = value;

	/// <summary>Returns the size of the floating window.</summary>
	/// <returns>The size.</returns>
	internal Size GetFloatingSize() => this.floatingSize;

	/// <summary>Sets the size of the floating window.</summary>
	/// <param name="value">The size.</param>
	internal void SetFloatingSize(Size value) => this.floatingSize = value;

	/// <summary>Returns the size of the floating window.</summary>
	/// <returns>The size.</returns>
	internal Size GetFloatingWindowDesiredSize() => this.floatingSize;

	/// <summary>Stores the size of the floating window.</summary>
	/// <param name="value">The size.</param>
	internal void SaveFloatingWindowDesiredSize(Size value) => this.floatingSize = value;

	/// <summary>Returns the largest size that the content of the floating window allows.</summary>
	/// <returns>The size.</returns>
	internal Size GetFloatingWindowDesiredMaxSize() => this.MaximumContentSize;

	/// <summary>Returns the smallest size that the content of the floating window allows.</summary>
	/// <returns>The size.</returns>
	internal Size GetFloatingWindowDesiredMinSize() => this.MinimumContentSize;

	/// <summary>Returns the location of the floating window, if known.</summary>
	/// <returns>The location.</returns>
	internal Point? GetFloatingLocation() => this.floatingLocation;

	/// <summary>Sets the location of the floating window.</summary>
	/// <param name="value">The location, or <see langword="null"/> to let the dock site place it.</param>
	internal void SetFloatingLocation(Point? value) => this.floatingLocation = value;

	/// <summary>Returns the location of the floating window, if known.</summary>
	/// <returns>The location.</returns>
	internal Point? GetFloatingWindowLocation() => this.floatingLocation;

	/// <summary>Stores the location of the floating window.</summary>
	/// <param name="value">The location.</param>
	internal void SaveFloatingWindowLocation(Point value) => this.floatingLocation = value;

	/// <summary>Returns the location the floating window last had, for descriptions of the layout.</summary>
	/// <returns>The location.</returns>
	internal Point? GetLastKnownLocation() => this.floatingLocation;

	/// <summary>Returns the offset applied to a floating window control when its drag starts.</summary>
	/// <returns>The offset.</returns>
	internal Vector? GetFloatingWindowOffset() => this.floatingOffset;

	/// <summary>Sets the offset applied to a floating window control when its drag starts.</summary>
	/// <param name="value">The offset.</param>
	internal void SetFloatingWindowOffset(Vector value) => this.floatingOffset = value;

	/// <summary>Returns whether the native floating window stays open when its owner is deactivated.</summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool GetIsRemainOpenOnDeactivate() => true;

	/// <summary>Returns whether the native floating window shows in the taskbar, which only a minimized one does.</summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool GetShowInTaskbar() => this.floatingWindowState == WindowState.Minimized;

	/// <summary>
	/// Returns whether the floating window shows its own title bar, which it does unless a single tool window container,
	/// with its own title bar, fills it.
	/// </summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool GetIsTitleBarVisible() => this.Child is not ToolWindowContainer;

	/// <summary>
	/// Sets the window host that shows the floating host.
	/// </summary>
	/// <param name="value">The window host.</param>
	internal void SetWindowHost(IWindowHost? value) => this.windowHost = value;

	#endregion

	#region Drag

	/// <summary>
	/// Starts a drag of the floating window of the host.
	/// </summary>
	/// <param name="offset">The offset of the pointer to apply when the drag starts.</param>
	/// <param name="e">The pointer press that starts the drag.</param>
	/// <param name="screenPosition">The screen position of the press, if known.</param>
	internal void BeginDrag(Vector offset, PointerPressedEventArgs e, PixelPoint? screenPosition) {
		this._mouseDownHost = this;
		this.DragRequested?.Invoke(this, new PointerPressRoutedEventArgs(offset, e, screenPosition));
	}

	/// <summary>
	/// Returns the root of the content that a drag of the host moves.
	/// </summary>
	/// <returns>The root node.</returns>
	internal DockNode? GetDraggedContent() => this.GetDeferredContent() ?? this.Child as DockNode;

	/// <summary>
	/// Returns the deferred content, which stays at its source until a deferred drag ends.
	/// </summary>
	/// <returns>The deferred content.</returns>
	internal DockNode? GetDeferredContent() => this.deferredContent;

	/// <summary>
	/// Returns whether the host holds deferred content.
	/// </summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool HasDeferredContent() => this.deferredContent is not null;

	/// <summary>
	/// Returns whether tool windows can be dragged to this workspace host, which they can when it already holds tool windows.
	/// </summary>
	/// <returns><see langword="true"/> if they can; otherwise, <see langword="false"/>.</returns>
	internal bool HasToolWindows() => NodeSearch.FindNodes<ToolWindow>(this).Any();

	/// <summary>
	/// Sets the deferred content.
	/// </summary>
	/// <param name="value">The deferred content.</param>
	internal void SetDeferredContent(DockNode? value) => this.deferredContent = value;

	/// <summary>
	/// Sets the current target of a drag of the host, which its callers clear when the drag ends; the host keeps none, since
	/// the drag controller holds the target.
	/// </summary>
	/// <param name="value">The target, or <see langword="null"/> when the drag ends.</param>
	internal void SetDragTarget(object? value) {
	}

	/// <summary>
	/// Sets the dock host that the dragged content came from.
	/// </summary>
	/// <param name="value">The dock host.</param>
	internal void SetSourceDockHost(DockHost? value) => this.sourceDockHost = value;

	/// <summary>
	/// Sets the state that the dragged content had at its source.
	/// </summary>
	/// <param name="value">The state.</param>
	internal void SetSourceState(DockingWindowState value) => this.sourceState = value;

	/// <summary>
	/// Returns the dock host that the dragged content came from.
	/// </summary>
	/// <returns>The dock host.</returns>
	internal DockHost? GetSourceDockHost() => this.sourceDockHost;

	/// <summary>
	/// Returns the state that the dragged content had at its source.
	/// </summary>
	/// <returns>The state.</returns>
	internal DockingWindowState? GetSourceState() => this.sourceState;

	#endregion

	#region Adapter notifications

	/// <summary>Adds a handler that is called when the closability of the host changes.</summary>
	internal void AddDockHostChangedHandler(EventHandler handler) => this.dockHostChanged += handler;

	/// <summary>Removes a handler added with <see cref="AddDockHostChangedHandler"/>.</summary>
	internal void RemoveDockHostChangedHandler(EventHandler handler) => this.dockHostChanged -= handler;

	/// <summary>Adds a handler that is called when the host leaves its dock site.</summary>
	internal void AddDockSiteChangedHandler(EventHandler handler) => this.dockSiteChanged += handler;

	/// <summary>Removes a handler added with <see cref="AddDockSiteChangedHandler"/>.</summary>
	internal void RemoveDockSiteChangedHandler(EventHandler handler) => this.dockSiteChanged -= handler;

	/// <summary>Adds a handler that is called when the layout of the host changes.</summary>
	internal void AddLayoutUpdatedHandler(EventHandler handler) => this.layoutUpdated += handler;

	/// <summary>Removes a handler added with <see cref="AddLayoutUpdatedHandler"/>.</summary>
	internal void RemoveLayoutUpdatedHandler(EventHandler handler) => this.layoutUpdated -= handler;

	/// <summary>Adds a handler that is called when the state of the floating window is set.</summary>
	internal void AddSizeChangedHandler(EventHandler handler) => this.sizeChanged += handler;

	/// <summary>Removes a handler added with <see cref="AddSizeChangedHandler"/>.</summary>
	internal void RemoveSizeChangedHandler(EventHandler handler) => this.sizeChanged -= handler;

	/// <summary>Adds a handler that is called when the content, and so the size limits, of the host change.</summary>
	internal void AddActiveStateChangedHandler(EventHandler handler) => this.activeStateChanged += handler;

	/// <summary>Removes a handler added with <see cref="AddActiveStateChangedHandler"/>.</summary>
	internal void RemoveActiveStateChangedHandler(EventHandler handler) => this.activeStateChanged -= handler;

	#endregion

	#region Auto-hide

	/// <summary>
	/// Returns the tool window containers auto-hidden at a side.
	/// </summary>
	/// <param name="side">The side.</param>
	/// <returns>The containers.</returns>
	internal ToolWindowContainerCollection GetAutoHideContainers(Dock side) => side switch {
		Dock.Left => this.autoHideLeftContainers,
		Dock.Top => this.autoHideTopContainers,
		Dock.Right => this.autoHideRightContainers,
		_ => this.autoHideBottomContainers,
	};

	/// <summary>
	/// Returns the side where a tool window container is auto-hidden.
	/// </summary>
	/// <param name="container">The container.</param>
	/// <returns>The side, or <see langword="null"/> when the container isn't auto-hidden here.</returns>
	internal Dock? GetAutoHideSide(ToolWindowContainer container) {
		if (this.autoHideLeftContainers.Contains(container))
			return Dock.Left;
		if (this.autoHideTopContainers.Contains(container))
			return Dock.Top;
		if (this.autoHideRightContainers.Contains(container))
			return Dock.Right;
		if (this.autoHideBottomContainers.Contains(container))
			return Dock.Bottom;
		return null;
	}

	/// <summary>
	/// Returns the area that holds the child and the auto-hide popup.
	/// </summary>
	/// <returns>The content area.</returns>
	internal Control? GetContentArea() => this.contentArea;

	/// <summary>
	/// Returns whether the auto-hide popup stays open, which it does while it holds the focus or the pointer.
	/// </summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool IsAutoHidePopupFocusedOrPointerOver() => (this.autoHidePopup is { } popup) && (popup.IsKeyboardFocusWithin || popup.IsPointerOver);

	/// <summary>
	/// Returns whether the auto-hide popup handles the specified key, which closes it.
	/// </summary>
	/// <param name="e">The key event.</param>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool IsAutoHidePopupCloseKey(KeyEventArgs e) => this.IsAutoHidePopupOpen && (e.Key == Key.Escape);

	/// <summary>
	/// Shows a tool window of an auto-hidden container in the auto-hide popup.
	/// </summary>
	/// <param name="toolWindow">The tool window.</param>
	internal void ShowAutoHidePopup(ToolWindow toolWindow) {
		var container = toolWindow?.ParentToolWindowContainer;
		if ((toolWindow is null) || (container is null) || (container.State != DockingWindowState.AutoHide))
			return;
		if (this.IsAutoHidePopupOpen && (this.AutoHidePopupToolWindow == toolWindow))
			return;
		if (this.IsAutoHidePopupOpen)
			this.CloseAutoHidePopup(true, false);
		if (this.contentArea is not Panel area)
			return;

		var popup = this.autoHidePopup ??= new AutoHidePopupPanel(this);
		container.SelectedWindow = toolWindow;
		popup.SetDock(this.GetAutoHideSide(container) ?? Dock.Left);
		popup.ToolWindow = container;
		if (!area.Children.Contains(popup))
			area.Children.Add(popup);
		popup.RefreshLayout();

		this.AutoHidePopupToolWindow = toolWindow;
		this.IsAutoHidePopupOpen = true;
		toolWindow.SetCurrentValue(ToolWindow.IsAutoHidePopupOpenProperty, true);
		popup.AnimateClose();
		popup.AnimateDismiss();
		this.RefreshAutoHideTabs();
	}

	/// <summary>
	/// Closes the auto-hide popup.
	/// </summary>
	/// <param name="isImmediate">A value indicating whether the popup closes at once; otherwise, it slides out first.</param>
	/// <param name="isFocusMoved">A value indicating whether the focus moves to another window when the popup window is active.</param>
	internal void CloseAutoHidePopup(bool isImmediate, bool isFocusMoved) {
		if (!this.IsAutoHidePopupOpen)
			return;

		var popup = this.autoHidePopup;
		if (!isImmediate && (popup is not null)) {
			// The popup slides out, and then closes itself through this method
			popup.AnimateOpen();
			return;
		}

		var toolWindow = this.AutoHidePopupToolWindow;
		if (popup is not null) {
			(popup.Parent as Panel)?.Children.Remove(popup);
			popup.ToolWindow = null;
		}
		this.AutoHidePopupToolWindow = null;
		this.IsAutoHidePopupOpen = false;
		if (toolWindow is not null) {
			toolWindow.SetCurrentValue(ToolWindow.IsAutoHidePopupOpenProperty, false);
			if (isFocusMoved && toolWindow.IsActive)
				this.DockSite?.DockingManager.ActivateWindowIfActive(toolWindow);
		}
		this.RefreshAutoHideTabs();
	}

	/// <summary>
	/// Refreshes the tabs of the auto-hide tab strips.
	/// </summary>
	private void RefreshAutoHideTabs() {
		foreach (var strip in new[] { this.LeftAutoHideTabStrip, this.TopAutoHideTabStrip, this.RightAutoHideTabStrip, this.BottomAutoHideTabStrip })
			strip?.RefreshTabs();
	}

	/// <summary>
	/// Called when the auto-hidden containers change: they refer to the host and take the auto-hide state.
	/// </summary>
	private void OnAutoHideContainersChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		if (e.NewItems is not null) {
			foreach (var container in e.NewItems.OfType<ToolWindowContainer>()) {
				container.DockHost = this;
				container.State = DockingWindowState.AutoHide;
			}
		}
		if ((e.OldItems is not null) && (this.autoHidePopup?.ToolWindow is { } shown) && e.OldItems.Contains(shown))
			this.CloseAutoHidePopup(true, false);
	}

	#endregion

	#region Overrides

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		this.CloseAutoHidePopup(true, false);
		this.contentArea = e.NameScope.Find<Panel>("PART_ContentArea");
		this.LeftAutoHideTabStrip = this.AttachStrip(this.LeftAutoHideTabStrip, e.NameScope.Find<AutoHideTabStrip>("PART_LeftAutoHideTabStrip"), this.autoHideLeftContainers, Dock.Left);
		this.TopAutoHideTabStrip = this.AttachStrip(this.TopAutoHideTabStrip, e.NameScope.Find<AutoHideTabStrip>("PART_TopAutoHideTabStrip"), this.autoHideTopContainers, Dock.Top);
		this.RightAutoHideTabStrip = this.AttachStrip(this.RightAutoHideTabStrip, e.NameScope.Find<AutoHideTabStrip>("PART_RightAutoHideTabStrip"), this.autoHideRightContainers, Dock.Right);
		this.BottomAutoHideTabStrip = this.AttachStrip(this.BottomAutoHideTabStrip, e.NameScope.Find<AutoHideTabStrip>("PART_BottomAutoHideTabStrip"), this.autoHideBottomContainers, Dock.Bottom);
	}

	/// <summary>
	/// Shows the containers auto-hidden at a side in a tab strip of the template.
	/// </summary>
	private AutoHideTabStrip? AttachStrip(AutoHideTabStrip? oldStrip, AutoHideTabStrip? newStrip, ToolWindowContainerCollection containers, Dock side) {
		if (oldStrip is not null)
			oldStrip.ItemsSource = null;
		if (newStrip is not null) {
			newStrip.Placement = side;
			newStrip.ItemsSource = containers;
			newStrip.UpdateVisibility();
		}
		return newStrip;
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new DockHostAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		if (change.Property == ChildProperty) {
			if (change.OldValue is Control oldChild)
				this.LogicalChildren.Remove(oldChild);
			if (change.NewValue is Control newChild) {
				if (newChild.Parent is null)
					this.LogicalChildren.Add(newChild);
				if (newChild is DockablePanel or IWindowNode)
					this.UpdateChildren();
			}
			if (!this.isChildChanging)
				this.SetIsLayoutPending(true);
		}
		else if (change.Property == IsActiveProperty) {
			this.PseudoClasses.Set(":active", change.GetNewValue<bool>());
		}
	}

	#endregion

	#region DockNode and DockTarget

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes {
		get {
			var nodes = new List<DockNode>();
			if (this.Child is DockNode child)
				nodes.Add(child);
			nodes.AddRange(this.autoHideLeftContainers);
			nodes.AddRange(this.autoHideTopContainers);
			nodes.AddRange(this.autoHideRightContainers);
			nodes.AddRange(this.autoHideBottomContainers);
			return nodes;
		}
	}

	/// <inheritdoc/>
	DockHost? DockTarget.DockHost => this;

	/// <inheritdoc/>
	bool DockTarget.HasDockGuides => true;

	/// <inheritdoc/>
	bool DockTarget.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	DockingWindowState DockTarget.GetState(Dock? side) => DockingWindowState.Docked;

	/// <inheritdoc/>
	bool DockTarget.SupportsAttach(DockHost source) => false;

	/// <inheritdoc/>
	bool DockTarget.SupportsInnerSideDock(DockHost source) => false;

	/// <inheritdoc/>
	bool DockTarget.SupportsOuterSideDock(DockHost source) {
		var windows = source.GetDraggedWindows().ToArray();
		return (windows.Length > 0) && windows.All(x => (x is ToolWindow) && x.CanDockResolved);
	}

	#endregion

}
