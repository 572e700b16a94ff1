using System.Collections.Specialized;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Metadata;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a container that lays out its children side by side or one above another, with splitters between them.
/// </summary>
[TemplatePart("PART_SplitContainerPanel", typeof(SplitContainerPanel))]
public class SplitContainer : TemplatedControl, DockNode, DockablePanel {

	/// <summary>Identifies the <see cref="Orientation"/> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<SplitContainer, Orientation>(nameof(Orientation));

	/// <summary>
	/// Identifies the attached property that refers a child to the split container that holds it.
	/// </summary>
	private static readonly AttachedProperty<SplitContainer?> ParentSplitContainerProperty = AvaloniaProperty.RegisterAttached<SplitContainer, Control, SplitContainer?>("ParentSplitContainer");

	private Size? dockedSize;
	private SplitContainerPanel? dockingContainerHost;
	private bool isChangingChildren;

	/// <summary>
	/// Initializes a new instance of the <see cref="SplitContainer"/> class.
	/// </summary>
	public SplitContainer() {
		this.Children.CollectionChanged += this.OnChildrenCollectionChanged;
	}

	#region Properties

	/// <summary>
	/// Gets the children of the split container.
	/// </summary>
	[Content]
	public DeferrableObservableCollection<Control> Children { get; } = new DeferrableObservableCollection<Control>();

	/// <summary>
	/// Gets the <see cref="Docking.DockHost"/> that shows the split container.
	/// </summary>
	public DockHost? DockHost { get; internal set; }

	/// <summary>
	/// Gets the panel that lays out the children.
	/// </summary>
	internal SplitContainerPanel? DockingContainerHost => this.dockingContainerHost;

	/// <summary>
	/// Gets the <see cref="Docking.DockSite"/> of the split container.
	/// </summary>
	public DockSite? DockSite => this.DockHost?.DockSite ?? this.FindLogicalAncestorOfType<DockSite>();

	/// <summary>
	/// Gets or sets the size of the split container when docked.
	/// </summary>
	public Size DockedSize {
		get {
			if (this.dockedSize.HasValue)
				return this.dockedSize.Value;

			// Until it is set, the size is the one that the children ask for
			var extent = 0d;
			var ascent = 0d;
			foreach (var panel in this.Children.OfType<DockablePanel>().Where(x => x.ContainsDockingWindows || x.ContainsWorkspace)) {
				var size = panel.DockedSize;
				extent += (this.Orientation == Orientation.Horizontal) ? size.Width : size.Height;
				ascent = Math.Max(ascent, (this.Orientation == Orientation.Horizontal) ? size.Height : size.Width);
			}
			return (this.Orientation == Orientation.Horizontal) ? new Size(extent, ascent) : new Size(ascent, extent);
		}
		set => this.dockedSize = value;
	}

	/// <summary>
	/// Gets the maximum size of the split container.
	/// </summary>
	public Size MaxSize => this.dockingContainerHost?.GetMaximumSize() ?? new Size(double.PositiveInfinity, double.PositiveInfinity);

	/// <summary>
	/// Gets the minimum size of the split container.
	/// </summary>
	public Size MinSize => this.dockingContainerHost?.GetMinimumSize() ?? default;

	/// <summary>
	/// Gets or sets the orientation in which the children are laid out.
	/// </summary>
	public Orientation Orientation { get => GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

	#endregion

	#region Methods

	/// <summary>
	/// Returns whether the split container can hold tool windows, which it can unless it is inside an MDI host.
	/// </summary>
	/// <returns><see langword="true"/> if it can; otherwise, <see langword="false"/>.</returns>
	internal bool CanHostToolWindows() {
		for (var control = GetParentControl(this); control is not null; control = GetParentControl(control)) {
			if (control is TabbedMdiHost)
				return false;
			if (control is DockHost)
				break;
		}
		return true;
	}

	/// <summary>
	/// Returns the split container that holds a control, with the child of the split container that contains the control;
	/// the search stays within the control's dock host, and within its tabbed MDI host for a document container.
	/// </summary>
	/// <param name="control">The control.</param>
	/// <returns>The split container and its child; otherwise, <see langword="null"/> when no split container holds the control.</returns>
	internal static Tuple<SplitContainer, Control>? FindParentSplitContainer(Control? control) {
		for (var child = control; child is not null; child = GetParentControl(child)) {
			if (child.GetValue(ParentSplitContainerProperty) is { } splitContainer)
				return Tuple.Create(splitContainer, child);
			if ((child is DockHost) || (child is TabbedMdiHost))
				break;
		}
		return null;
	}

	/// <summary>
	/// Returns the parent of a control in the layout: its split container, or else its logical parent.
	/// </summary>
	/// <param name="control">The control.</param>
	/// <returns>The parent, if any.</returns>
	private static Control? GetParentControl(Control control)
		=> control.GetValue(ParentSplitContainerProperty) ?? (control.Parent as Control);

	/// <summary>
	/// Inserts a child at the specified index.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <param name="child">The child.</param>
	internal void InsertChild(int index, Control child) {
		index = Math.Max(0, Math.Min(this.Children.Count, index));
		this.Children.Insert(index, child);
	}

	/// <summary>
	/// Replaces the child at the specified index.
	/// </summary>
	/// <param name="index">The index.</param>
	/// <param name="child">The new child.</param>
	internal void ReplaceChild(int index, Control child) {
		if ((index < 0) || (index >= this.Children.Count))
			return;

		// The new child takes the slot of the old one
		if ((child is DockablePanel newPanel) && (this.Children[index] is DockablePanel oldPanel))
			newPanel.DockedSize = oldPanel.DockedSize;
		try {
			this.SetIsChangingChildren(true);
			this.Children.RemoveAt(index);
		}
		finally {
			this.SetIsChangingChildren(false);
		}
		this.Children.Insert(index, child);
	}

	/// <summary>
	/// Sets whether the children are being moved, during which removing a child doesn't ask the layout to be cleaned up.
	/// </summary>
	/// <param name="value">A value indicating whether the children are being moved.</param>
	internal void SetIsChangingChildren(bool value) => this.isChangingChildren = value;

	/// <summary>
	/// Returns where a control is among the children that the split container lays out.
	/// </summary>
	/// <param name="element">The control, or a control inside one of the children.</param>
	/// <returns>The index of the child that holds the control, the number of laid out children, and the laid out children before and after it.</returns>
	internal Tuple<int, int, DockablePanel, DockablePanel> GetDockedChildInfo(Control element) {
		var info = FindParentSplitContainer(element);
		var child = ((info is not null) && (info.Item1 == this)) ? info.Item2 : element;
		var docked = this.Children.Where(x => (x is DockablePanel panel) && (panel.ContainsDockingWindows || panel.ContainsWorkspace)).ToList();
		var index = docked.IndexOf(child);
		var previous = (index > 0) ? docked[index - 1] as DockablePanel : null;
		var next = ((index != -1) && (index < docked.Count - 1)) ? docked[index + 1] as DockablePanel : null;
		return Tuple.Create(index, docked.Count, previous!, next!);
	}

	/// <summary>
	/// Called when the children change: the panel follows them, and each child refers back to this split container.
	/// </summary>
	private void OnChildrenCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		if (e.OldItems is not null) {
			foreach (var child in e.OldItems.OfType<Control>()) {
				if (child.GetValue(ParentSplitContainerProperty) == this)
					child.ClearValue(ParentSplitContainerProperty);
			}
		}
		if (e.NewItems is not null) {
			foreach (var child in e.NewItems.OfType<Control>()) {
				child.SetValue(ParentSplitContainerProperty, this);
			}
		}

		var panel = this.dockingContainerHost;
		if (panel is not null) {
			switch (e.Action) {
				case NotifyCollectionChangedAction.Add when e.NewItems is not null:
					for (var index = 0; index < e.NewItems.Count; index++)
						panel.SlotElements.Insert(e.NewStartingIndex + index, (Control)e.NewItems[index]!);
					break;
				case NotifyCollectionChangedAction.Remove when e.OldItems is not null:
					foreach (var child in e.OldItems.OfType<Control>())
						panel.SlotElements.Remove(child);
					break;
				default:
					panel.SlotElements.Clear();
					panel.SlotElements.AddRange(this.Children);
					break;
			}
		}

		// Removing a child outside of a docking operation asks the dock host for a layout pass
		if ((e.OldItems is not null) && !this.isChangingChildren)
			this.DockHost?.SetIsLayoutPending(true);
	}

	#endregion

	#region Overrides

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		this.dockingContainerHost?.SlotElements.Clear();
		this.dockingContainerHost = e.NameScope.Find<SplitContainerPanel>("PART_SplitContainerPanel");
		if (this.dockingContainerHost is not null) {
			this.dockingContainerHost.Orientation = this.Orientation;
			this.dockingContainerHost.SlotElements.AddRange(this.Children);
		}
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new SplitContainerAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if ((change.Property == OrientationProperty) && (this.dockingContainerHost is not null))
			this.dockingContainerHost.Orientation = change.GetNewValue<Orientation>();
	}

	#endregion

	#region DockNode and DockablePanel

	/// <inheritdoc/>
	IEnumerable<DockNode> DockNode.ChildNodes => this.Children.OfType<DockNode>().ToArray();

	/// <inheritdoc/>
	bool DockablePanel.ContainsDockingWindows => this.Children.OfType<DockablePanel>().Any(x => x.ContainsDockingWindows);

	/// <inheritdoc/>
	bool DockablePanel.ContainsWorkspace => this.Children.OfType<DockablePanel>().Any(x => x.ContainsWorkspace);

	#endregion

}
