using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the panel that lays out the tabs of an <see cref="AdvancedTabControl"/>: pinned tabs first, then normal
/// tabs, then preview tabs, shrinking them when they don't fit and the control asks for it, and following a tab that is
/// dragged.
/// </summary>
public class AdvancedTabPanel : AnimatedPanelBase, IOrientedElement {

	/// <summary>Identifies the <see cref="Orientation"/> property.</summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<AdvancedTabPanel, Orientation>(nameof(Orientation));

	private readonly Dictionary<AdvancedTabItem, double> extents = new Dictionary<AdvancedTabItem, double>();
	private readonly Dictionary<TabLayoutKind, Tuple<double, double>> ranges = new Dictionary<TabLayoutKind, Tuple<double, double>>();
	private AdvancedTabControl? owner;

	/// <summary>
	/// Initializes static members of the <see cref="AdvancedTabPanel"/> class.
	/// </summary>
	static AdvancedTabPanel() {
		AffectsMeasure<AdvancedTabPanel>(OrientationProperty);
	}

	/// <summary>
	/// Gets or sets the orientation in which the tabs are laid out.
	/// </summary>
	public Orientation Orientation { get => GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

	/// <summary>
	/// Returns the visible tabs in the order they are shown.
	/// </summary>
	/// <param name="kind">The kind of the tabs to return; otherwise, <see langword="null"/> for all.</param>
	/// <returns>The tabs.</returns>
	internal IEnumerable<AdvancedTabItem> GetTabItemElements(TabLayoutKind? kind)
		=> this.Children.OfType<AdvancedTabItem>()
			.Where(x => x.IsVisible && (!kind.HasValue || (x.LayoutKind == kind.Value)))
			.OrderBy(x => GetKindOrder(x.LayoutKind))
			.ThenBy(x => x.DragSortOrder)
			.ToArray();

	/// <summary>
	/// Returns the extent that the tabs of a kind take along the panel.
	/// </summary>
	/// <param name="kind">The kind.</param>
	/// <returns>The start and end of the tabs of the kind.</returns>
	internal Tuple<double, double> GetKindRange(TabLayoutKind kind)
		=> this.ranges.TryGetValue(kind, out var range) ? range : Tuple.Create(0d, this.GetSizeExtent(this.Bounds.Size));

	/// <summary>
	/// Returns the position of a kind of tabs in the panel.
	/// </summary>
	private static int GetKindOrder(TabLayoutKind kind) => kind switch {
		TabLayoutKind.Pinned => 0,
		TabLayoutKind.Normal => 1,
		_ => 2,
	};

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize) {
		var owner = this.owner;
		var minExtent = owner?.MinTabExtent ?? 30;
		var maxExtent = Math.Max(minExtent, owner?.MaxTabExtent ?? 260);
		var spacing = owner?.TabSpacing ?? 0;
		var behavior = owner?.TabOverflowBehavior ?? TabOverflowBehavior.Shrink;
		var availableExtent = this.GetSizeExtent(availableSize);
		var availableAscent = this.GetSizeAscent(availableSize);

		// The tabs keep the order of their items while none is dragged
		if (owner?.TabDragController is null) {
			foreach (var group in this.Children.OfType<AdvancedTabItem>().GroupBy(x => x.LayoutKind)) {
				var order = 0;
				foreach (var tab in group.OrderBy(x => owner?.IndexFromContainer(x) ?? 0))
					tab.DragSortOrder = order++;
			}
		}

		this.extents.Clear();
		var tabs = this.GetTabItemElements(null).ToArray();
		var infinite = this.CreateSize(double.PositiveInfinity, availableAscent);
		var total = Math.Max(0, tabs.Length - 1) * spacing;
		foreach (var tab in tabs) {
			tab.Measure(infinite);
			var extent = Math.Max(minExtent, Math.Min(maxExtent, this.GetSizeExtent(tab.DesiredSize)));
			this.extents[tab] = extent;
			total += extent;
		}

		// Shrinking takes the excess from the tabs that are not pinned, in proportion to what each can give
		if (((behavior == TabOverflowBehavior.Shrink) || (behavior == TabOverflowBehavior.ShrinkWithMenu)) && !double.IsInfinity(availableExtent) && (total > availableExtent)) {
			var shrinkable = tabs.Where(x => x.LayoutKind != TabLayoutKind.Pinned).Sum(x => this.extents[x] - minExtent);
			if (shrinkable > 0) {
				var excess = Math.Min(shrinkable, total - availableExtent);
				foreach (var tab in tabs.Where(x => x.LayoutKind != TabLayoutKind.Pinned))
					this.extents[tab] -= (this.extents[tab] - minExtent) / shrinkable * excess;
				total -= excess;
			}
		}

		var ascent = 0d;
		foreach (var tab in tabs) {
			tab.Measure(this.CreateSize(this.extents[tab], availableAscent));
			ascent = Math.Max(ascent, this.GetSizeAscent(tab.DesiredSize));
		}
		foreach (var child in this.Children.Where(x => x is not AdvancedTabItem))
			child.Measure(availableSize);

		return this.CreateSize(double.IsInfinity(availableExtent) ? total : Math.Min(total, availableExtent), ascent);
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		var owner = this.owner;
		var spacing = owner?.TabSpacing ?? 0;
		var ascent = this.GetSizeAscent(finalSize);
		var draggedTab = owner?.TabDragController?.DetachedTab;
		var offset = 0d;

		this.ranges.Clear();
		foreach (var tab in this.GetTabItemElements(null)) {
			var extent = this.extents.TryGetValue(tab, out var value) ? value : this.GetSizeExtent(tab.DesiredSize);
			var range = this.ranges.TryGetValue(tab.LayoutKind, out var kindRange) ? kindRange : Tuple.Create(offset, offset);
			this.ranges[tab.LayoutKind] = Tuple.Create(range.Item1, offset + extent);

			// The dragged tab follows the pointer, and the others slide to their places
			if (tab == draggedTab)
				this.ArrangeChildWithAnimation(tab, this.CreateRect(owner!.TabDragController!.GetDragOffset(), 0, extent, ascent), false);
			else
				this.ArrangeChildWithAnimation(tab, this.CreateRect(offset, 0, extent, ascent));
			offset += extent + spacing;
		}
		foreach (var child in this.Children.Where(x => x is not AdvancedTabItem))
			child.Arrange(new Rect(finalSize));

		// The presenter that scrolls the tabs learns their full extent
		if (this.FindAncestorOfType<ScrollableOverflowPresenter>() is { } presenter)
			presenter.ChildExtent = Math.Max(0, offset - spacing);
		return finalSize;
	}

	/// <inheritdoc/>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);

		// The panel registers itself with the tab control that shows it
		this.owner = this.FindAncestorOfType<AdvancedTabControl>();
		if (this.owner is not null)
			this.owner.TabPanel = this;
	}

	/// <inheritdoc/>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnDetachedFromVisualTree(e);

		if ((this.owner is not null) && (this.owner.TabPanel == this))
			this.owner.TabPanel = null;
		this.owner = null;
	}

}
