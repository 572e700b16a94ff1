using System.Collections.Specialized;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Metadata;
using Avalonia.VisualTree;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Properties.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents the root of a docking layout: it holds the tool windows and documents, its primary dock host with the
/// layout, the floating dock hosts, and raises the events of the windows.
/// </summary>
[TemplatePart("PART_PrimaryDockHost", typeof(DockHost))]
[TemplatePart("PART_FloatingWindowCanvas", typeof(Canvas))]
public class DockSite : TemplatedControl, DockNode {

	#region Styled properties

	/// <summary>Identifies the <see cref="ActiveWindow"/> property.</summary>
	public static readonly DirectProperty<DockSite, DockingWindow?> ActiveWindowProperty = AvaloniaProperty.RegisterDirect<DockSite, DockingWindow?>(nameof(ActiveWindow), x => x.ActiveWindow);

	/// <summary>Identifies the <see cref="AreDocumentWindowsDestroyedOnClose"/> property.</summary>
	public static readonly StyledProperty<bool> AreDocumentWindowsDestroyedOnCloseProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(AreDocumentWindowsDestroyedOnClose), true);

	/// <summary>Identifies the <see cref="AreNewTabsInsertedBeforeExistingTabs"/> property.</summary>
	public static readonly StyledProperty<bool> AreNewTabsInsertedBeforeExistingTabsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(AreNewTabsInsertedBeforeExistingTabs));

	/// <summary>Identifies the <see cref="AutoHidePopupCloseAnimationDuration"/> property.</summary>
	public static readonly StyledProperty<double> AutoHidePopupCloseAnimationDurationProperty = AvaloniaProperty.Register<DockSite, double>(nameof(AutoHidePopupCloseAnimationDuration), 150);

	/// <summary>Identifies the <see cref="AutoHidePopupCloseDelay"/> property.</summary>
	public static readonly StyledProperty<double> AutoHidePopupCloseDelayProperty = AvaloniaProperty.Register<DockSite, double>(nameof(AutoHidePopupCloseDelay), 500);

	/// <summary>Identifies the <see cref="AutoHidePopupOpenAnimationDuration"/> property.</summary>
	public static readonly StyledProperty<double> AutoHidePopupOpenAnimationDurationProperty = AvaloniaProperty.Register<DockSite, double>(nameof(AutoHidePopupOpenAnimationDuration), 200);

	/// <summary>Identifies the <see cref="AutoHidePopupOpenDelay"/> property.</summary>
	public static readonly StyledProperty<double> AutoHidePopupOpenDelayProperty = AvaloniaProperty.Register<DockSite, double>(nameof(AutoHidePopupOpenDelay), 200);

	/// <summary>Identifies the <see cref="AutoHidePopupOpensOnMouseHover"/> property.</summary>
	public static readonly StyledProperty<bool> AutoHidePopupOpensOnMouseHoverProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(AutoHidePopupOpensOnMouseHover), true);

	/// <summary>Identifies the <see cref="CanToolWindowsDragToFloatingDockHostsWithWorkspaces"/> property.</summary>
	public static readonly StyledProperty<bool> CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(CanToolWindowsDragToFloatingDockHostsWithWorkspaces));

	/// <summary>Identifies the <see cref="Child"/> property.</summary>
	public static readonly StyledProperty<Control?> ChildProperty = AvaloniaProperty.Register<DockSite, Control?>(nameof(Child));

	/// <summary>Identifies the <see cref="FloatingToolWindowContainersHaveMaximizeButtons"/> property.</summary>
	public static readonly StyledProperty<bool> FloatingToolWindowContainersHaveMaximizeButtonsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(FloatingToolWindowContainersHaveMaximizeButtons), true);

	/// <summary>Identifies the <see cref="FloatingToolWindowContainersHaveMinimizeButtons"/> property.</summary>
	public static readonly StyledProperty<bool> FloatingToolWindowContainersHaveMinimizeButtonsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(FloatingToolWindowContainersHaveMinimizeButtons));

	/// <summary>Identifies the <see cref="FloatingWindowSnapToScreenThreshold"/> property.</summary>
	public static readonly StyledProperty<double> FloatingWindowSnapToScreenThresholdProperty = AvaloniaProperty.Register<DockSite, double>(nameof(FloatingWindowSnapToScreenThreshold), 20);

	/// <summary>Identifies the <see cref="InactiveFloatingWindowFadeDelay"/> property.</summary>
	public static readonly StyledProperty<double> InactiveFloatingWindowFadeDelayProperty = AvaloniaProperty.Register<DockSite, double>(nameof(InactiveFloatingWindowFadeDelay), 1000);

	/// <summary>Identifies the <see cref="InactiveFloatingWindowFadeDuration"/> property.</summary>
	public static readonly StyledProperty<double> InactiveFloatingWindowFadeDurationProperty = AvaloniaProperty.Register<DockSite, double>(nameof(InactiveFloatingWindowFadeDuration), 300);

	/// <summary>Identifies the <see cref="InactiveFloatingWindowFadeOpacity"/> property.</summary>
	public static readonly StyledProperty<double> InactiveFloatingWindowFadeOpacityProperty = AvaloniaProperty.Register<DockSite, double>(nameof(InactiveFloatingWindowFadeOpacity), 0.6);

	/// <summary>Identifies the <see cref="IsDockGuideAnimationEnabled"/> property.</summary>
	public static readonly StyledProperty<bool> IsDockGuideAnimationEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(IsDockGuideAnimationEnabled), true);

	/// <summary>Identifies the <see cref="IsFloatingWindowSnapToScreenEnabled"/> property.</summary>
	public static readonly StyledProperty<bool> IsFloatingWindowSnapToScreenEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(IsFloatingWindowSnapToScreenEnabled), true);

	/// <summary>Identifies the <see cref="IsInactiveFloatingWindowFadeEnabled"/> property.</summary>
	public static readonly StyledProperty<bool> IsInactiveFloatingWindowFadeEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(IsInactiveFloatingWindowFadeEnabled));

	/// <summary>Identifies the <see cref="IsLiveDragEnabled"/> property.</summary>
	public static readonly StyledProperty<bool> IsLiveDragEnabledProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(IsLiveDragEnabled), true);

	/// <summary>Identifies the <see cref="MagnetismGapDistance"/> property.</summary>
	public static readonly StyledProperty<double> MagnetismGapDistanceProperty = AvaloniaProperty.Register<DockSite, double>(nameof(MagnetismGapDistance));

	/// <summary>Identifies the <see cref="MagnetismSnapDistance"/> property.</summary>
	public static readonly StyledProperty<double> MagnetismSnapDistanceProperty = AvaloniaProperty.Register<DockSite, double>(nameof(MagnetismSnapDistance), 10);

	/// <summary>Identifies the <see cref="PrimaryDocument"/> property.</summary>
	public static readonly DirectProperty<DockSite, DockingWindow?> PrimaryDocumentProperty = AvaloniaProperty.RegisterDirect<DockSite, DockingWindow?>(nameof(PrimaryDocument), x => x.PrimaryDocument);

	/// <summary>Identifies the <see cref="SplitterSize"/> property.</summary>
	public static readonly StyledProperty<double> SplitterSizeProperty = AvaloniaProperty.Register<DockSite, double>(nameof(SplitterSize), 5);

	/// <summary>Identifies the <see cref="Switcher"/> property.</summary>
	public static readonly StyledProperty<SwitcherBase?> SwitcherProperty = AvaloniaProperty.Register<DockSite, SwitcherBase?>(nameof(Switcher));

	/// <summary>Identifies the <see cref="UseHostedFloatingWindows"/> property.</summary>
	public static readonly StyledProperty<bool> UseHostedFloatingWindowsProperty = AvaloniaProperty.Register<DockSite, bool>(nameof(UseHostedFloatingWindows), OperatingSystem.IsBrowser());

	#endregion

	private readonly List<DockHost> floatingDockHosts = new List<DockHost>();
	private readonly Dictionary<Guid, DockingWindowItemKind> windowKinds = new Dictionary<Guid, DockingWindowItemKind>();
	private DockingWindow? activeWindow;
	private DockContainer? activeContainer;
	private FloatingWindowDragController? dragController;
	private Visual? dropTarget;
	private Canvas? floatingWindowCanvas;
	private DockingWindow? primaryDocument;
	private DockHost? primaryDockHost;

	/// <summary>
	/// Initializes a new instance of the <see cref="DockSite"/> class.
	/// </summary>
	public DockSite() {
		AssemblyInfo.Instance.ValidateLicense(this);
		this.DockingManager = new DockingManager(this);
		this.DockGuideManager = new DockGuideManager(this);
		this.ToolWindows.CollectionChanged += this.OnWindowsCollectionChanged;
		this.DocumentWindows.CollectionChanged += this.OnWindowsCollectionChanged;
		this.AddHandler(KeyDownEvent, this.OnPreviewKeyDown, RoutingStrategies.Tunnel);
		this.AddHandler(KeyUpEvent, this.OnPreviewKeyUp, RoutingStrategies.Tunnel);
	}

	#region Events

	/// <summary>Occurs when a window opens with no previous location, so that handlers can choose where.</summary>
	public event EventHandler<DockingWindowDefaultLocationEventArgs>? WindowDefaultLocationRequested;

	/// <summary>Occurs when a floating window opens, so that handlers can change its size.</summary>
	public event EventHandler<FloatingWindowOpeningEventArgs>? FloatingWindowOpening;

	/// <summary>Occurs before windows are auto-hidden; handlers can change the side or cancel.</summary>
	public event EventHandler<DockingWindowsAutoHidingEventArgs>? WindowsAutoHiding;

	/// <summary>Occurs after windows were closed.</summary>
	public event EventHandler<DockingWindowEventArgs>? WindowsClosed;

	/// <summary>Occurs before windows close; handlers can cancel.</summary>
	public event EventHandler<DockingWindowEventArgs>? WindowsClosing;

	/// <summary>Occurs after windows moved to another dock host.</summary>
	public event EventHandler<DockingWindowEventArgs>? WindowsDockHostChanged;

	/// <summary>Occurs after windows opened.</summary>
	public event EventHandler<DockingWindowEventArgs>? WindowsOpened;

	/// <summary>Occurs before windows open.</summary>
	public event EventHandler<DockingWindowEventArgs>? WindowsOpening;

	/// <summary>Occurs after the state of windows changed.</summary>
	public event EventHandler<DockingWindowEventArgs>? WindowsStateChanged;

	#endregion

	#region Properties

	/// <summary>Gets the active window.</summary>
	public DockingWindow? ActiveWindow {
		get => this.activeWindow;
		internal set {
			var oldWindow = this.activeWindow;
			if (oldWindow == value)
				return;

			this.activeWindow = value;
			oldWindow?.SetCurrentValue(DockingWindow.IsActiveProperty, false);
			value?.SetCurrentValue(DockingWindow.IsActiveProperty, true);

			// The containers and dock hosts of the windows follow
			if ((oldWindow?.ParentDockContainer is { } oldContainer) && (oldContainer != value?.ParentDockContainer))
				oldContainer.IsActive = false;
			if (value?.ParentDockContainer is { } newContainer) {
				newContainer.IsActive = true;
				this.activeContainer = newContainer;
			}
			foreach (var dockHost in this.GetDockHosts())
				dockHost.IsActive = (value is not null) && (value.DockHost == dockHost);

			// A tool window that leaves the auto-hide popup lets the popup close
			if ((oldWindow is ToolWindow oldToolWindow) && oldToolWindow.IsAutoHidePopupOpen)
				oldToolWindow.DockHost?.autoHidePopupController.HandleToolWindowDeactivated(oldToolWindow, false);
			if ((value is not null) && value.IsCurrentlyOpen && (value.GetCurrentState() == DockingWindowState.Document))
				this.PrimaryDocument = value;

			this.RaisePropertyChanged(ActiveWindowProperty, oldWindow, value);
		}
	}

	/// <summary>Gets or sets a value indicating whether documents are removed from the dock site when they close.</summary>
	public bool AreDocumentWindowsDestroyedOnClose { get => GetValue(AreDocumentWindowsDestroyedOnCloseProperty); set => SetValue(AreDocumentWindowsDestroyedOnCloseProperty, value); }

	/// <summary>Gets or sets a value indicating whether new tabs go before the existing tabs.</summary>
	public bool AreNewTabsInsertedBeforeExistingTabs { get => GetValue(AreNewTabsInsertedBeforeExistingTabsProperty); set => SetValue(AreNewTabsInsertedBeforeExistingTabsProperty, value); }

	/// <summary>Gets or sets the duration, in milliseconds, of the animation that closes the auto-hide popup.</summary>
	public double AutoHidePopupCloseAnimationDuration { get => GetValue(AutoHidePopupCloseAnimationDurationProperty); set => SetValue(AutoHidePopupCloseAnimationDurationProperty, value); }

	/// <summary>Gets or sets the delay, in milliseconds, before the auto-hide popup closes.</summary>
	public double AutoHidePopupCloseDelay { get => GetValue(AutoHidePopupCloseDelayProperty); set => SetValue(AutoHidePopupCloseDelayProperty, value); }

	/// <summary>Gets or sets the duration, in milliseconds, of the animation that opens the auto-hide popup.</summary>
	public double AutoHidePopupOpenAnimationDuration { get => GetValue(AutoHidePopupOpenAnimationDurationProperty); set => SetValue(AutoHidePopupOpenAnimationDurationProperty, value); }

	/// <summary>Gets or sets the delay, in milliseconds, before the auto-hide popup opens.</summary>
	public double AutoHidePopupOpenDelay { get => GetValue(AutoHidePopupOpenDelayProperty); set => SetValue(AutoHidePopupOpenDelayProperty, value); }

	/// <summary>Gets or sets a value indicating whether the auto-hide popup opens when the pointer hovers a tab.</summary>
	public bool AutoHidePopupOpensOnMouseHover { get => GetValue(AutoHidePopupOpensOnMouseHoverProperty); set => SetValue(AutoHidePopupOpensOnMouseHoverProperty, value); }

	/// <summary>Gets the tool window shown in an auto-hide popup, if any.</summary>
	public ToolWindow? AutoHidePopupToolWindow => this.GetDockHosts().Select(x => x.AutoHidePopupToolWindow).FirstOrDefault(x => x is not null);

	/// <summary>Gets or sets a value indicating whether tool windows can be dragged to floating dock hosts that hold a workspace.</summary>
	public bool CanToolWindowsDragToFloatingDockHostsWithWorkspaces { get => GetValue(CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty); set => SetValue(CanToolWindowsDragToFloatingDockHostsWithWorkspacesProperty, value); }

	/// <summary>Gets or sets the initial layout, which the primary dock host shows.</summary>
	[Content]
	public Control? Child { get => GetValue(ChildProperty); set => SetValue(ChildProperty, value); }

	/// <summary>Gets the manager of the dock guides of drags.</summary>
	internal DockGuideManager DockGuideManager { get; }

	/// <summary>Gets the manager of the docking operations.</summary>
	internal DockingManager DockingManager { get; }

	/// <summary>Gets the documents of the dock site.</summary>
	public DocumentWindowCollection DocumentWindows { get; } = new DocumentWindowCollection();

	/// <summary>Gets or sets the element that shows the dock guides of a drag.</summary>
	internal Visual? DropTarget {
		get => this.dropTarget;
		set {
			if (this.dropTarget == value)
				return;

			if (this.dropTarget is Control oldOverlay)
				(oldOverlay.Parent as Panel)?.Children.Remove(oldOverlay);
			this.dropTarget = value;
			if ((value is DockGuideOverlay overlay) && (AdornerLayer.GetAdornerLayer(overlay.GetTargetHost()) is { } layer)) {
				AdornerLayer.SetAdornedElement(overlay, overlay.GetTargetHost());
				layer.Children.Add(overlay);
			}
		}
	}

	/// <summary>Gets the floating dock hosts.</summary>
	internal IEnumerable<DockNode> FloatingDockHosts => this.floatingDockHosts.ToArray();

	/// <summary>Gets or sets a value indicating whether floating tool window containers have maximize buttons.</summary>
	public bool FloatingToolWindowContainersHaveMaximizeButtons { get => GetValue(FloatingToolWindowContainersHaveMaximizeButtonsProperty); set => SetValue(FloatingToolWindowContainersHaveMaximizeButtonsProperty, value); }

	/// <summary>Gets or sets a value indicating whether floating tool window containers have minimize buttons.</summary>
	public bool FloatingToolWindowContainersHaveMinimizeButtons { get => GetValue(FloatingToolWindowContainersHaveMinimizeButtonsProperty); set => SetValue(FloatingToolWindowContainersHaveMinimizeButtonsProperty, value); }

	/// <summary>Gets or sets the part of a floating window, in device-independent pixels, that stays on screen.</summary>
	public double FloatingWindowSnapToScreenThreshold { get => GetValue(FloatingWindowSnapToScreenThresholdProperty); set => SetValue(FloatingWindowSnapToScreenThresholdProperty, value); }

	/// <summary>Gets or sets the delay, in milliseconds, before an inactive floating window fades.</summary>
	public double InactiveFloatingWindowFadeDelay { get => GetValue(InactiveFloatingWindowFadeDelayProperty); set => SetValue(InactiveFloatingWindowFadeDelayProperty, value); }

	/// <summary>Gets or sets the duration, in milliseconds, of the fade of an inactive floating window.</summary>
	public double InactiveFloatingWindowFadeDuration { get => GetValue(InactiveFloatingWindowFadeDurationProperty); set => SetValue(InactiveFloatingWindowFadeDurationProperty, value); }

	/// <summary>Gets or sets the opacity that an inactive floating window fades to.</summary>
	public double InactiveFloatingWindowFadeOpacity { get => GetValue(InactiveFloatingWindowFadeOpacityProperty); set => SetValue(InactiveFloatingWindowFadeOpacityProperty, value); }

	/// <summary>Gets or sets a value indicating whether the dock guides are animated.</summary>
	public bool IsDockGuideAnimationEnabled { get => GetValue(IsDockGuideAnimationEnabledProperty); set => SetValue(IsDockGuideAnimationEnabledProperty, value); }

	/// <summary>Gets a value indicating whether a floating window is being dragged.</summary>
	public bool IsFloatingWindowDragging { get; internal set; }

	/// <summary>Gets or sets a value indicating whether floating windows are kept on their screen.</summary>
	public bool IsFloatingWindowSnapToScreenEnabled { get => GetValue(IsFloatingWindowSnapToScreenEnabledProperty); set => SetValue(IsFloatingWindowSnapToScreenEnabledProperty, value); }

	/// <summary>Gets or sets a value indicating whether inactive floating windows fade.</summary>
	public bool IsInactiveFloatingWindowFadeEnabled { get => GetValue(IsInactiveFloatingWindowFadeEnabledProperty); set => SetValue(IsInactiveFloatingWindowFadeEnabledProperty, value); }

	/// <summary>Gets or sets a value indicating whether dragged windows move at once; otherwise, a preview follows the pointer and the windows move when the drag ends.</summary>
	public bool IsLiveDragEnabled { get => GetValue(IsLiveDragEnabledProperty); set => SetValue(IsLiveDragEnabledProperty, value); }

	/// <summary>Gets or sets the gap kept between floating windows that snap to each other.</summary>
	public double MagnetismGapDistance { get => GetValue(MagnetismGapDistanceProperty); set => SetValue(MagnetismGapDistanceProperty, value); }

	/// <summary>Gets or sets the distance within which floating windows snap to each other; zero turns snapping off.</summary>
	public double MagnetismSnapDistance { get => GetValue(MagnetismSnapDistanceProperty); set => SetValue(MagnetismSnapDistanceProperty, value); }

	/// <summary>Gets the dock host that holds the MDI host, if any.</summary>
	internal DockHost? MdiDockHost => this.GetDockHosts().FirstOrDefault(x => x.GetMdiHost() is not null);

	/// <summary>Gets the MDI host of the primary dock host, if any.</summary>
	internal IWindowNode? MdiHost => this.PrimaryDockHost?.GetMdiHost() ?? this.MdiDockHost?.GetMdiHost();

	/// <summary>Gets the document in front of the MDI host.</summary>
	public DockingWindow? PrimaryDocument {
		get => this.primaryDocument;
		internal set {
			var oldValue = this.primaryDocument;
			if (oldValue == value)
				return;

			this.primaryDocument = value;
			this.RaisePropertyChanged(PrimaryDocumentProperty, oldValue, value);
		}
	}

	/// <summary>Gets the primary dock host, which the template of the dock site holds.</summary>
	public DockHost? PrimaryDockHost => this.primaryDockHost;

	/// <summary>Gets or sets the size of the splitters.</summary>
	public double SplitterSize { get => GetValue(SplitterSizeProperty); set => SetValue(SplitterSizeProperty, value); }

	/// <summary>Gets or sets the switcher that Ctrl+Tab opens to move between the windows.</summary>
	public SwitcherBase? Switcher { get => GetValue(SwitcherProperty); set => SetValue(SwitcherProperty, value); }

	/// <summary>Gets the tool windows of the dock site.</summary>
	public ToolWindowCollection ToolWindows { get; } = new ToolWindowCollection();

	/// <summary>Gets or sets a value indicating whether floating windows live in the dock site; otherwise, they are native windows.</summary>
	public bool UseHostedFloatingWindows { get => GetValue(UseHostedFloatingWindowsProperty); set => SetValue(UseHostedFloatingWindowsProperty, value); }

	#endregion

	#region Public methods

	/// <summary>
	/// Arranges the documents of each tabbed MDI host in a grid of groups.
	/// </summary>
	/// <param name="orientation">The orientation of the groups.</param>
	/// <param name="maxGroups">The largest number of groups.</param>
	public void ArrangeDocumentsGrid(Orientation orientation, int maxGroups) => this.DockingManager.ArrangeDocumentsGrid(orientation, maxGroups);

	/// <summary>
	/// Moves all the documents of each tabbed MDI host into one group.
	/// </summary>
	public void ArrangeDocumentsInOneGroup() => this.DockingManager.ArrangeDocumentsInMdi();

	/// <summary>
	/// Closes all the tool windows, and optionally all the documents.
	/// </summary>
	/// <param name="includeDocuments">A value indicating whether documents close too.</param>
	public void CloseAllWindows(bool includeDocuments) => this.DockingManager.CloseAllWindows(includeDocuments, true);

	/// <summary>
	/// Returns a window of the dock site by its unique ID.
	/// </summary>
	/// <param name="uniqueId">The unique ID.</param>
	/// <returns>The window, if any.</returns>
	public DockingWindow? FindDockingWindow(Guid uniqueId)
		=> this.ToolWindows.Cast<DockingWindow>().Concat(this.DocumentWindows).FirstOrDefault(x => x.UniqueId == uniqueId)
			?? NodeSearch.FindNodes<DockingWindow>(this, x => x.UniqueId == uniqueId).Select(x => x.GetNode()).FirstOrDefault();

	/// <summary>
	/// Returns the documents that are open.
	/// </summary>
	/// <returns>The documents.</returns>
	public IEnumerable<DockingWindow> GetOpenDocumentWindows() => NodeSearch.FindNodes<DockingWindow>(this, x => x.GetCurrentState() == DockingWindowState.Document).Select(x => x.GetNode()).ToArray();

	/// <summary>
	/// Returns the tool windows that are open and not documents.
	/// </summary>
	/// <returns>The tool windows.</returns>
	public IEnumerable<DockingWindow> GetOpenToolWindows() => NodeSearch.FindNodes<ToolWindow>(this, x => x.GetCurrentState() != DockingWindowState.Document).Select(x => (DockingWindow)x.GetNode()).ToArray();

	#endregion

	#region Windows

	/// <summary>
	/// Returns whether a window with the specified unique ID, even one that is gone, is of the specified kind.
	/// </summary>
	/// <param name="uniqueId">The unique ID.</param>
	/// <param name="kind">The kind.</param>
	/// <returns><see langword="true"/> if it is; otherwise, <see langword="false"/>.</returns>
	internal bool HasWindowOfKind(Guid uniqueId, DockingWindowItemKind kind) => this.windowKinds.TryGetValue(uniqueId, out var value) && (value == kind);

	/// <summary>
	/// Records the kind of a window by its unique ID, so that its breadcrumbs are known after it is gone.
	/// </summary>
	/// <param name="uniqueId">The unique ID.</param>
	/// <param name="kind">The kind.</param>
	internal void SetWindowKind(Guid uniqueId, DockingWindowItemKind kind) => this.windowKinds[uniqueId] = kind;

	/// <summary>
	/// Prepares a window that opens: it joins the dock site and its resolved values are updated.
	/// </summary>
	/// <param name="window">The window.</param>
	internal void PrepareWindowForOpening(DockingWindow window) {
		window.DockSite = this;
		window.UpdateResolvedValues();
	}

	/// <summary>
	/// Adds a window to the dock site.
	/// </summary>
	/// <param name="window">The window.</param>
	internal void RegisterWindow(DockingWindow window) {
		if (window is ToolWindow toolWindow) {
			if (!this.ToolWindows.Contains(toolWindow))
				this.ToolWindows.Add(toolWindow);
		}
		else if (window is DocumentWindow documentWindow) {
			if (!this.DocumentWindows.Contains(documentWindow))
				this.DocumentWindows.Add(documentWindow);
		}
		this.SetWindowKind(window.UniqueId, (window is ToolWindow) ? DockingWindowItemKind.Tool : DockingWindowItemKind.Document);

		// The dock site is the logical parent of its windows, whichever container shows them
		if (window.Parent is null)
			this.LogicalChildren.Add(window);
	}

	/// <summary>
	/// Removes a window from the dock site.
	/// </summary>
	/// <param name="window">The window.</param>
	internal void UnregisterWindow(DockingWindow window) {
		if (window is ToolWindow toolWindow)
			this.ToolWindows.Remove(toolWindow);
		else if (window is DocumentWindow documentWindow)
			this.DocumentWindows.Remove(documentWindow);
		this.LogicalChildren.Remove(window);
		if (this.activeWindow == window)
			this.ActiveWindow = null;
		if (this.primaryDocument == window)
			this.PrimaryDocument = null;
	}

	/// <summary>
	/// Called when the window collections change: added windows join the dock site, removed windows leave it.
	/// </summary>
	private void OnWindowsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		if (e.NewItems is not null) {
			foreach (var window in e.NewItems.OfType<DockingWindow>())
				window.DockSite = this;
		}
		if (e.OldItems is not null) {
			foreach (var window in e.OldItems.OfType<DockingWindow>()) {
				if (window.DockSite == this)
					this.DockingManager.CloseWindowAndNotify(window);
			}
		}
	}

	/// <summary>
	/// Updates the state of the dock site after a docking operation: empty floating dock hosts go away.
	/// </summary>
	internal void RefreshState() {
		foreach (var dockHost in this.floatingDockHosts.ToArray()) {
			if (dockHost.IsEmpty && !dockHost.HasDeferredContent())
				this.RemoveFloatingDockHost(dockHost);
		}
	}

	/// <summary>
	/// Sets whether a container holds the focus: the container that gets it makes its selected window active.
	/// </summary>
	/// <param name="container">The container.</param>
	/// <param name="isActive">A value indicating whether the container holds the focus.</param>
	internal void SetContainerActiveInternal(DockContainer container, bool isActive) {
		if (isActive) {
			if ((this.activeContainer is not null) && (this.activeContainer != container))
				this.activeContainer.IsActive = false;
			this.activeContainer = container;
			container.IsActive = true;
			if ((container is DockingWindowContainerBase windowContainer) && (windowContainer.SelectedWindow is { } window))
				this.ActiveWindow = window;
		}
		else if ((this.activeContainer == container) && !((container as InputElement)?.IsKeyboardFocusWithin ?? false)) {
			// A container that loses the focus keeps showing the active window until another window is activated
			container.IsActive = (this.activeWindow is not null) && (this.activeWindow.ParentDockContainer == container);
		}
	}

	#endregion

	#region Event raisers

	/// <summary>Raises <see cref="WindowsAutoHiding"/>.</summary>
	/// <param name="e">The event data.</param>
	internal void RaiseWindowsAutoHiding(DockingWindowsAutoHidingEventArgs e) => this.WindowsAutoHiding?.Invoke(this, e);

	/// <summary>Raises <see cref="WindowsClosed"/>, after which the windows are no longer open.</summary>
	/// <param name="windows">The windows.</param>
	internal void RaiseWindowsClosed(DockingWindow[] windows) {
		foreach (var window in windows)
			window.SetIsOpen(false);
		this.WindowsClosed?.Invoke(this, new DockingWindowEventArgs(windows));
	}

	/// <summary>Raises <see cref="WindowsClosing"/>.</summary>
	/// <param name="windows">The windows.</param>
	/// <returns><see langword="true"/> if a handler canceled the closing; otherwise, <see langword="false"/>.</returns>
	internal bool RaiseWindowsClosing(DockingWindow[] windows) {
		var e = new DockingWindowEventArgs(windows);
		this.WindowsClosing?.Invoke(this, e);
		return e.Cancel;
	}

	/// <summary>Raises <see cref="WindowsDockHostChanged"/>.</summary>
	/// <param name="windows">The windows.</param>
	internal void RaiseWindowsDockHostChanged(DockingWindow[] windows) => this.WindowsDockHostChanged?.Invoke(this, new DockingWindowEventArgs(windows));

	/// <summary>Raises <see cref="WindowsOpened"/>, after which the windows are open.</summary>
	/// <param name="windows">The windows.</param>
	internal void RaiseWindowsOpened(IEnumerable<DockingWindow> windows) {
		var windowArray = windows.ToArray();
		foreach (var window in windowArray)
			window.SetIsOpen(true);
		this.WindowsOpened?.Invoke(this, new DockingWindowEventArgs(windowArray));
	}

	/// <summary>Raises <see cref="WindowsOpening"/>.</summary>
	/// <param name="windows">The windows.</param>
	internal void RaiseWindowsOpening(IEnumerable<DockingWindow> windows) => this.WindowsOpening?.Invoke(this, new DockingWindowEventArgs(windows));

	/// <summary>Raises <see cref="WindowsStateChanged"/>.</summary>
	/// <param name="windows">The windows.</param>
	internal void RaiseWindowsStateChanged(DockingWindow[] windows) => this.WindowsStateChanged?.Invoke(this, new DockingWindowEventArgs(windows));

	/// <summary>Raises <see cref="FloatingWindowOpening"/>.</summary>
	/// <param name="e">The event data.</param>
	internal void OnFloatingWindowOpening(FloatingWindowOpeningEventArgs e) => this.FloatingWindowOpening?.Invoke(this, e);

	/// <summary>Raises <see cref="WindowDefaultLocationRequested"/>.</summary>
	/// <param name="e">The event data.</param>
	internal void OnOpeningWindowsDefaultLocation(DockingWindowDefaultLocationEventArgs e) => this.WindowDefaultLocationRequested?.Invoke(this, e);

	#endregion

	#region Layout factories

	/// <summary>
	/// Creates a floating dock host of the dock site.
	/// </summary>
	/// <returns>The floating dock host.</returns>
	internal DockHost CreateFloatingDockHost() {
		var dockHost = new DockHost();
		dockHost.DockSite = this;
		this.floatingDockHosts.Add(dockHost);
		return dockHost;
	}

	/// <summary>
	/// Creates a split container.
	/// </summary>
	/// <param name="dockHost">The dock host of the split container.</param>
	/// <param name="orientation">The orientation.</param>
	/// <returns>The split container.</returns>
	internal static SplitContainer CreateSplitContainer(DockHost dockHost, Orientation orientation) => new SplitContainer { DockHost = dockHost, Orientation = orientation };

	/// <summary>
	/// Creates a tabbed MDI container.
	/// </summary>
	/// <param name="dockHost">The dock host of the container.</param>
	/// <returns>The container.</returns>
	internal TabbedMdiContainer CreateTabbedMdiContainer(DockHost dockHost) => new TabbedMdiContainer { DockHost = dockHost };

	/// <summary>
	/// Creates a tool window container.
	/// </summary>
	/// <param name="dockHost">The dock host of the container.</param>
	/// <returns>The container.</returns>
	internal ToolWindowContainer CreateToolWindowContainer(DockHost dockHost) => new ToolWindowContainer { DockHost = dockHost };

	/// <summary>
	/// Creates a workspace for a floating dock host.
	/// </summary>
	/// <returns>The workspace.</returns>
	internal Workspace CreateWorkspace() => new Workspace();

	/// <summary>
	/// Returns the dock hosts of the dock site: the primary one first, then the floating ones.
	/// </summary>
	/// <returns>The dock hosts.</returns>
	internal IEnumerable<DockHost> GetDockHosts() {
		var dockHosts = new List<DockHost>();
		if (this.primaryDockHost is not null)
			dockHosts.Add(this.primaryDockHost);
		dockHosts.AddRange(this.floatingDockHosts);
		return dockHosts;
	}

	/// <summary>
	/// Returns the dock hosts of the dock site and of the dock sites linked to it: those nested in one another.
	/// </summary>
	/// <returns>The dock hosts.</returns>
	internal IEnumerable<DockHost> GetDockSites() {
		var root = this;
		for (var site = this.FindAncestorOfType<DockSite>(); site is not null; site = site.FindAncestorOfType<DockSite>())
			root = site;
		var sites = new List<DockSite> { root };
		sites.AddRange(root.GetVisualDescendants().OfType<DockSite>());
		if (!sites.Contains(this))
			sites.Add(this);
		return sites.SelectMany(x => x.GetDockHosts()).Distinct().ToArray();
	}

	/// <summary>
	/// Removes a floating dock host from the dock site.
	/// </summary>
	/// <param name="dockHost">The floating dock host.</param>
	internal void RemoveFloatingDockHost(DockHost dockHost) {
		if (!this.floatingDockHosts.Remove(dockHost))
			return;
		dockHost.DockSite = null;
		dockHost.SetWindowHost(null);
	}

	#endregion

	#region Floating windows

	/// <summary>
	/// Creates the window that shows a floating dock host.
	/// </summary>
	/// <param name="dockHost">The floating dock host.</param>
	/// <param name="sourceContainer">The container that the content comes from, whose place the window takes, if any.</param>
	/// <param name="offset">The position of the pointer in the dock site, used when there is no source container.</param>
	/// <param name="isDeferred">A value indicating whether the window is a preview that follows a deferred drag.</param>
	/// <returns>The window host.</returns>
	internal IWindowHost AddWindowHost(DockHost dockHost, Control? sourceContainer, Vector offset, bool isDeferred) {
		var isHosted = isDeferred || this.UseHostedFloatingWindows;

		// The window takes the place of the source container, or else appears under the pointer
		if (sourceContainer is not null) {
			if (sourceContainer.Bounds.Width > 0)
				dockHost.SetFloatingSize(sourceContainer.Bounds.Size);
			if (isHosted && (sourceContainer.TranslatePoint(default, this) is { } origin))
				dockHost.SetFloatingLocation(origin);
			else if (!isHosted && TopLevel.GetTopLevel(sourceContainer) is { } topLevel && (sourceContainer.TranslatePoint(default, topLevel) is { } topLevelOrigin))
				dockHost.SetFloatingLocation(topLevel.PointToScreen(topLevelOrigin).ToPoint(1));
		}
		else if (offset != default) {
			var location = new Point(offset.X - 20, offset.Y - 10);
			if (!isHosted && (TopLevel.GetTopLevel(this) is { } topLevel) && (this.TranslatePoint(location, topLevel) is { } topLevelPoint))
				location = topLevel.PointToScreen(topLevelPoint).ToPoint(1);
			dockHost.SetFloatingLocation(location);
		}

		IWindowHost windowHost;
		if (isDeferred)
			windowHost = new FloatPreviewWindow(dockHost);
		else if (isHosted)
			windowHost = new DockHostWindowAdapter(dockHost);
		else
			windowHost = new FloatingWindowController(dockHost);
		dockHost.SetWindowHost(windowHost);
		return windowHost;
	}

	/// <summary>
	/// Returns the bounds of the dock site, in its own coordinates.
	/// </summary>
	/// <returns>The bounds.</returns>
	internal Rect GetBounds() => new Rect(this.Bounds.Size);

	/// <summary>
	/// Returns the floating window controls of the dock site.
	/// </summary>
	/// <returns>The floating window controls.</returns>
	internal IEnumerable<FloatingWindowControl> GetFloatingWindows() => this.floatingWindowCanvas?.Children.OfType<FloatingWindowControl>().ToArray() ?? Array.Empty<FloatingWindowControl>();

	/// <summary>
	/// Returns whether the dock site shows a floating window control.
	/// </summary>
	/// <param name="floatingWindow">The floating window control.</param>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool HasFloatingWindowControl(FloatingWindowControl floatingWindow) => this.floatingWindowCanvas?.Children.Contains(floatingWindow) ?? false;

	/// <summary>
	/// Brings a floating window control to the front when it is activated, and lets the others fade.
	/// </summary>
	/// <param name="floatingWindow">The floating window control.</param>
	internal void NotifyFloatingWindowActivating(FloatingWindowControl floatingWindow) {
		this.BringToFront(floatingWindow);
		foreach (var other in this.GetFloatingWindows().Where(x => x != floatingWindow))
			other.UpdateFadeState();
	}

	/// <summary>
	/// Brings the floating window control that is dragged to the front.
	/// </summary>
	/// <param name="floatingWindow">The floating window control.</param>
	internal void RegisterDraggedFloatingWindow(FloatingWindowControl floatingWindow) => this.BringToFront(floatingWindow);

	/// <summary>
	/// Removes a floating window control from the dock site.
	/// </summary>
	/// <param name="floatingWindow">The floating window control.</param>
	internal void RemoveFloatingWindow(FloatingWindowControl floatingWindow) => this.floatingWindowCanvas?.Children.Remove(floatingWindow);

	/// <summary>
	/// Swaps the stacking order of two floating window controls.
	/// </summary>
	/// <param name="first">The first floating window control.</param>
	/// <param name="second">The second floating window control.</param>
	internal void SwapDockHosts(FloatingWindowControl first, FloatingWindowControl second) => (first.ZIndex, second.ZIndex) = (second.ZIndex, first.ZIndex);

	/// <summary>
	/// Shows a floating window control at its bounds.
	/// </summary>
	/// <param name="floatingWindow">The floating window control.</param>
	internal void UpdateFloatingWindowBounds(FloatingWindowControl floatingWindow) {
		var canvas = this.floatingWindowCanvas;
		if (canvas is null)
			return;

		if (!canvas.Children.Contains(floatingWindow)) {
			canvas.Children.Add(floatingWindow);
			this.BringToFront(floatingWindow);
			// A window with no known location opens in the middle of the dock site
			if (floatingWindow.DockSite is not null && floatingWindow.DockHost?.GetFloatingWindowLocation() is null) {
				floatingWindow.Left = Math.Max(0, Math.Round((this.Bounds.Width - floatingWindow.Width) / 2));
				floatingWindow.Top = Math.Max(0, Math.Round((this.Bounds.Height - floatingWindow.Height) / 2));
			}
		}
		floatingWindow.IsVisible = true;
		Canvas.SetLeft(floatingWindow, floatingWindow.Left);
		Canvas.SetTop(floatingWindow, floatingWindow.Top);
	}

	/// <summary>
	/// Brings a floating window control in front of the others.
	/// </summary>
	/// <param name="floatingWindow">The floating window control.</param>
	private void BringToFront(FloatingWindowControl floatingWindow) {
		var others = this.GetFloatingWindows().Where(x => x != floatingWindow).ToArray();
		floatingWindow.ZIndex = (others.Length == 0) ? 0 : others.Max(x => x.ZIndex) + 1;
	}

	#endregion

	#region Drags

	/// <summary>
	/// Returns the dock guide manager, which docks the content of a deferred drag.
	/// </summary>
	/// <returns>The dock guide manager.</returns>
	internal DockGuideManager GetDockGuideManager() => this.DockGuideManager;

	/// <summary>
	/// Gets the controller of the current drag of a floating window, if any.
	/// </summary>
	internal FloatingWindowDragController? CurrentDragController => this.dragController;

	/// <summary>
	/// Returns the dock guides that are allowed for a source and a target: documents only go into MDI hosts.
	/// </summary>
	/// <param name="source">The dock host that is dragged.</param>
	/// <param name="target">The target.</param>
	/// <param name="kinds">The guides that the target offers.</param>
	/// <returns>The allowed guides.</returns>
	internal DockGuideKinds GetAllowedDockGuides(DockHost source, DockTarget target, DockGuideKinds kinds) {
		var hasDocuments = source.GetDraggedWindows().Any(x => x is not ToolWindow);
		if (hasDocuments && !((target is IPanelNode) || (target is IWindowNode)))
			return DockGuideKinds.None;
		return kinds;
	}

	/// <summary>
	/// Creates the controller of the drag of a floating window and starts it.
	/// </summary>
	/// <param name="windowHost">The window host that is dragged.</param>
	/// <returns>The controller.</returns>
	internal FloatingWindowDragController CreateFloatingWindowDragController(IWindowHost windowHost) {
		this.EndFloatingWindowDrag();
		var controller = (windowHost is DockGuideSource guideSource)
			? new HostedWindowDragController(this, guideSource)
			: (FloatingWindowDragController)new NativeWindowDragController(this, windowHost);
		this.dragController = controller;
		controller.EndDrag();
		return controller;
	}

	/// <summary>
	/// Creates a drag controller for a native floating window, without starting a drag.
	/// </summary>
	/// <param name="windowHost">The window host.</param>
	/// <returns>The controller.</returns>
	internal FloatingWindowDragController CreateDragController(NativeFloatingWindowHost windowHost) => new NativeWindowDragController(this, windowHost);

	/// <summary>
	/// Returns whether drags are deferred: a preview follows the pointer and the windows move when the drag ends.
	/// </summary>
	/// <returns><see langword="true"/> if they are; otherwise, <see langword="false"/>.</returns>
	internal bool IsDeferredDragEnabled() => !this.IsLiveDragEnabled;

	/// <summary>
	/// Moves the dock guides of the current drag of a native floating window.
	/// </summary>
	/// <param name="point">The screen position of the pointer.</param>
	internal void NotifyWindowDragMove(Point point) => this.dragController?.UpdateDragPosition(point);

	/// <summary>
	/// Ends the drag of a floating window control: the windows dock at the selected guide when the drag is committed, and
	/// a canceled drag sends them back.
	/// </summary>
	/// <param name="windowHost">The window host that was dragged.</param>
	/// <param name="isCommitted">A value indicating whether the pointer was released; otherwise, the drag was canceled.</param>
	/// <param name="callback">The action that the window host runs once the drop is done.</param>
	internal void OnFloatingWindowDragStateChanged(FloatingWindowHost windowHost, bool isCommitted, Action? callback) {
		// Only the end of a drag of this window host counts; deferred content docks through the dock guide manager
		// from the callback
		var controller = this.dragController;
		if ((controller is null) || (controller.SourceDockHost != windowHost.DockHost))
			return;
		if (!(windowHost.DockHost?.HasDeferredContent() ?? false))
			controller.TryDrop(isCommitted);
		callback?.Invoke();
		this.OnFloatingWindowDragStopped(windowHost, !isCommitted, null);
	}

	/// <summary>
	/// Ends the drag of a floating window that was not dropped: a canceled drag sends the windows back.
	/// </summary>
	/// <param name="windowHost">The window host that was dragged.</param>
	/// <param name="isCanceled">A value indicating whether the drag was canceled.</param>
	/// <param name="callback">An action to run once the drag has ended, if any.</param>
	internal void OnFloatingWindowDragStopped(DockHostAdapter windowHost, bool isCanceled, Action? callback) {
		this.EndFloatingWindowDrag();
		var dockHost = windowHost.DockHost;
		if (isCanceled && (dockHost?.GetSourceDockHost() is { } sourceDockHost) && (sourceDockHost.DockSite == this)) {
			dockHost.SetPendingState(dockHost.GetSourceState());
			dockHost.PendingHost = sourceDockHost;
			dockHost.Close(true);
		}
		callback?.Invoke();
	}

	/// <summary>
	/// Prepares the dock site for the drag of a floating window: any auto-hide popup closes.
	/// </summary>
	internal void PrepareFloatingWindowDrag() => this.CloseAutoHidePopup(true);

	/// <summary>
	/// Drops the content of a native floating window at the selected guide, when one is, and ends the drag.
	/// </summary>
	/// <param name="windowHost">The window host that was dragged.</param>
	/// <param name="isCanceled">A value indicating whether the drag was canceled.</param>
	/// <param name="callback">An action to run once the drop is done, if any.</param>
	internal void RefreshFloatingHost(NativeFloatingWindowHost windowHost, bool isCanceled, Action? callback) {
		var controller = this.dragController;
		if ((controller is not null) && (controller.SourceDockHost == windowHost.DockHost))
			controller.TryDrop(!isCanceled);
		callback?.Invoke();
		this.EndFloatingWindowDrag();
	}

	/// <summary>
	/// Ends the current drag of a floating window, if any.
	/// </summary>
	private void EndFloatingWindowDrag() {
		var controller = this.dragController;
		this.dragController = null;
		if (controller is not null) {
			controller.TryDrop(false);
			controller.OnDragCompleted();
		}
		this.IsFloatingWindowDragging = false;
		this.DropTarget = null;
	}

	#endregion

	#region Auto-hide, keys and theme

	/// <summary>
	/// Closes the auto-hide popups.
	/// </summary>
	/// <param name="isImmediate">A value indicating whether the popups close at once.</param>
	internal void CloseAutoHidePopup(bool isImmediate) {
		foreach (var dockHost in this.GetDockHosts())
			dockHost.CloseAutoHidePopup(isImmediate, false);
	}

	/// <summary>
	/// Returns whether the dock site uses the classic theme, which the library doesn't ship: it uses the modern one.
	/// </summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool IsClassicTheme() => false;

	/// <summary>
	/// Returns whether the auto-hide popup slides in at the edge of its dock host, which it does in the modern theme.
	/// </summary>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	internal bool IsModernTheme() => !this.IsClassicTheme();

	/// <summary>
	/// Processes a key that the auto-hide popup of a dock host received: Escape closes the popup.
	/// </summary>
	/// <param name="dockHost">The dock host.</param>
	/// <param name="e">The key event.</param>
	internal void ProcessDockHostKeyDown(DockHost dockHost, KeyEventArgs e) {
		if ((e.Key == Key.Escape) && dockHost.IsAutoHidePopupOpen) {
			e.Handled = true;
			dockHost.CloseAutoHidePopup(false, true);
		}
	}

	/// <summary>
	/// Called when a key is pressed in the dock site: Ctrl+Tab opens the switcher or moves its selection.
	/// </summary>
	private void OnPreviewKeyDown(object? sender, KeyEventArgs e) {
		var switcher = this.Switcher;
		if ((switcher is null) || e.Handled || (e.Key != Key.Tab) || !e.KeyModifiers.HasFlag(KeyModifiers.Control))
			return;

		e.Handled = true;
		var isReverse = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
		if (switcher.IsOpen)
			switcher.SelectNext(isReverse);
		else
			switcher.Open(this, isReverse);
	}

	/// <summary>
	/// Called when a key is released in the dock site: releasing Ctrl closes the switcher on its selection.
	/// </summary>
	private void OnPreviewKeyUp(object? sender, KeyEventArgs e) {
		if ((this.Switcher is { IsOpen: true } switcher) && ((e.Key == Key.LeftCtrl) || (e.Key == Key.RightCtrl))) {
			e.Handled = true;
			switcher.Close();
		}
	}

	#endregion

	#region Overrides

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		var oldDockHost = this.primaryDockHost;
		if (oldDockHost is not null) {
			oldDockHost.Child = null;
			oldDockHost.DockSite = null;
		}

		this.floatingWindowCanvas = e.NameScope.Find<Canvas>("PART_FloatingWindowCanvas");
		this.primaryDockHost = e.NameScope.Find<DockHost>("PART_PrimaryDockHost");
		if (this.primaryDockHost is { } dockHost) {
			dockHost.DockSite = this;
			var child = this.Child;
			if (child is not null)
				this.LogicalChildren.Remove(child);
			dockHost.Child = child;
			dockHost.UpdateChildren();
			dockHost.UpdateIsEmpty();
			dockHost.UpdateVisualState();
		}
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new DockSiteAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);

		if (change.Property == ChildProperty) {
			// The layout lives in the primary dock host once the template is applied
			if (change.OldValue is Control oldChild)
				this.LogicalChildren.Remove(oldChild);
			if (this.primaryDockHost is { } dockHost) {
				dockHost.Child = change.NewValue as Control;
				dockHost.UpdateChildren();
			}
			else if ((change.NewValue is Control newChild) && (newChild.Parent is null)) {
				this.LogicalChildren.Add(newChild);
			}
		}
	}

	#endregion

	#region DockNode

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => this.GetDockHosts().Cast<DockNode>().ToArray();

	#endregion

}
