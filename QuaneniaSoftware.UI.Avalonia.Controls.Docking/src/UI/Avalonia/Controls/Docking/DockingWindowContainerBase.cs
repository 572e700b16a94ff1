using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Metadata;
using Avalonia.Threading;
using QuaneniaSoftware.Internal;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Provides the base class of the containers that show their docking windows as tabs.
/// </summary>
[TemplatePart("PART_TabControl", typeof(AdvancedTabControl))]
[PseudoClasses(":active")]
public abstract class DockingWindowContainerBase : TemplatedControl, DockNode, DockablePanel, DockContainer, DockTarget, DockHostItem {

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<DockingWindowContainerBase, bool>(nameof(IsActive));

	/// <summary>Identifies the <see cref="SelectedWindow"/> property.</summary>
	public static readonly DirectProperty<DockingWindowContainerBase, DockingWindow?> SelectedWindowProperty =
		AvaloniaProperty.RegisterDirect<DockingWindowContainerBase, DockingWindow?>(nameof(SelectedWindow), x => x.SelectedWindow, (x, v) => x.SelectedWindow = v, defaultBindingMode: BindingMode.TwoWay);

	private readonly List<BreadcrumbItem> breadcrumbs = new List<BreadcrumbItem>();
	private Size? dockedSize;
	private DockingWindow? selectedWindow;
	private DockingWindowState state;
	private AdvancedTabControl? tabControl;

	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowContainerBase"/> class.
	/// </summary>
	protected DockingWindowContainerBase() {
		this.Windows.CollectionChanged += this.OnWindowsCollectionChanged;
	}

	#region Properties

	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that shows the container.
	/// </summary>
	public DockHost? DockHost { get; internal set; }

	/// <summary>
	/// Gets or sets the size of the container when docked.
	/// </summary>
	public Size DockedSize {
		get => this.dockedSize ?? this.Windows.FirstOrDefault()?.ContainerDockedSize ?? new Size(300, 200);
		set {
			this.dockedSize = value;
			// The windows keep the size, so that a window that moves on takes it along
			foreach (var window in this.Windows)
				window.ContainerDockedSize = value;
			(this.Parent as Layoutable)?.InvalidateMeasure();
		}
	}

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> of the container.
	/// </summary>
	public DockSite? DockSite => this.DockHost?.DockSite;

	/// <summary>
	/// Gets or sets a value indicating whether the container holds the active window.
	/// </summary>
	public bool IsActive { get => GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

	/// <summary>
	/// Gets the maximum size of the container, which its windows allow.
	/// </summary>
	public Size MaxSize {
		get {
			var minSize = this.MinSize;
			var width = double.PositiveInfinity;
			var height = double.PositiveInfinity;
			foreach (var window in this.Windows) {
				width = Math.Min(width, window.ContainerMaxSizeResolved.Width);
				height = Math.Min(height, window.ContainerMaxSizeResolved.Height);
			}
			return new Size(Math.Max(minSize.Width, width), Math.Max(minSize.Height, height));
		}
	}

	/// <summary>
	/// Gets the minimum size of the container, which its windows require.
	/// </summary>
	public Size MinSize {
		get {
			var width = 0d;
			var height = 0d;
			foreach (var window in this.Windows) {
				width = Math.Max(width, window.ContainerMinSizeResolved.Width);
				height = Math.Max(height, window.ContainerMinSizeResolved.Height);
			}
			return new Size(width, height);
		}
	}

	/// <summary>
	/// Gets or sets the window whose tab is selected.
	/// </summary>
	public DockingWindow? SelectedWindow {
		get => this.selectedWindow;
		set {
			if ((value is not null) && !this.Windows.Contains(value))
				return;

			var oldValue = this.selectedWindow;
			if (this.SetAndRaise(SelectedWindowProperty, ref this.selectedWindow, value)) {
				oldValue?.SetCurrentValue(DockingWindow.IsSelectedProperty, false);
				value?.SetCurrentValue(DockingWindow.IsSelectedProperty, true);
				if (this.tabControl is not null)
					this.tabControl.SelectedItem = value;
				if (this.IsActive && (value is not null) && (this.DockSite is { } dockSite))
					dockSite.ActiveWindow = value;
			}
		}
	}

	/// <summary>
	/// Gets or sets the state that the windows of the container have.
	/// </summary>
	public DockingWindowState State {
		get => this.state;
		set {
			this.state = value;
			this.PseudoClasses.Set(":autohide", value == DockingWindowState.AutoHide);
		}
	}

	/// <summary>
	/// Gets the tab control of the container.
	/// </summary>
	internal AdvancedTabControl? TabControl => this.tabControl;

	/// <summary>
	/// Gets the windows of the container.
	/// </summary>
	[Content]
	public DockingWindowCollection Windows { get; } = new DockingWindowCollection();

	/// <summary>
	/// Gets the windows of the container.
	/// </summary>
	internal IList<DockingWindow> WindowsCore => this.Windows;

	#endregion

	#region Breadcrumbs

	/// <summary>
	/// Adds a breadcrumb to the container.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	internal void AddBreadcrumbNode(BreadcrumbItem breadcrumb) {
		if ((breadcrumb is not null) && !this.breadcrumbs.Contains(breadcrumb))
			this.breadcrumbs.Add(breadcrumb);
	}

	/// <summary>
	/// Gets the breadcrumbs of the container.
	/// </summary>
	internal IEnumerable<BreadcrumbItem> Breadcrumbs => this.breadcrumbs;

	/// <summary>
	/// Removes all the breadcrumbs of the container.
	/// </summary>
	internal void ClearBreadcrumbs() => this.breadcrumbs.Clear();

	/// <summary>
	/// Removes a breadcrumb from the container.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	internal void RemoveBreadcrumbNode(BreadcrumbItem breadcrumb) => this.breadcrumbs.Remove(breadcrumb);

	/// <summary>
	/// Removes a window from the container, leaving a breadcrumb at its place.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns><see langword="true"/> if the window was removed; otherwise, <see langword="false"/>.</returns>
	internal bool RemoveWindowAndLeaveBreadcrumb(DockingWindow window) {
		var index = this.Windows.IndexOf(window);
		if (index == -1)
			return false;

		this.Windows.RemoveAt(index);
		this.breadcrumbs.Add(new BreadcrumbItem(window.UniqueId, index));
		return true;
	}

	/// <summary>
	/// Restores a window at the place of one of its breadcrumbs.
	/// </summary>
	/// <param name="breadcrumb">The breadcrumb.</param>
	/// <param name="window">The window.</param>
	/// <returns><see langword="true"/> if the window was restored; otherwise, <see langword="false"/>.</returns>
	internal bool RestoreWindow(BreadcrumbItem breadcrumb, DockingWindow window) {
		if ((breadcrumb is null) || (window is null) || !this.breadcrumbs.Remove(breadcrumb))
			return false;

		window.ContainerDockedSize = this.DockedSize;
		this.Windows.Insert(Math.Max(0, Math.Min(this.Windows.Count, breadcrumb.Index)), window);
		return true;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Returns the size of the container when docked.
	/// </summary>
	/// <returns>The docked size.</returns>
	internal Size GetContainerDockedSize() => this.DockedSize;

	/// <summary>
	/// Returns the tab items of the windows.
	/// </summary>
	/// <returns>The tab items, <see langword="null"/> for windows whose tab isn't realized.</returns>
	internal IEnumerable<AdvancedTabItem?> GetTabItems() {
		var tabControl = this.tabControl;
		if (tabControl is null)
			return Array.Empty<AdvancedTabItem?>();
		return this.Windows.Select(x => tabControl.ContainerFromItem(x) as AdvancedTabItem).ToArray();
	}

	/// <summary>
	/// Returns whether the container has windows or breadcrumbs, and so is kept in the layout.
	/// </summary>
	/// <returns><see langword="true"/> if it has; otherwise, <see langword="false"/>.</returns>
	internal bool HasContent() => (this.Windows.Count > 0) || (this.breadcrumbs.Count > 0);

	/// <summary>
	/// Removes a window from the container without leaving a breadcrumb.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns><see langword="true"/> if the window was removed; otherwise, <see langword="false"/>.</returns>
	public bool RemoveWindow(DockingWindow window) => this.Windows.Remove(window);

	/// <summary>
	/// Returns whether all the windows that the specified dock host holds satisfy a condition.
	/// </summary>
	/// <param name="source">The dock host.</param>
	/// <param name="predicate">The condition.</param>
	/// <returns><see langword="true"/> if the dock host holds windows and all satisfy it; otherwise, <see langword="false"/>.</returns>
	private protected static bool AllWindows(DockHost source, Func<DockingWindow, bool> predicate) {
		var windows = source?.GetDraggedWindows().ToArray() ?? Array.Empty<DockingWindow>();
		return (windows.Length > 0) && windows.All(predicate);
	}

	/// <summary>
	/// Called when the tab control closes a tab: the window closes through its dock site instead.
	/// </summary>
	private void OnTabClosing(object? sender, AdvancedTabItemEventArgs e) {
		if (e.TabItem?.DataContext is DockingWindow window) {
			e.Cancel = true;
			window.Close();
		}
	}

	/// <summary>
	/// Called when a tab is dragged out of the tab strip: the window is torn off into a floating dock host.
	/// </summary>
	private void OnTabDragRequested(object? sender, PointerDragEventArgs e) {
		var pressedArgs = e.PointerPressed;
		if ((e.TabItem?.DataContext is not DockingWindow window) || (pressedArgs is null) || (this.DockSite is not { } dockSite))
			return;
		if (!window.CanFloatResolved && !window.CanDockResolved)
			return;

		// The pointer keeps its place within the container while the floating window follows it
		var offset = (Vector)pressedArgs.GetPosition(this) + e.DragOffset;
		e.Cancel = true;
		// The pointer stays captured by this window, where its input keeps arriving while the floating window is dragged
		e.IsEnabled = false;
		e.CompletionCallback = () => dockSite.DockingManager.DetachDockingWindow(window, offset, pressedArgs, e.Anchor);
	}

	/// <summary>
	/// Called when the windows collection changes.
	/// </summary>
	private void OnWindowsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		if (e.OldItems is not null) {
			foreach (var window in e.OldItems.OfType<DockingWindow>()) {
				if (window.ParentDockContainer == this)
					window.SetParentDockContainer(null);
			}
		}
		if (e.NewItems is not null) {
			foreach (var window in e.NewItems.OfType<DockingWindow>()) {
				// A window that is added without its container being known gets its own docked size
				if ((this.dockedSize is null) && (this.Windows.Count == e.NewItems.Count))
					this.dockedSize = window.ContainerDockedSize;
				if ((window.ParentDockContainer is { } oldContainer) && (oldContainer != this))
					oldContainer.RemoveWindow(window);
				window.SetParentDockContainer(this);
				if ((window.DockSite is null) && (this.DockSite is { } dockSite))
					window.DockSite = dockSite;
			}
		}
		// The tab control sees the change after this handler, and then reports its selection; without one, the
		// container picks the selected window itself
		if (this.tabControl is null)
			this.EnsureSelectedWindow();
		else
			Dispatcher.UIThread.Post(this.EnsureSelectedWindow);
		this.PseudoClasses.Set(":empty", this.Windows.Count == 0);
	}

	/// <summary>
	/// Makes sure that the selected window is one of the windows, if there are any.
	/// </summary>
	private void EnsureSelectedWindow() {
		if ((this.selectedWindow is null) || !this.Windows.Contains(this.selectedWindow))
			this.SelectedWindow = (this.tabControl?.SelectedItem as DockingWindow) ?? this.Windows.FirstOrDefault(x => x.IsSelected) ?? this.Windows.FirstOrDefault();
	}

	#endregion

	#region Overrides

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.tabControl is not null) {
			this.tabControl.TabClosing -= this.OnTabClosing;
			this.tabControl.TabDragRequested -= this.OnTabDragRequested;
			this.tabControl.SelectionChanged -= this.OnTabControlSelectionChanged;
			this.tabControl.ItemsSource = null;
		}

		this.tabControl = e.NameScope.Find<AdvancedTabControl>("PART_TabControl");

		if (this.tabControl is not null) {
			this.tabControl.ItemsSource = this.Windows;
			this.tabControl.SelectedItem = this.selectedWindow;
			this.tabControl.BindToProperty(AdvancedTabControl.IsActiveProperty, this, IsActiveProperty, BindingMode.OneWay);
			this.tabControl.TabClosing += this.OnTabClosing;
			this.tabControl.TabDragRequested += this.OnTabDragRequested;
			this.tabControl.SelectionChanged += this.OnTabControlSelectionChanged;
			foreach (var window in this.Windows)
				window.UpdateCanDragTabResolved();
		}
	}

	/// <summary>
	/// Called when the selection of the tab control changes.
	/// </summary>
	private void OnTabControlSelectionChanged(object? sender, SelectionChangedEventArgs e) {
		if ((this.tabControl?.SelectedItem is DockingWindow window) && (window != this.selectedWindow))
			this.SelectedWindow = window;
	}

	/// <inheritdoc/>
	protected override void OnGotFocus(GotFocusEventArgs e) {
		base.OnGotFocus(e);
		FocusNavigation.UpdateDockActiveState(this);
	}

	/// <inheritdoc/>
	protected override void OnLostFocus(RoutedEventArgs e) {
		base.OnLostFocus(e);
		FocusNavigation.UpdateDockActiveState(this);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if (change.Property == IsActiveProperty)
			this.PseudoClasses.Set(":active", change.GetNewValue<bool>());
	}

	#endregion

	#region Tab group

	/// <summary>
	/// Gets the orientation of the tab strip.
	/// </summary>
	private protected global::Avalonia.Layout.Orientation TabStripOrientation
		=> ((this.TabStripPlacement == Dock.Top) || (this.TabStripPlacement == Dock.Bottom)) ? global::Avalonia.Layout.Orientation.Horizontal : global::Avalonia.Layout.Orientation.Vertical;

	/// <summary>
	/// Gets the size of the tab panel.
	/// </summary>
	private protected Size TabPanelSize => this.tabControl?.TabPanel?.Bounds.Size ?? default;

	/// <summary>
	/// Gets the side where the tabs are shown.
	/// </summary>
	private protected Dock TabStripPlacement => this.tabControl?.TabStripPlacement ?? Dock.Top;

	/// <summary>
	/// Returns whether a point lies over a part of the container.
	/// </summary>
	/// <param name="part">The part.</param>
	/// <param name="point">The point, relative to the container.</param>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	private protected bool IsOverPart(Visual? part, Point point) {
		if ((part is null) || !part.IsVisible)
			return false;
		var origin = part.TranslatePoint(default, this);
		return origin.HasValue && new Rect(origin.Value, part.Bounds.Size).Contains(point);
	}

	/// <summary>
	/// Returns whether a point lies over the tab strip.
	/// </summary>
	/// <param name="point">The point, relative to the container.</param>
	/// <returns><see langword="true"/> if it does; otherwise, <see langword="false"/>.</returns>
	private protected bool IsOverTabStrip(Point point) => this.IsOverPart(this.tabControl?.TabPanel, point);

	#endregion

	#region DockNode, DockablePanel, DockTarget and DockHostItem

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => this.Windows.Cast<DockNode>().Concat(this.breadcrumbs).ToArray();

	/// <inheritdoc/>
	bool DockablePanel.ContainsDockingWindows => this.Windows.Count > 0;

	/// <inheritdoc/>
	bool DockablePanel.ContainsWorkspace => false;

	/// <inheritdoc/>
	void DockHostItem.RemoveBreadcrumbNode(BreadcrumbItem breadcrumb) => this.RemoveBreadcrumbNode(breadcrumb);

	/// <inheritdoc/>
	bool DockTarget.HasDockGuides => this.Windows.Count > 0;

	/// <inheritdoc/>
	bool DockTarget.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	DockingWindowState DockTarget.GetState(Dock? side) => this.GetTargetState(side);

	/// <inheritdoc/>
	bool DockTarget.SupportsAttach(DockHost source) => this.SupportsAttach(source);

	/// <inheritdoc/>
	bool DockTarget.SupportsInnerSideDock(DockHost source) => this.SupportsInnerSideDock(source);

	/// <inheritdoc/>
	bool DockTarget.SupportsOuterSideDock(DockHost source) => this.SupportsOuterSideDock(source);

	/// <summary>
	/// Returns the state that a window placed at the container gets.
	/// </summary>
	/// <param name="side">The side of the container, or <see langword="null"/> when attached.</param>
	/// <returns>The state.</returns>
	private protected abstract DockingWindowState GetTargetState(Dock? side);

	/// <summary>
	/// Returns whether the windows of the specified dock host can be attached to the container.
	/// </summary>
	/// <param name="source">The dock host.</param>
	/// <returns><see langword="true"/> if they can; otherwise, <see langword="false"/>.</returns>
	private protected abstract bool SupportsAttach(DockHost source);

	/// <summary>
	/// Returns whether the windows of the specified dock host can be docked at an inner side of the container.
	/// </summary>
	/// <param name="source">The dock host.</param>
	/// <returns><see langword="true"/> if they can; otherwise, <see langword="false"/>.</returns>
	private protected abstract bool SupportsInnerSideDock(DockHost source);

	/// <summary>
	/// Returns whether the windows of the specified dock host can be docked at an outer side of the container.
	/// </summary>
	/// <param name="source">The dock host.</param>
	/// <returns><see langword="true"/> if they can; otherwise, <see langword="false"/>.</returns>
	private protected abstract bool SupportsOuterSideDock(DockHost source);

	#endregion

}
