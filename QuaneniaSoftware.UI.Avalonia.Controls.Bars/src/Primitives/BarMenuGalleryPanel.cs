/*
 * Lays out gallery items either as a vertical stack or as a grid of equal-sized cells mixed with
 * full-width menu-style rows, and draws thin separators between groups. MeasureOverride and
 * ArrangeOverride both choose the single-column path when the gallery's MaxColumnCount is 1.
 * Measure stores the largest cell size in maxItem, and the multi-column arrange uses it for every
 * grid slot, so arrange depends on a prior measure. Arrange records separator offsets that Render
 * later draws. Spacing, padding, column limits and appearance flags are read from the nearest
 * BarMenuGallery ancestor on each use, with defaults when there is none.
 */
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a panel that arranges the items of a <see cref="BarMenuGallery"/>.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class BarMenuGalleryPanel : Panel, IRenderingControl {

	/// <summary>
	/// Cell size: the widest and tallest rounded item size found by the last measure pass.
	/// ArrangeMultiColumn sizes every grid slot with it.
	/// </summary>
	private Size                maxItem;
	/// <summary>
	/// Y offsets of separator lines, rebuilt by each arrange pass. Null means there are no
	/// separators, and Render then draws nothing.
	/// </summary>
	private List<double>?       itemSeparatorPositions;


	/// <summary>
	/// Renders the separators between item groups.
	/// </summary>
	/// <param name="context">The context to draw into.</param>
	void IRenderingControl.Render(DrawingContext context) {
		if (itemSeparatorPositions is null)
			return;

		// Separators use the gallery's border brush, so nothing is drawn outside a gallery or
		// without a brush.
		var borderBrush = this.GetMenuGallery()?.BorderBrush;
		if (borderBrush is null)
			return;

		// Each separator is a 1-pixel-high bar across the full panel width at the recorded offset.
		foreach (var componentsViewRolloverEndedPosition in itemSeparatorPositions)
			context.DrawRectangle(borderBrush, null, new Rect(0, componentsViewRolloverEndedPosition, Bounds.Width, 1));
	}

	private Size ArrangeMultiColumn(Size finalSize) {
		var itemSpacing = this.ItemSpacing;

		var padding = this.GetLayoutSlotPadding(itemSpacing);

		var items = this.Children.Where(static c => c.IsVisible).ToArray();
		// When the first visible item is menu-style, it starts at y = 0 with no top padding,
		// matching the measure pass, which also drops padding.Top in that case.
		var hasFirst = this.IsMenuItem(GetLayoutBehavior(items.FirstOrDefault()));

		var x = padding.Left;
		var y = hasFirst ? 0 : padding.Top;

		// Example: width 200, padding 4 on each side, cell width 40 and spacing 4 give (200 - 4 -
		// 40 - 4) / 44 = 3.45, truncated to 3, plus 1 = 4 columns. A zero cell width yields one
		// column.
		var columnCount = 1 + (maxItem.Width > 0 ? (int)(Math.Max(0, (finalSize.Width - padding.Left - maxItem.Width - padding.Right) / (itemSpacing + maxItem.Width))) : 0);
		columnCount = Math.Min(columnCount, this.MaxColumnCount);

		this.itemSeparatorPositions = null;

		var groupCount = 0;
		var rowItemCount = 0;
		BarGalleryItemLayoutBehavior? lastItemLayoutBehavior = default;
		foreach (var item in items) {
			var itemLayoutBehavior = GetLayoutBehavior(item);

			// Handle gaps
			if (this.ShouldInsertGap(lastItemLayoutBehavior, itemLayoutBehavior))
				y += itemSpacing;

			lastItemLayoutBehavior = itemLayoutBehavior;

			if (this.IsMenuItem(itemLayoutBehavior)) {
				// A partly filled grid row has not yet advanced y, so its cell height is added
				// before the full-width row.
				if (rowItemCount > 0)
					y += maxItem.Height;

				// A separator goes above every GroupItem except the first. It sits 1 pixel into a
				// 3-pixel band.
				if (item is GroupItem && groupCount++ > 0) {
					this.itemSeparatorPositions ??= new List<double>();
					this.itemSeparatorPositions.Add(y + 1);
					y += 3;
				}

				// Menu-style rows span the full width and ignore horizontal padding.
				item.Arrange(new Rect(0, y, finalSize.Width, item.DesiredSize.Height));
				rowItemCount = 0;
				x = padding.Left;
				y += item.DesiredSize.Height;
			}
			else {
				// Handle columns and rows
				if (rowItemCount++ > 0 && (columnCount == 1 || rowItemCount % columnCount == 1)) {
					// Wraps when the incremented count is one more than a multiple of columnCount.
					// With 3 columns, item 4 gives 4 % 3 = 1. One column is handled separately
					// because n % 1 is always 0.
					x = padding.Left;
					// The extra gap depends on the item that opens the new row.
					y += maxItem.Height + GetExtraMenuItemBuffer(item, itemSpacing);
				}

				// Spacing goes only between cells in the same row, not before the first cell.
				if (x > padding.Left)
					x += itemSpacing;

				var layoutSlot = new Rect(x, y, this.maxItem.Width, this.maxItem.Height);
				item.Arrange(layoutSlot);
				x += this.maxItem.Width;
			}
		}

		return finalSize;
	}

	/// <summary>
	/// Stacks items from padding.Top, each at its own desired height and at the panel width minus
	/// horizontal padding.
	/// </summary>
	private Size ArrangeSingleColumn(Size finalSize) {
		var itemSpacing = this.ItemSpacing;
		var padding = this.GetLayoutSlotPadding(itemSpacing);
		this.itemSeparatorPositions = null;

		var y = padding.Top;
		var groupCount = 0;
		var itemCount = 0;
		foreach (var item in this.Children.Where(static c => c.IsVisible)) {
			var itemLayoutBehavior = GetLayoutBehavior(item);
			// Adds spacing before every non-menu-style item except the first visible one.
			if (itemCount++ > 0 && this.IsFirstOrLastMenuItem(itemLayoutBehavior))
				y += itemSpacing;

			if (item is GroupItem && groupCount++ > 0) {
				this.itemSeparatorPositions ??= new List<double>();
				this.itemSeparatorPositions.Add(y + 1);
				y += 3;
			}

			// The width is clamped at 0 when padding exceeds the available width.
			var bounds = new Rect(padding.Left, y, Math.Max(0, finalSize.Width - padding.Left - padding.Right), item.DesiredSize.Height);
			item.Arrange(bounds);
			y += bounds.Height;
		}

		return finalSize;
	}

	/// <inheritdoc/>
	protected override Size ArrangeOverride(Size finalSize) {
		if (this.IsSingleColumn)
			return this.ArrangeSingleColumn(finalSize);

		return this.ArrangeMultiColumn(finalSize);
	}

	/// <summary>
	/// Gets the layout behavior of the given item.
	/// </summary>
	private static BarGalleryItemLayoutBehavior GetLayoutBehavior(Control? item) => item switch {
		BarGalleryItem barGalleryItem => barGalleryItem.LayoutBehavior,
		GroupItem => BarGalleryItemLayoutBehavior.MenuItem,
		_ => BarGalleryItemLayoutBehavior.Default,
	};

	/// <summary>
	/// Unbounded width: starts at MinColumnCount and rises to fill the gallery's resolved minimum
	/// width. For example, (172 + 4) / (40 + 4) = 4 columns, capped at desiredColumns. Bounded
	/// width: with width 200 and padding 4 + 4, (200 - 8 + 4) / 44 = 4.45, so 4 columns.
	/// </summary>
	private int GetMaximumColumnCount(Size availableSize, int desiredColumns, double itemMinWidth, double itemSpacing) {
		var columns = double.IsPositiveInfinity(availableSize.Width) ? this.MinColumnCount : desiredColumns;

		if (double.IsPositiveInfinity(availableSize.Width)) {
			var gallery = this.GetMenuGallery();
			var galleryMinWidth = gallery?.GetResolvedGalleryMinWidth();

			// A null minimum width compares false here, so the column count is left unchanged.
			if (galleryMinWidth > 0) {
				var desiredWidthPerColumn = itemMinWidth + itemSpacing;
				var desiredColumnsFromMinWidth = (galleryMinWidth.Value + itemSpacing) / desiredWidthPerColumn;
				columns = Math.Max(columns, (int)desiredColumnsFromMinWidth);
			}

			columns = Math.Min(columns, desiredColumns);
		}
		else {
			var padding = this.GetLayoutSlotPadding(itemSpacing);
			columns = Math.Min(columns, (int)((availableSize.Width - padding.Left - padding.Right + itemSpacing) / (itemMinWidth + itemSpacing)));
		}

		// The result is always within [MinColumnCount, MaxColumnCount], even when desiredColumns
		// is smaller.
		columns = Math.Max(MinColumnCount, Math.Min(columns, MaxColumnCount));

		return columns;
	}

	/// <summary>
	/// Each side is at least itemSpacing. UseMenuItemIndent zeroes the left and right sides so
	/// items reach the edges.
	/// </summary>
	private Thickness GetLayoutSlotPadding(double itemSpacing) {
		var menuGallery = this.GetMenuGallery();
		var padding = menuGallery?.Padding ?? default;
		var useMenuItemIndent = menuGallery?.UseMenuItemIndent is true;
		return new Thickness(
			Math.Max(0, useMenuItemIndent ? 0 : Math.Max(itemSpacing, padding.Left)),
			Math.Max(0, Math.Max(itemSpacing, padding.Top)),
			Math.Max(0, useMenuItemIndent ? 0 : Math.Max(itemSpacing, padding.Right)),
			Math.Max(0, Math.Max(itemSpacing, padding.Bottom))
		);
	}

	/// <summary>
	/// Default items add one spacing, GroupStart items add three, and any other behavior adds
	/// nothing.
	/// </summary>
	private static double GetExtraMenuItemBuffer(Control? item, double itemSpacing) {
		var layoutBehavior = item is BarGalleryItem barItem
			? barItem.LayoutBehavior
			: BarGalleryItemLayoutBehavior.Default;

		return layoutBehavior switch {
			BarGalleryItemLayoutBehavior.Default => itemSpacing,
			BarGalleryItemLayoutBehavior.GroupStart => itemSpacing * 3,
			_ => 0,
		};
	}

	/// <summary>
	/// Walks the visual ancestors on every call. The result is null when the panel is not inside a
	/// BarMenuGallery.
	/// </summary>
	private BarMenuGallery? GetMenuGallery() => this.FindAncestorOfType<BarMenuGallery>();

	/// <summary>
	/// True for any behavior that IsMenuItem rejects.
	/// </summary>
	private bool IsFirstOrLastMenuItem(BarGalleryItemLayoutBehavior behavior) => !IsMenuItem(behavior);
	private bool IsMenuItem(BarGalleryItemLayoutBehavior behavior) {
		if (behavior == BarGalleryItemLayoutBehavior.MenuItem)
			return true;
		// UseMenuItemAppearance makes every item menu-style, so no grid cells are laid out.
		if (this.GetMenuGallery() is { } gallery && gallery.UseMenuItemAppearance)
			return true;
		return false;
	}

	private bool IsSingleColumn => this.MaxColumnCount == 1;

	/// <summary>
	/// A gap appears only where consecutive items switch between menu-style and grid. The first
	/// item never gets one.
	/// </summary>
	private bool ShouldInsertGap(BarGalleryItemLayoutBehavior? lastItemLayoutBehavior, BarGalleryItemLayoutBehavior behavior) =>
		lastItemLayoutBehavior is {} x && IsMenuItem(x) != IsMenuItem(behavior);

	/// <summary>
	/// A negative gallery spacing is clamped to 0.
	/// </summary>
	private double ItemSpacing => Math.Max(0, this.GetMenuGallery()?.ItemSpacing ?? 0);
	/// <summary>
	/// Unlimited without a gallery, and never below MinColumnCount.
	/// </summary>
	private int MaxColumnCount => Math.Max(MinColumnCount, (this.GetMenuGallery()?.MaxColumnCount) ?? int.MaxValue);
	private int MinColumnCount => Math.Max(1, this.GetMenuGallery()?.MinColumnCount ?? 1);

	/// <summary>
	/// Measures the items when positioned in rows of uniform cells.
	/// </summary>
	private Size MeasureMultiColumn(Size constraint) {
		// The first pass measures items and finds the cell size. The second pass computes the
		// height, mirroring the row logic of ArrangeMultiColumn.
		var gallery = this.GetMenuGallery();
		var widestWidth = Math.Max(0, gallery?.MinItemWidth ?? 0);
		var tallestHeight = Math.Max(0, gallery?.MinItemHeight ?? 0);
		var menuItemWidth = 0.0;
		var itemSpacing = this.ItemSpacing;
		var padding = this.GetLayoutSlotPadding(itemSpacing);
		var rowItemCount = 0;
		var maxItemCount = 0;

		var items = this
			.Children
			.Where(static c => c.IsVisible)
			.ToArray();

		foreach (var item in items) {
			if (this.IsMenuItem(GetLayoutBehavior(item))) {
				// Menu-style items are measured at the constraint width. Grid items are measured
				// unbounded in both directions.
				item.Measure(new Size(constraint.Width, double.PositiveInfinity));
				menuItemWidth = Math.Max(menuItemWidth, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
				// Tracks the longest run of consecutive grid items, which becomes the desired
				// column count.
				maxItemCount = Math.Max(maxItemCount, rowItemCount);
				rowItemCount = 0;
			}
			else {
				item.Measure(new(double.PositiveInfinity, double.PositiveInfinity));
				widestWidth = Math.Max(widestWidth, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
				tallestHeight = Math.Max(tallestHeight, Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero));
				rowItemCount++;
			}
		}

		// Cells are at least 16 wide.
		widestWidth = Math.Max(16, widestWidth);
		this.maxItem = new Size(widestWidth, tallestHeight);
		maxItemCount = Math.Max(maxItemCount, rowItemCount);

		var maxColumnCount = this.GetMaximumColumnCount(constraint, maxItemCount, widestWidth, itemSpacing);

		// Example: 4 columns of 40 with spacing 4 and padding 4 give 4 + 160 + 12 + 4 = 180,
		// unless a menu-style item is wider.
		var desiredWidth = Math.Round(
			Math.Max(padding.Left + maxColumnCount * widestWidth + 
					Math.Max(0, maxColumnCount - 1) * itemSpacing + padding.Right,
				menuItemWidth), MidpointRounding.AwayFromZero);

		if (double.IsPositiveInfinity(constraint.Width)) {
			// This is hard to understand: the outer panel needs to know how much width it's inner container panel is using when measured without a max width.
			// Get the parent if it's a menu gallery so we can sneak back in the measure pass.
			var resizablePanel = this.FindAncestorOfType<BarMenuGalleryResizablePanel>();
			// Keeps the largest width reported across measure passes.
			if (resizablePanel is not null)
				resizablePanel.MinimumMeasureWidth = Math.Max(resizablePanel.MinimumMeasureWidth, desiredWidth);
		}

		var desiredHeight = 0.0;
		var groupCount = 0;
		rowItemCount = 0;
		BarGalleryItemLayoutBehavior? lastItemLayoutBehavior = default;
		foreach (var item in items) {
			var itemLayoutBehavior = GetLayoutBehavior(item);
			if (this.ShouldInsertGap(lastItemLayoutBehavior, itemLayoutBehavior))
				desiredHeight += itemSpacing;

			lastItemLayoutBehavior = itemLayoutBehavior;

			if (this.IsMenuItem(itemLayoutBehavior)) {
				// Closes the pending grid row, as the arrange pass does.
				if (rowItemCount > 0)
					desiredHeight += tallestHeight;

				// Reserves the 3-pixel separator band used in arrange.
				if (item is GroupItem && groupCount++ > 0)
					desiredHeight += 3;

				rowItemCount = 0;
				desiredHeight += Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero);
			}
			else if (rowItemCount++ > 0 && (maxColumnCount == 1 || rowItemCount % maxColumnCount == 1)) {
				desiredHeight += GetExtraMenuItemBuffer(item, itemSpacing) + tallestHeight;
			}
		}

		// Closes the last, partly filled grid row.
		if (rowItemCount > 0)
			desiredHeight += tallestHeight;

		desiredHeight = Math.Round(desiredHeight, MidpointRounding.AwayFromZero);

		var hasFirst = this.IsMenuItem(GetLayoutBehavior(items.FirstOrDefault()));
		var hasLast = this.IsMenuItem(GetLayoutBehavior(items.LastOrDefault()));
		// Vertical padding is omitted at an end where the item is menu-style.
		desiredHeight += (hasFirst ? 0 : padding.Top) + (hasLast ? 0 : padding.Bottom);

		if (!double.IsPositiveInfinity(constraint.Width))
			desiredWidth = Math.Min(constraint.Width, desiredWidth);
		if (!double.IsPositiveInfinity(constraint.Height))
			desiredHeight = Math.Min(constraint.Height, desiredHeight);

		return new Size(desiredWidth, desiredHeight);
	}

	/// <summary>
	/// Measures the items when positioned in a vertical stack.
	/// </summary>
	private Size MeasureSingleColumn(Size constraint) {
		// Records the largest rounded item size in maxItem. The desired width uses the unrounded
		// widest item plus padding.
		var gallery = this.GetMenuGallery();
		var width = Math.Max(0, gallery?.MinItemWidth ?? 0);
		var height = Math.Max(0, gallery?.MinItemHeight ?? 0);
		var desiredWidth = 0.0;
		var desiredHeight = 0.0;
		var itemSpacing = this.ItemSpacing;
		var padding = this.GetLayoutSlotPadding(itemSpacing);

		var groupCount = 0;
		var itemCount = 0;
		foreach (var item in this.Children.Where(static c => c.IsVisible)) {
			var layoutBehavior = GetLayoutBehavior(item);
			if (itemCount++ > 0 && this.IsFirstOrLastMenuItem(layoutBehavior))
				desiredHeight += itemSpacing;

			if (item is GroupItem && groupCount++ > 0)
				desiredHeight += 3;

			// Each item is measured with the full constraint, so it may take the whole width.
			item.Measure(constraint);

			width = Math.Max(width, Math.Round(item.DesiredSize.Width, MidpointRounding.AwayFromZero));
			height = Math.Max(height, Math.Round(item.DesiredSize.Height, MidpointRounding.AwayFromZero));
			desiredWidth = Math.Max(desiredWidth, item.DesiredSize.Width);
			desiredHeight += item.DesiredSize.Height;
		}

		this.maxItem = new Size(width, height);

		desiredWidth = Math.Round(padding.Left + desiredWidth + padding.Right, MidpointRounding.AwayFromZero);
		desiredHeight = Math.Round(padding.Top + desiredHeight + padding.Bottom, MidpointRounding.AwayFromZero);

		if (!double.IsPositiveInfinity(constraint.Width))
			desiredWidth = Math.Min(constraint.Width, desiredWidth);
		if (!double.IsPositiveInfinity(constraint.Height))
			desiredHeight = Math.Min(constraint.Height, desiredHeight);

		return new(
			desiredWidth,
			desiredHeight
		);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size constraint) {
		// Unless the gallery has a requested size, the width is treated as unbounded. The
		// multi-column measure then reports its natural width and passes it up to the resizable
		// panel.
		var gallery = this.GetMenuGallery();
		if (gallery is null || !gallery.HasRequestedSize)
			constraint = constraint.WithWidth(double.PositiveInfinity);

		if (this.IsSingleColumn)
			return this.MeasureSingleColumn(constraint);

		return this.MeasureMultiColumn(constraint);
	}
}
