using System.Collections.Specialized;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents an MDI host that shows documents as child windows, which move, resize, minimize and maximize.
/// </summary>
[TemplatePart("PART_ItemsControl", typeof(StandardMdiItemsControl))]
public class StandardMdiHost : TemplatedControl, DockNode, DockablePanel, DockTarget, IWindowNode, IPanelNode, DockContainer {

	/// <summary>Identifies the <see cref="AreMaximizedWindowFramesVisible"/> property.</summary>
	public static readonly StyledProperty<bool> AreMaximizedWindowFramesVisibleProperty = AvaloniaProperty.Register<StandardMdiHost, bool>(nameof(AreMaximizedWindowFramesVisible));

	/// <summary>Identifies the <see cref="IsActive"/> property.</summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<StandardMdiHost, bool>(nameof(IsActive));

	/// <summary>
	/// The distance between the places of cascaded windows.
	/// </summary>
	private const double CascadeOffset = 24;

	private readonly DockingWindowCollection windows = new DockingWindowCollection();
	private readonly List<DockingWindow> zOrder = new List<DockingWindow>();
	private StandardMdiItemsControl? itemsControl;

	/// <summary>
	/// Initializes a new instance of the <see cref="StandardMdiHost"/> class.
	/// </summary>
	public StandardMdiHost() {
		this.windows.CollectionChanged += this.OnWindowsCollectionChanged;
	}

	/// <summary>Gets or sets a value indicating whether maximized windows keep their frames.</summary>
	public bool AreMaximizedWindowFramesVisible { get => GetValue(AreMaximizedWindowFramesVisibleProperty); set => SetValue(AreMaximizedWindowFramesVisibleProperty, value); }

	/// <summary>Gets or sets the <see cref="Docking.DockHost"/> that shows the MDI host.</summary>
	public DockHost? DockHost { get; set; }

	/// <summary>Gets the <see cref="Docking.DockSite"/> of the MDI host.</summary>
	public DockSite? DockSite => this.DockHost?.DockSite;

	/// <summary>Gets or sets a value indicating whether the MDI host holds the active window.</summary>
	public bool IsActive { get => GetValue(IsActiveProperty); set => SetValue(IsActiveProperty, value); }

	/// <summary>Gets the window in front.</summary>
	public DockingWindow? PrimaryWindow => this.zOrder.LastOrDefault();

	/// <summary>Gets the windows of the MDI host.</summary>
	public IEnumerable<DockingWindow> Windows => this.windows;

	/// <summary>
	/// Returns the stacking order of a window: the window in front has the highest.
	/// </summary>
	/// <param name="window">The window.</param>
	/// <returns>The stacking order.</returns>
	internal int GetChildZIndex(DockingWindow window) => this.zOrder.IndexOf(window);

	/// <summary>
	/// Brings a window to the front.
	/// </summary>
	/// <param name="window">The window.</param>
	internal void BringToFront(DockingWindow window) {
		if (!this.zOrder.Remove(window))
			return;

		this.zOrder.Add(window);
		foreach (var item in this.zOrder) {
			item.SetCurrentValue(DockingWindow.IsSelectedProperty, item == window);
			if (this.itemsControl?.ContainerFromItem(item) is Control container)
				container.ZIndex = this.GetChildZIndex(item);
		}
	}

	/// <summary>
	/// Called when the windows change.
	/// </summary>
	private void OnWindowsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		if (e.OldItems is not null) {
			foreach (var window in e.OldItems.OfType<DockingWindow>()) {
				this.zOrder.Remove(window);
				if (window.ParentDockContainer == this)
					window.SetParentDockContainer(null);
			}
		}
		if (e.NewItems is not null) {
			foreach (var window in e.NewItems.OfType<DockingWindow>()) {
				if ((window.ParentDockContainer is { } oldContainer) && (oldContainer != this))
					oldContainer.RemoveWindow(window);
				window.SetParentDockContainer(this);
				this.zOrder.Add(window);
			}
		}
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.itemsControl is not null)
			this.itemsControl.ItemsSource = null;
		this.itemsControl = e.NameScope.Find<StandardMdiItemsControl>("PART_ItemsControl");
		if (this.itemsControl is not null)
			this.itemsControl.ItemsSource = this.windows;
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new StandardMdiHostAutomationPeer(this);

	#region IWindowNode, IPanelNode and DockContainer

	/// <inheritdoc/>
	void IWindowNode.AddRange(IEnumerable<DockingWindow> windows) {
		foreach (var window in windows)
			((IWindowNode)this).RestoreToDefaultLocation(window);
	}

	/// <inheritdoc/>
	void IWindowNode.BringToFront(DockingWindow window) => this.BringToFront(window);

	/// <inheritdoc/>
	IWindowNode IWindowNode.CloneForFloatingDockHost() => new StandardMdiHost { AreMaximizedWindowFramesVisible = this.AreMaximizedWindowFramesVisible };

	/// <inheritdoc/>
	void IWindowNode.NotifyDockHostInvalidated() => this.InvalidateMeasure();

	/// <inheritdoc/>
	void IWindowNode.Remove(DockingWindow window, bool leaveBreadcrumb) => this.windows.Remove(window);

	/// <inheritdoc/>
	bool IWindowNode.RestoreToDefaultLocation(DockingWindow window) {
		if (window is null)
			return false;

		// A window without bounds is cascaded from the last one
		if (window.StandardMdiBounds == default) {
			var offset = (this.windows.Count * CascadeOffset) % (CascadeOffset * 10);
			var size = window.ContainerDockedSize;
			window.StandardMdiBounds = new Rect(offset, offset, Math.Max(150, size.Width), Math.Max(100, size.Height));
		}
		this.windows.Add(window);
		this.BringToFront(window);
		return true;
	}

	/// <inheritdoc/>
	IWindowNode? IPanelNode.MdiHost => this;

	/// <inheritdoc/>
	bool DockContainer.RemoveWindow(DockingWindow window) => this.windows.Remove(window);

	#endregion

	#region DockNode, DockablePanel and DockTarget

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => this.windows.Cast<DockNode>().ToArray();

	/// <inheritdoc/>
	Size DockablePanel.DockedSize { get; set; } = new Size(400, 300);

	/// <inheritdoc/>
	Size DockablePanel.MinSize => default;

	/// <inheritdoc/>
	Size DockablePanel.MaxSize => new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <inheritdoc/>
	bool DockablePanel.ContainsDockingWindows => this.windows.Count > 0;

	/// <inheritdoc/>
	bool DockablePanel.ContainsWorkspace => false;

	/// <inheritdoc/>
	bool DockTarget.HasDockGuides => true;

	/// <inheritdoc/>
	bool DockTarget.RequiresReverseOrderInsertion => false;

	/// <inheritdoc/>
	DockingWindowState DockTarget.GetState(Dock? side) => side.HasValue ? DockingWindowState.Docked : DockingWindowState.Document;

	/// <inheritdoc/>
	bool DockTarget.SupportsAttach(DockHost source) => source.GetDraggedWindows().All(x => x.CanBecomeDocumentResolved);

	/// <inheritdoc/>
	bool DockTarget.SupportsInnerSideDock(DockHost source) => source.GetDraggedWindows().All(x => (x is ToolWindow) && x.CanDockResolved);

	/// <inheritdoc/>
	bool DockTarget.SupportsOuterSideDock(DockHost source) => false;

	#endregion

}
