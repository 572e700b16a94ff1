using System.Windows.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a container of tool windows, which docks at a side of a dock host or auto-hides, with a title bar that
/// drags it out.
/// </summary>
[TemplatePart("PART_TitleBar", typeof(Control))]
[PseudoClasses(":autohide")]
public class ToolWindowContainer : DockingWindowContainerBase, TabGroupTarget {

	/// <summary>
	/// The distance that the pointer moves over the title bar before the container is dragged out.
	/// </summary>
	private const double DragThreshold = 4;

	private DelegateCommand<object>? closeWindowCommand;
	private bool isDragReady;
	private DelegateCommand<object>? toggleAutoHideCommand;
	private Control? titleBar;
	private PointerPressedEventArgs? titleBarPressedArgs;
	private Point titleBarPressedPoint;

	/// <summary>
	/// Gets the size that the container takes in the auto-hide popup: its docked size, within its limits.
	/// </summary>
	internal Size ActualMaxSize {
		get {
			var size = this.DockedSize;
			var minSize = this.MinSize;
			var maxSize = this.MaxSize;
			return new Size(Math.Max(minSize.Width, Math.Min(maxSize.Width, size.Width)), Math.Max(minSize.Height, Math.Min(maxSize.Height, size.Height)));
		}
	}

	/// <summary>
	/// Gets the command that closes the selected window.
	/// </summary>
	public ICommand CloseWindowCommand => this.closeWindowCommand ??= new DelegateCommand<object>(_ => this.SelectedWindow?.Close());

	/// <summary>
	/// Gets the command that auto-hides the tool windows of a docked container, or docks those of an auto-hidden container.
	/// </summary>
	public ICommand ToggleAutoHideCommand => this.toggleAutoHideCommand ??= new DelegateCommand<object>(_ => this.ToggleAutoHide());

	/// <summary>
	/// Returns the side of the dock host where the container is auto-hidden.
	/// </summary>
	/// <returns>The side, or <see langword="null"/> when the container isn't auto-hidden.</returns>
	internal Dock? GetSide() => (this.State == DockingWindowState.AutoHide) ? this.DockHost?.GetAutoHideSide(this) : null;

	/// <summary>
	/// Removes a tool window from the container, leaving a breadcrumb at its place.
	/// </summary>
	/// <param name="toolWindow">The tool window.</param>
	internal void RemoveToolWindow(ToolWindow toolWindow) => this.RemoveWindowAndLeaveBreadcrumb(toolWindow);

	/// <summary>
	/// Ends the wait for a drag that a press on the title bar started.
	/// </summary>
	/// <returns><see langword="true"/> if a drag was awaited; otherwise, <see langword="false"/>.</returns>
	internal bool TryResetDragReady() {
		var wasDragReady = this.isDragReady;
		this.isDragReady = false;
		this.titleBarPressedArgs = null;
		return wasDragReady;
	}

	/// <summary>
	/// Auto-hides the tool windows of a docked container, or docks those of an auto-hidden container.
	/// </summary>
	private void ToggleAutoHide() {
		var dockSite = this.DockSite;
		var toolWindows = this.Windows.OfType<ToolWindow>().ToArray();
		if ((dockSite is null) || (toolWindows.Length == 0))
			return;

		if (this.State == DockingWindowState.AutoHide)
			dockSite.DockingManager.Restore(toolWindows, this.DockHost!, DockingWindowState.Docked);
		else
			dockSite.DockingManager.AutoHideToolWindows(toolWindows, null);
	}

	/// <summary>
	/// Called when the pointer is pressed on the title bar: a floating container moves its window, any other waits for a drag.
	/// </summary>
	private void OnTitleBarPointerPressed(object? sender, PointerPressedEventArgs e) {
		if (e.Handled || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
			return;

		this.SelectedWindow?.Activate(true);
		var dockHost = this.DockHost;
		if ((dockHost is not null) && dockHost.IsFloatingDockHost() && (dockHost.Child == this)) {
			e.Handled = true;
			dockHost.BeginDrag(Vector.Zero, e, null);
			return;
		}

		this.isDragReady = true;
		this.titleBarPressedArgs = e;
		this.titleBarPressedPoint = e.GetPosition(this);
	}

	/// <summary>
	/// Called when the pointer moves over the title bar: past the threshold, the container is dragged out.
	/// </summary>
	private void OnTitleBarPointerMoved(object? sender, PointerEventArgs e) {
		var pressedArgs = this.titleBarPressedArgs;
		if (!this.isDragReady || (pressedArgs is null))
			return;

		var position = e.GetPosition(this);
		var delta = position - this.titleBarPressedPoint;
		if ((Math.Abs(delta.X) <= DragThreshold) && (Math.Abs(delta.Y) <= DragThreshold))
			return;

		this.TryResetDragReady();
		var dockSite = this.DockSite;
		if ((dockSite is null) || !this.Windows.Any(x => x.CanFloatResolved || x.CanDockResolved))
			return;

		PixelPoint? screenPosition = null;
		if (TopLevel.GetTopLevel(this) is { } topLevel)
			screenPosition = topLevel.PointToScreen(pressedArgs.GetPosition(topLevel));
		dockSite.DockingManager.DetachToolWindowContainer(this, (Vector)position, pressedArgs, screenPosition);
	}

	/// <summary>
	/// Called when the pointer is released over the title bar.
	/// </summary>
	private void OnTitleBarPointerReleased(object? sender, PointerReleasedEventArgs e) => this.TryResetDragReady();

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.titleBar is not null) {
			this.titleBar.PointerPressed -= this.OnTitleBarPointerPressed;
			this.titleBar.PointerMoved -= this.OnTitleBarPointerMoved;
			this.titleBar.PointerReleased -= this.OnTitleBarPointerReleased;
		}
		this.titleBar = e.NameScope.Find<Control>("PART_TitleBar");
		if (this.titleBar is not null) {
			this.titleBar.PointerPressed += this.OnTitleBarPointerPressed;
			this.titleBar.PointerMoved += this.OnTitleBarPointerMoved;
			this.titleBar.PointerReleased += this.OnTitleBarPointerReleased;
		}
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new ToolWindowContainerAutomationPeer(this);

	/// <inheritdoc/>
	private protected override DockingWindowState GetTargetState(Dock? side) => DockingWindowState.Docked;

	/// <inheritdoc/>
	private protected override bool SupportsAttach(DockHost source) => AllWindows(source, x => (x is ToolWindow) && x.CanAttachResolved);

	/// <inheritdoc/>
	private protected override bool SupportsInnerSideDock(DockHost source) => AllWindows(source, x => (x is ToolWindow) && x.CanDockResolved);

	/// <inheritdoc/>
	private protected override bool SupportsOuterSideDock(DockHost source) => false;

	#region TabGroupTarget

	/// <inheritdoc/>
	Orientation IOrientedElement.Orientation => this.TabStripOrientation;

	/// <inheritdoc/>
	Size TabGroupTarget.TabPanelSize => this.TabPanelSize;

	/// <inheritdoc/>
	Dock TabGroupTarget.TabStripPlacement => this.TabStripPlacement;

	/// <inheritdoc/>
	bool TabGroupTarget.IsOverTabStrip(Point point) => this.IsOverTabStrip(point);

	/// <inheritdoc/>
	bool TabGroupTarget.IsOverTitleBar(Point point) => this.IsOverPart(this.titleBar, point);

	#endregion

}
