namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using global::Avalonia;
using global::Avalonia.Collections;
using global::Avalonia.Controls;
using global::Avalonia.Layout;
using global::Avalonia.VisualTree;

/// <summary>
/// Arranges child controls via a horizontal stack panel.
/// </summary>
[ToolboxItem(false)]
public class RibbonTabHeaderItemsControlPanel : Panel, IOrientedElement {
	Orientation IOrientedElement.Orientation => Orientation.Horizontal;
	private RibbonTabHeaderItemsControl? TemplatedParentTabHeaderItemsControl => this.TemplatedParent as RibbonTabHeaderItemsControl;

	/// <summary>
	/// Updates the separator opacity and content truncation state of each <see cref="RibbonTabHeader" />.
	/// </summary>
	/// <param name="tabHeaders">The tab header list.</param>
	/// <param name="actualWidth">The actual width used by the tab headers.</param>
	private static void UpdateTabHeaders(TabHeaderList tabHeaders, double actualWidth) {
		// The ratio runs from 0 at natural width to 1 at minimum width. For example, Sum 300,
		// MinSum 200 and actualWidth 250 give 0.5.
		var compressRatio = tabHeaders.GetCompressRatio(actualWidth);
		foreach (var tabHeaderItemInfo in tabHeaders) {
			tabHeaderItemInfo.TabHeader.SeparatorOpacity = compressRatio;
			// A header counts as truncated once it was measured narrower than its width at minimum
			// padding, meaning padding alone could not absorb the shrink.
			tabHeaderItemInfo.TabHeader.IsContentTruncated = tabHeaderItemInfo.TabHeader.DesiredSize.Width < tabHeaderItemInfo.CompactWidth;
		}
	}

	/// <summary>
	/// Arranges content.
	/// </summary>
	/// <param name="finalSize">The size that this element should use to arrange its child elements.</param>
	/// <returns>The size needed to arrange child elements.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		var x = 0.0;
		foreach (var child in this.Children) {
			if (child.IsVisible) {
				// Position and size child
				var childSize = child.DesiredSize;
				// The height is at least the child's own desired height, so a child taller than
				// the panel is not squashed.
				child.Arrange(new Rect(x, 0, childSize.Width, Math.Max(finalSize.Height, childSize.Height)));
				x += childSize.Width;
			}
		}

		// The ancestor presenter receives the full content extent, which can exceed finalSize, so
		// it can decide on scrolling.
		var scrollViewer = this.FindAncestorOfType<ScrollableOverflowPresenter>();
		if (scrollViewer is not null)
			scrollViewer.ChildExtent = x;

		this.TemplatedParentTabHeaderItemsControl?.ArrangeSelectionElement(false);

		return finalSize;
	}

	/// <summary>
	/// Measures content.
	/// </summary>
	/// <param name="availableSize">Available size that the parent can give the child.</param>
	/// <returns>The size needed to measure child elements.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		var totalWidth = 0.0;
		var maxHeight = 0.0;
		var otherWidth = 0.0;
		// Infinite width lets every child report its natural width before any compression is
		// applied.
		var measureSize = new Size(double.PositiveInfinity, availableSize.Height);
		var tabHeaders = new TabHeaderList();

		// Measure children
		foreach (var child in this.Children) {
			if (!child.IsVisible)
				continue;

			if (child is RibbonTabHeader tabHeader) {
				// The entry constructor measures the header itself, so DesiredSize is current by
				// the next statement.
				tabHeaders.Add(new TabHeaderEntry(tabHeader, measureSize));
			}
			else {
				child.Measure(measureSize);
				otherWidth += child.DesiredSize.Width;
			}

			totalWidth += child.DesiredSize.Width;
			maxHeight = Math.Max(maxHeight, child.DesiredSize.Height);
		}

		// Compress the tab headers if they don't fit
		if (!double.IsPositiveInfinity(availableSize.Width) && totalWidth > availableSize.Width) {
			// Non-tab children keep their widths and the tab headers share what remains, clamped
			// at zero.
			var tabConstraint = new Size(Math.Max(0, availableSize.Width - otherWidth), availableSize.Height);
			if (tabHeaders.MeasureTabHeaderList(tabConstraint, out var tabWidth))
				totalWidth = otherWidth + tabWidth;
		}

		// If no compression pass ran, this is the natural tab width and the ratio comes out as 0.
		UpdateTabHeaders(tabHeaders, totalWidth - otherWidth);

		return new Size(totalWidth, maxHeight);
	}

	private class TabHeaderList : List<TabHeaderEntry> {
		/// <summary>
		/// Gets the unmodified, original total width of all <see cref="RibbonTabHeader" />s.
		/// </summary>
		[SuppressMessage("Naming", "CA1720:Identifiers should not contain type names", Justification = "By design")]
		public double Sum => Enumerable.Sum(this, t => t.OriginalWidth);

		/// <summary>
		/// Gets the total width of all <see cref="RibbonTabHeader" />s when using their minimum padding.
		/// </summary>
		[SuppressMessage("Naming", "CA1720:Identifiers should not contain type names", Justification = "By design")]
		public double CompactSum => Enumerable.Sum(this, t => t.CompactWidth);

		/// <summary>
		/// Gets the minimum total width of all <see cref="RibbonTabHeader" />s.
		/// </summary>
		[SuppressMessage("Naming", "CA1720:Identifiers should not contain type names", Justification = "By design")]
		public double MinSum => Enumerable.Sum(this, t => t.MinWidth);

		/// <summary>
		/// Returns a value indicating how far the specified <paramref name="actualWidth" />
		/// compresses from <see cref="Sum" /> to <see cref="MinSum" />.
		/// </summary>
		/// <param name="actualWidth">The actual width available.</param>
		/// <returns>The percentage, from 0.0 to 1.0, the internal width should compress to.</returns>
		public double GetCompressRatio(double actualWidth) {
			actualWidth = Math.Max(0, actualWidth);

			var tabMax = this.Sum;
			var tabMin = this.MinSum;

				if (tabMax > tabMin) {
					if (actualWidth < tabMax) {
						// Clamping keeps the result between 0 and 1 even when actualWidth drops
						// below MinSum.
						return Math.Max(0, Math.Min(1, (tabMax - actualWidth) / (tabMax - tabMin)));
					}
				}

			return 0;
		}

		/// <summary>
		/// Calculates each tab <see cref="RibbonTabHeader" />'s desired size based on the specified width.
		/// </summary>
		/// <param name="constraint">The size to measure.</param>
		/// <param name="actualWidth">An output parameter that will contain the actual width used by the measured tab headers.</param>
		/// <returns>A <see cref="bool" /> indicating a measure pass was performed.</returns>
		public bool MeasureTabHeaderList(Size constraint, out double actualWidth) {
			actualWidth = 0;
			if (this.Count <= 0)
				return false;

			// Determine the width that must be removed when all tab headers use their minimum padding
			var excessWidth = this.CompactSum - constraint.Width;
			if (excessWidth > 0) {
				// Check for single-tab layout
				if (this.Count <= 1) {
					// Measure only this RibbonTabHeader
					var checkActualWidth = Math.Max(constraint.Width, this[0].TabHeader.MinWidth);
					actualWidth += this[0].TabHeader.MeasureWithHorizontalPadding(new Size(checkActualWidth, constraint.Height), this[0].MinPaddingExtent).Width;
					return true;
				}

				// Repeatedly shrink the widest tab header until the excess width is consumed
				var comparer = new TabHeaderEntryComparer();
				while (excessWidth > 0) {
					// The list is re-sorted on each step because shrinking changes which header is
					// widest. The comparer orders by descending CurrentWidth.
					this.Sort(comparer);
					// Shrinking stops when the widest header is already at its minimum; any excess
					// still left is not removed.
					if (this[0].CurrentWidth == this[0].MinWidth)
						break;

					// Each step cuts the widest header down to the next widest, and by at least 1
					// so that equal widths still progress. For example, widths 120 and 100 with
					// excess 30 give one cut of 20, then cuts of 1.
					var reduction = Math.Min(excessWidth, Math.Max(1, this[0].CurrentWidth - this[1].CurrentWidth));
					this[0].CurrentWidth -= reduction;
					excessWidth -= reduction;
				}

				foreach (var tabHeaderItemInfo in this)
					actualWidth += tabHeaderItemInfo.TabHeader.MeasureWithHorizontalPadding(new Size(tabHeaderItemInfo.CurrentWidth, constraint.Height), tabHeaderItemInfo.MinPaddingExtent).Width;

				return true;
			}

			// The tab headers fit with minimum padding, so evenly reduce padding until they fit
			var availableWidth = this.Sum - constraint.Width;
			if (availableWidth <= 0)
				return false;

			// Rounding up spreads the reduction evenly with the last headers taking less. For
			// example, 50 over 3 headers gives 17, 17, 16.
			var maxIncrement = Math.Ceiling(availableWidth / this.Count);

			foreach (var tabHeaderItemInfo in this) {
				var decrement = Math.Min(availableWidth, maxIncrement);
				availableWidth = Math.Max(0, availableWidth - decrement);
				var thisConstraint = new Size(Math.Max(0, tabHeaderItemInfo.OriginalWidth - decrement), constraint.Height);
				// Padding drops by half the decrement because the padding extent applies on both
				// sides.
				actualWidth += tabHeaderItemInfo.TabHeader.MeasureWithHorizontalPadding(thisConstraint, Math.Max(0, tabHeaderItemInfo.MaxPaddingExtent - decrement / 2)).Width;
			}
			return true;
		}
	}

	private class TabHeaderEntry {

		public TabHeaderEntry(RibbonTabHeader tabHeader, Size constraint) {
			this.TabHeader = tabHeader ?? throw new ArgumentNullException(nameof(tabHeader));

			// Measure so that we have proper DesiredSize
			tabHeader.MeasureWithHorizontalPadding(constraint, this.MaxPaddingExtent);
			this.OriginalWidth = tabHeader.DesiredSize.Width;

			// Calculate the width when using minimum padding
			var paddingExtentDifference = Math.Max(0, this.MaxPaddingExtent - this.MinPaddingExtent);
			// The padding difference is doubled because it applies to the left and right sides.
			// For example, OriginalWidth 80 with extents 10 and 4 gives 68, but never less than
			// MinWidth.
			this.CompactWidth = Math.Max(tabHeader.MinWidth, this.OriginalWidth - 2 * paddingExtentDifference);
			this.CurrentWidth = this.CompactWidth;
			this.MinWidth = tabHeader.MinWidth;
		}

		/// <summary>
		/// The maximum extent is kept at least 3 above the minimum, so there is always some padding
		/// to reclaim.
		/// </summary>
		public double MaxPaddingExtent => Math.Max(this.MinPaddingExtent + 3, this.TabHeader.MaxPaddingExtent);
		/// <summary>
		/// The minimum padding extent is never below 4, whatever the header specifies.
		/// </summary>
		public double MinPaddingExtent => Math.Max(4, this.TabHeader.MinPaddingExtent);

		public double OriginalWidth { get; private set; }

		public double CompactWidth { get; private set; }

		public double CurrentWidth { get; set; }

		public double MinWidth { get; private set; }

		public RibbonTabHeader TabHeader { get; private set; }
	}

	private class TabHeaderEntryComparer : IComparer<TabHeaderEntry> {

		/// <summary>
		/// Returns a <see cref="int" /> that represents the relative compared width of two <see cref="RibbonTabHeader" />s.
		/// </summary>
		/// <param name="x">The first <see cref="RibbonTabHeader" />.</param>
		/// <param name="y">The second <see cref="RibbonTabHeader" />.</param>
		/// <returns>The compared value.</returns>
		public int Compare(TabHeaderEntry? x, TabHeaderEntry? y) {
			if (x != null) {
				if (y != null)
					return -1 * x.CurrentWidth.CompareTo(y.CurrentWidth);
				return 0;
			}
			if (y != null)
				return 1;
			return -1;
		}
	}
}
