/*
 * Tracks a floating dock host's drag across dock sites, shows docking guides for the host under
 * the pointer, and docks the host when a drop is committed. The constructor takes the DockHost out
 * of the floating window and merges the permissions of every DockingWindow inside it into
 * capability flags. UpdateDragPosition hit-tests the pointer, screens the found host against those
 * flags, and builds a fresh DockGuideOverlay whenever the target host changes. The overlay's
 * current guide target is the drop information. TryDrop reads that target, resizes the dragged
 * content from the preview bounds, and hands it to the DockingManager. Subclasses supply
 * coordinate mapping, hit-testing, visual feedback and the start, end and target-change hooks.
 */
using System;
using System.Linq;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Handles dragging a floating <see cref="DockHost"/> over a <see cref="DockSite"/> and docking it there on drop.
/// </summary>
internal abstract class FloatingWindowDragController {

	/// <summary>
	/// The can* flags are set once in InitializeCapabilities: each starts true and becomes false if
	/// any contained window disallows it.
	/// </summary>
	private bool canAttach;
	private bool canBecomeDocument;
	private bool canDock;
	private bool canDragToWorkspaceHosts;
	private bool canDragToLinkedDockSites;
	/// <summary>
	/// Filled lazily by GetDockedSize and then reused for every overlay and preview in this drag.
	/// </summary>
	private Size? dockedSize;
	/// <summary>
	/// Null when there is no target host; ClearFeedback and ShowOverlay replace it, and DropInfo
	/// reads from it.
	/// </summary>
	private DockGuideOverlay? overlay;
	private readonly IWindowHost draggedFloatingWindow;
	private bool isDragging;
	/// <summary>
	/// Changed only through SetTargetDockHost so that OnTargetChanged fires on real changes.
	/// </summary>
	private DockHost? targetDockHost;
	private readonly DockSite dockSite;
	private readonly DockHost draggedDockHost;
	private bool isSuppressed;

	protected internal QuaneniaSoftware.Logging.Logger? Logger;

	/// <summary>
	/// Raised when the current drop target changes.
	/// </summary>
	public event EventHandler? Changed;

	//
	// Constructors
	//

	protected FloatingWindowDragController(DockSite dockSite, IWindowHost draggedFloatingWindow) {
		this.Logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(this.GetType());
		this.dockSite = dockSite ?? throw new ArgumentNullException(nameof(dockSite));
		this.draggedFloatingWindow = draggedFloatingWindow ?? throw new ArgumentNullException(nameof(draggedFloatingWindow));

		// The type pattern also rejects a null DockHost.
		if (draggedFloatingWindow.DockHost is not DockHost dockHost)
			throw new ArgumentException("The floating window doesn't contain a DockHost.", nameof(draggedFloatingWindow));
		this.draggedDockHost = dockHost;

		// Starting active makes the first overlay fully opaque.
		this.IsActive = true;
		// Runs after draggedDockHost and dockSite are assigned because it searches SourceDockHost
		// and reads DockSite.
		this.InitializeCapabilities();
	}

	//
	// Methods
	//

	protected abstract Point ComputeDropPoint(Control relativeControl, Point point);

	/// <summary>
	/// Receives null when no dock host lies under the pointer.
	/// </summary>
	protected abstract Point ResolveDockSitePoint(DockSite? targetDockSite, Point point);

	protected abstract void UpdateFeedback(DockGuideOverlay overlay);

	protected abstract DockHost? FindDockHostAt(Point point);

	public abstract void OnDragCompleted();

	protected abstract void OnTargetChanged();

	/// <summary>
	/// Changes only the axis the dock side affects. For example, a Left drop with preview bounds
	/// 250 wide turns a panel DockedSize of 200x300 into 250x300. A target with no side or no
	/// target control leaves everything unchanged.
	/// </summary>
	private void ApplyDockedSize(DockGuideTarget? target) {
		if (target == null)
			return;

		var dock = target.GetDockSide();
		if (!dock.HasValue || target.GetTarget() == null)
			return;

		var isHorizontal = dock.Value == Dock.Left || dock.Value == Dock.Right;
		if (this.SourceDockHost.Child is DockablePanel panel) {
			if (!this.TryGetPreviewBounds(target, dock.Value, out var bounds))
				return;

			panel.DockedSize = isHorizontal
				? new Size(bounds.Width, panel.DockedSize.Height)
				: new Size(panel.DockedSize.Width, bounds.Height);
		} else {
			var size = this.SourceDockHost.GetFloatingSize();
			// A floating size of zero or less on either axis leaves the size unchanged.
			if (!(size.Width > 0) || !(size.Height > 0))
				return;

			if (!this.TryGetPreviewBounds(target, dock.Value, out var bounds))
				return;

			this.SourceDockHost.SetFloatingSize(isHorizontal
				? new Size(bounds.Width, this.SourceDockHost.GetFloatingSize().Height)
				: new Size(this.SourceDockHost.GetFloatingSize().Width, bounds.Height));
		}
	}

	private bool TryGetPreviewBounds(DockGuideTarget target, Dock dock, out Rect bounds) {
		var targetHost = target.GetTarget() as DockHost;
		// Hosts with a content area use outer preview bounds and the rest use inner bounds relative to
		// the target control.
		if (targetHost?.GetContentArea() != null) {
			bounds = DockGuideOverlay.GetOuterPreviewBounds(targetHost, dock, this.GetDockedSize());
			return true;
		}

		// Targets that are not hosts with a content area are measured inside their own DockHost,
		// relative to the target control.
		targetHost = target.GetTarget().DockHost;
		if (targetHost == null || !(target.GetTarget() is Control targetControl)) {
			bounds = default;
			return false;
		}

		bounds = DockGuideOverlay.GetInnerPreviewBounds(targetHost, targetControl, dock, this.GetDockedSize());
		return true;
	}

	internal void CompleteDrop(Point? point) {
		if (this.DockSite == null || this.draggedFloatingWindow == null)
			return;

		// The state is read before Refresh runs and is used below to choose between restoring and
		// closing or moving the window to the drop point.
		var windowState = this.SourceDockHost.GetPendingState();
		// The pending state was read above because this refresh may change it.
		this.draggedFloatingWindow.Refresh();
		// If the host is empty after Refresh, nothing more happens here.
		if (this.SourceDockHost.IsEmpty)
			return;

		// A pending state is put back and the host is closed. Without one, the window is moved to
		// the drop point when one is given.
		if (windowState.HasValue) {
			this.SourceDockHost.SetPendingState(windowState);
			this.SourceDockHost.Close(true);
		} else if (point.HasValue) {
			// DockGuideSource takes the logical point. IDockHostAware takes it rounded to pixels.
			if (this.draggedFloatingWindow is DockGuideSource guideSource)
				guideSource.SetFloatingPosition(point.Value);
			else if (this.draggedFloatingWindow is IDockHostAware pixelWindow)
				pixelWindow.MoveWindowTo(ToPixelPoint(point.Value));
		}
	}

	/// <summary>
	/// Defaults to 200x200. For a DockablePanel, each axis of DockedSize is raised to MinSize and
	/// then capped at MaxSize, so Min 100, Max 400 and width 50 gives 100. Otherwise a floating
	/// size that is positive on both axes is used.
	/// </summary>
	private Size GetDockedSize() {
		if (!this.dockedSize.HasValue) {
			this.dockedSize = new Size(200, 200);
			if (this.SourceDockHost.Child is DockablePanel panel) {
				var constrainedWidth = Math.Min(panel.MaxSize.Width, Math.Max(panel.MinSize.Width, panel.DockedSize.Width));
				var constrainedHeight = Math.Min(panel.MaxSize.Height, Math.Max(panel.MinSize.Height, panel.DockedSize.Height));
				this.dockedSize = new Size(constrainedWidth, constrainedHeight);
			} else {
				var size = this.SourceDockHost.GetFloatingSize();
				if (size.Width > 0 && size.Height > 0)
					this.dockedSize = this.SourceDockHost.GetFloatingSize();
			}
		}

		return this.dockedSize.Value;
	}

	/// <summary>
	/// Raises Changed only when moving the overlay changes its current guide target.
	/// </summary>
	private void UpdateOverlayPosition(Point point) {
		if (this.overlay == null)
			return;

		var previousDropInfo = this.DropInfo;
		this.overlay.UpdateDragPosition(this.ComputeDropPoint(this.overlay, point));
		if (this.DropInfo != previousDropInfo)
			this.RaiseChanged();
	}

	private static bool IsWorkspaceLayout(DockLayoutKind layoutKind)
		=> layoutKind == DockLayoutKind.Workspace || layoutKind == DockLayoutKind.MdiWorkspace;

	/// <summary>
	/// True only for a workspace or MDI workspace source in which attaching and docking are both
	/// disallowed.
	/// </summary>
	internal bool CanAutoHide() {
		if (!IsWorkspaceLayout(this.SourceDockHost.LayoutKind) || this.canAttach)
			return false;

		return !this.canDock;
	}

	private void ShowOverlay(Point point) {
		if (this.targetDockHost == null)
			return;

		this.ClearFeedback();
		// An inactive controller still builds the overlay, but at opacity 0, so RefreshFeedback
		// can fade it in later.
		this.overlay = new DockGuideOverlay(this.SourceDockHost, this.targetDockHost, this.GetDockedSize(), this.canDock, this.canAttach, this.canBecomeDocument) {
			Opacity = this.IsActive ? 1 : 0
		};
		this.UpdateFeedback(this.overlay);
		this.UpdateOverlayPosition(point);
	}

	private void RaiseChanged() {
		this.Changed?.Invoke(this, EventArgs.Empty);
	}

	internal DockHost? GetTargetDockHost() {
		return this.targetDockHost;
	}

	private void SetTargetDockHost(DockHost? dockHost) {
		if (this.targetDockHost == dockHost)
			return;

		this.targetDockHost = dockHost;
		this.OnTargetChanged();
	}

	private void InitializeCapabilities() {
		this.canAttach = true;
		this.canBecomeDocument = true;
		this.canDock = true;
		this.canDragToLinkedDockSites = true;
		var hasToolWindow = false;

		// A null node from the search is skipped rather than clearing any flag.
		var windows = NodeSearch.FindNodes<DockingWindow>(this.SourceDockHost, null).Select(match => match.GetNode());
		foreach (var window in windows) {
			if (window == null)
				continue;

			if (!window.CanAttachResolved)
				this.canAttach = false;
			if (!window.CanBecomeDocumentResolved)
				this.canBecomeDocument = false;
			if (!window.CanDockResolved)
				this.canDock = false;
			if (!window.CanDragToLinkedDockSitesResolved)
				this.canDragToLinkedDockSites = false;
			if (window is ToolWindow)
				hasToolWindow = true;
		}

		// Tool windows may target workspace hosts only when the dock site allows it.
		this.canDragToWorkspaceHosts = !hasToolWindow || this.DockSite.CanToolWindowsDragToFloatingDockHostsWithWorkspaces;
	}

	internal void RefreshFeedback() {
		// IsActive mirrors the inverse of IsDragging. When they already agree, nothing is raised
		// or animated.
		if (this.IsActive == !this.IsDragging)
			return;

		this.IsActive = !this.IsDragging;
		if (this.DropInfo != null)
			this.RaiseChanged();

		this.overlay?.AnimateOpacity(this.IsActive);
	}

	protected virtual void ClearFeedback() {
		this.overlay = null;
	}

	/// <summary>
	/// The same host as before only moves the overlay. A new host clears the old feedback. A host
	/// in another dock site, when linked sites are disallowed, is rejected. So is a workspace host
	/// without tool windows when workspace hosts are disallowed. A rejected host gives a null
	/// target and shows no overlay.
	/// </summary>
	public void UpdateDragPosition(Point point) {
		var dockHost = this.FindDockHostAt(point);
		var dropPoint = this.ResolveDockSitePoint(dockHost?.DockSite, point);
		if (this.GetTargetDockHost() == dockHost) {
			this.UpdateOverlayPosition(dropPoint);
			return;
		}

		this.ClearFeedback();
		if (dockHost != null) {
			if (!this.canDragToLinkedDockSites && this.SourceDockHost.DockSite != dockHost.DockSite) {
				this.SetTargetDockHost(null);
				return;
			}

			if (IsWorkspaceLayout(dockHost.LayoutKind) && !this.canDragToWorkspaceHosts && !dockHost.HasToolWindows()) {
				this.SetTargetDockHost(null);
				return;
			}
		}

		this.SetTargetDockHost(dockHost);
		this.ShowOverlay(dropPoint);
	}

	protected virtual void OnDragStarted() { }

	protected virtual void OnDragEnded() { }

	/// <summary>
	/// Each rounded coordinate is cast to int.
	/// </summary>
	protected static PixelPoint ToPixelPoint(Point point) {
		return new PixelPoint((int)point.X.Round(default), (int)point.Y.Round(default));
	}

	/// <summary>
	/// Sets the site's floating-drag flag and runs the OnDragStarted hook.
	/// </summary>
	public void EndDrag() {
		this.DockSite.IsFloatingWindowDragging = true;
		this.OnDragStarted();
	}

	public bool TryDrop(bool commit) {
		this.SourceDockHost.SetDragTarget(null);
		this.OnDragEnded();

		// Captured before ClearFeedback, because clearing the overlay makes DropInfo null.
		var dropInfo = this.DropInfo;
		this.ClearFeedback();
		// Docking needs a commit, an active controller, a target host and a guide target.
		// ApplyDockedSize runs first so the content docks at the previewed size.
		if (commit && this.IsActive && this.targetDockHost != null && dropInfo?.GetTarget() != null) {
			this.ApplyDockedSize(dropInfo);
			this.DockSite.DockingManager.DockWindowsToTarget(this.SourceDockHost, dropInfo.GetTarget(), dropInfo.GetDockSide());
		}

		return false;
	}

	private void OnIsDraggingChanged() {
		this.RefreshFeedback();
	}

	//
	// Properties
	//

	internal DockSite DockSite {
		get {
			return this.dockSite;
		}
	}

	internal DockHost SourceDockHost {
		get {
			return this.draggedDockHost;
		}
	}

	internal bool IsDragging {
		get {
			return this.isDragging;
		}
		set {
			if (this.isDragging == value)
				return;

			this.isDragging = value;
			// Posting defers RefreshFeedback to the UI thread, so IsActive changes after this
			// setter returns.
			Dispatcher.UIThread.Post(this.OnIsDraggingChanged);
		}
	}

	internal bool IsSuppressed {
		get {
			return this.isSuppressed;
		}
		set {
			this.isSuppressed = value;
		}
	}

	public bool IsActive { get; private set; }

	/// <summary>
	/// Null whenever no overlay exists.
	/// </summary>
	public DockGuideTarget? DropInfo {
		get {
			return this.overlay?.CurrentGuideTarget;
		}
	}
}
