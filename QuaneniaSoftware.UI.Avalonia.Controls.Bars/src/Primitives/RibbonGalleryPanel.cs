using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Layout;
using System;
using System.ComponentModel;
using System.Linq;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Arranges controls in columns based on available space
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonGalleryPanel : AnimatedPanelBase
	{
		// Whether an arrange has occurred since the last measure
		private bool isArrangeValid;

		// LastArrangeSize
		private Size lastArrangeSize;

		/// <summary>Identifies the <see cref="FirstRowIndex"/> dependency property.</summary>
		public static readonly StyledProperty<int> FirstRowIndexProperty;

		/// <summary>Identifies the <see cref="MaxFirstRowIndex"/> dependency property.</summary>
		public static readonly StyledProperty<int> MaxFirstRowIndexProperty;

		// MaxItemSize
		private Size maxItemSize;

		// Gets or sets the current number of columns the panel arranges.
		private int arrangedColumnCount = 1;
		internal int ArrangedColumnCount { get => arrangedColumnCount; private set => arrangedColumnCount = value; }

		// Gets or sets the current number of rows the panel arranges.
		private int arrangedRowCount = 1;
		internal int ArrangedRowCount { get => arrangedRowCount; private set => arrangedRowCount = value; }

		/// <summary>
		/// Calculates how many columns should be arranged based on the specified <paramref name="maxSize"/>.
		/// </summary>
		/// <returns>
		/// How many columns should be arranged.
		/// </returns>
		private int CalculateColumns(double maxSize, double itemSize, int itemCount)
		{
			// Get the item and header(s) size
			double itemSpacing = ItemSpacing;
			// Caps the span of every item plus the gaps between them at the available width; with
			// no items the spacing term is clamped to zero, not negative.
			double totalSize = Math.Min(
				(itemCount * itemSize) + (Math.Max(0, itemCount - 1) * itemSpacing),
				maxSize);

			// Calculate columns
			double remainingSize = Math.Max(0, totalSize - itemSize);
			int columnCount = 1;
			int maxColumnCount = GetCurrentColumnCount();
			for (int index = 1; index < itemCount; index++)
			{
				// Exit if the column limit is reached
				if (index >= maxColumnCount)
					return columnCount;

				// Each extra column costs one gap plus one item, e.g. width 100, item 30 and
				// spacing 5 fit 30+35+35 = 100, giving three columns.
				remainingSize -= itemSpacing + itemSize;
				
				// Exit showing if too small
				if (remainingSize < 0)
					return columnCount;

				// More room available!
				columnCount++;
			}
	
			// All should fit
			return columnCount;
		}

		/// <summary>
		/// Calculates how many rows should be arranged based on the specified <paramref name="maxSize"/>.
		/// </summary>
		/// <returns>
		/// How many rows should be arranged.
		/// </returns>
		private int CalculateRows(double maxSize, double itemSize)
		{
			// Rows are only stacked in the classic layout
			int rowCount = 1;
			// Outside the classic layout, or with no owning gallery, the panel shows a single row.
			if (NodeParent?.LayoutMode != RibbonLayoutMode.Classic)
				return rowCount;

			// Get the item and header(s) size
			const double maxRowsAreaSize = 70;
			const int maxRowCount = 3;
			double itemSpacing = ItemSpacing;
			// Rows are limited to a 70-unit band even when more height is available, and to at
			// most three rows.
			double remainingSize = Math.Min(maxRowsAreaSize, maxSize);

			// Calculate all rows
			double remainingRowSize = Math.Max(0, remainingSize - itemSize);
			for (int index = 1; index < maxRowCount; ++index)
			{
				// Uses the same gap-plus-item rule as the columns, e.g. item 20 and spacing 2 fit
				// 20+22+22 = 64 within 70, giving three rows.
				remainingRowSize -= itemSpacing + itemSize;
				if (remainingRowSize < 0)
					return rowCount;

				// More room available!
				rowCount++;
			}

			// All should fit
			return rowCount;
		}

		private static int CoerceFirstRowIndex(AvaloniaObject sender, int baseValue) 
		{
			var panel = (RibbonGalleryPanel)sender;
			// Only the upper bound is applied here; Scroll clamps the lower bound to zero itself.
			return Math.Min(baseValue, panel.MaxFirstRowIndex);
		}

		/// <summary>
		/// Gets the maximum number of columns the panel can arrange.
		/// </summary>
		/// <returns>
		/// The maximum number of columns the panel can arrange.
		/// </returns>
		private	int GetCurrentColumnCount()
		{
			var ribbonGallery = NodeParent;
			if (ribbonGallery != null)
				return ribbonGallery.GetCurrentColumnCount();

			// With no owning gallery the panel falls back to a single column.
			return 1;
		}

		private Thickness GetPanelThickness(double itemSpacing)
		{
			var padding = new Thickness();
			// The gallery padding is reduced by the item spacing, clamped to zero per side; with
			// no spacing the panel adds no padding at all.
			if (itemSpacing > 0)
			{
				var ribbonGallery = NodeParent;
				if (ribbonGallery != null)
					padding = ribbonGallery.Padding;

				return new Thickness(
					Math.Max(0, padding.Left - itemSpacing), 
					Math.Max(0, padding.Top - itemSpacing),
					Math.Max(0, padding.Right - itemSpacing),
					Math.Max(0, padding.Bottom - itemSpacing));
			}

			return default(Thickness);
		}

		// MaxItemSize
		private Size MaxItemSize
		{
			get => this.maxItemSize;
			set => this.maxItemSize = value;
		}

		/// <summary>
		/// Gets the spacing between items of the owning gallery.
		/// </summary>
		private double ItemSpacing => Math.Max(0, NodeParent?.ItemSpacing ?? 0);
		/// <summary>
		/// Null whenever the panel is not templated by a RibbonGallery; every caller treats that
		/// case as a default.
		/// </summary>
		private RibbonGallery? NodeParent => TemplatedParent as RibbonGallery;

		/// <summary>
		/// Scrolls the attached <see cref="RibbonGallery"/> a specified number of rows.
		/// </summary>
		internal void Scroll(int rows)
		{
			// Clamps to 0..MaxFirstRowIndex, so scrolling past either end stays at that end.
			FirstRowIndex = Math.Max(0, Math.Min(MaxFirstRowIndex, FirstRowIndex + rows));
		}
		
		/// <summary>
		/// Called when the arrange layout of the panel is updated.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Children move with animation only when the final size matches the previous arrange
			// since the last measure; a resize or a new measure places them directly.
			var isSameArrangeSize = this.isArrangeValid && (lastArrangeSize == finalSize);
			lastArrangeSize = finalSize;
			this.isArrangeValid = true;

			var itemSpacing = ItemSpacing;
			var panelThickness = GetPanelThickness(itemSpacing);
			var arrangeRect = new Rect(
				panelThickness.Left,
				panelThickness.Top,
				Math.Max(0, finalSize.Width - panelThickness.Left - panelThickness.Right),
				Math.Max(0, finalSize.Height - panelThickness.Top - panelThickness.Bottom));

			// Collapsed children take no cell, so the column and row counts depend only on visible
			// items.
			var uiChildren = Children.Where(c => c.IsVisible).ToArray();

			var itemSize = MaxItemSize;
			var rowCount = CalculateRows(arrangeRect.Height, itemSize.Height);
			var columnCount = CalculateColumns(
					maxSize: arrangeRect.Width,
					itemSize.Width,
					uiChildren.Length);

			// Center the visible rows vertically
			var rowsHeight = rowCount * itemSize.Height + Math.Max(0, rowCount - 1) * itemSpacing;
			// The spare height left by the visible rows is split equally above and below them.
			var verticalOffset = Math.Max(0, Math.Ceiling(arrangeRect.Height - rowsHeight) / 2);
			// At least two units always separate a hidden row from the visible band.
			var hiddenRowGap = Math.Max(2, verticalOffset);

			var x = arrangeRect.Left;
			var y = arrangeRect.Top;

			var firstRowIndex = FirstRowIndex;
			// With no visible items this stays one row and never divides by a zero column count,
			// since CalculateColumns returns at least one.
			var totalRowCount = Math.Max(1, (int)Math.Ceiling((double)uiChildren.Length / columnCount));
			// Equals total rows minus visible rows, e.g. 7 rows with 3 shown gives 4, so the last
			// page is always full when scrolled to the end.
			var maxFirstRowIndex = Math.Max(0, totalRowCount - (rowCount - 1) - 1);
			if (this.MaxFirstRowIndex != maxFirstRowIndex)
			{
				// Setting this raises the change handler, which refreshes the gallery's scroll
				// commands.
				this.MaxFirstRowIndex = maxFirstRowIndex;

				// The first row index depends on the maximum, so coerce it again
				this.CoerceValue(FirstRowIndexProperty);
				firstRowIndex = FirstRowIndex;
			}

			var lastRowIndex = firstRowIndex + (rowCount - 1);

			// Shift rows above the first visible row out of view
			y -= firstRowIndex * (itemSize.Height + itemSpacing);
			// Rows scrolled above the band are pushed up by the extra gap so they clear the
			// visible area; on the first row the block is centered instead.
			if (firstRowIndex != 0)
				y -= hiddenRowGap;
			else
				y += verticalOffset;

			// Counted from one, so the row being started is compared with the zero-based first and
			// last row indexes.
			var row = 1;
			for (var index = 0; index < uiChildren.Length; index++)
			{
				// Start a new row
				if ((index > 0) && (index % columnCount == 0))
				{
					// Entering the first visible row undoes the upward shift applied above;
					// leaving the last one pushes later rows below the band.
					if (row == firstRowIndex)
						y += hiddenRowGap + verticalOffset;
					else if (row - 1 == lastRowIndex)
						y += verticalOffset + hiddenRowGap;

					x = arrangeRect.Left;
					y += itemSpacing + itemSize.Height;
					row++;
				}

				// Items after the first in a row are separated by one spacing gap.
				if (x > arrangeRect.Left)
					x += itemSpacing;

				var childRect = new Rect(x, y, itemSize.Width, itemSize.Height);
				ArrangeChildWithAnimation(uiChildren[index], childRect, !isSameArrangeSize);
				x += itemSize.Width;
			}

			this.ArrangedRowCount = Math.Max(1, rowCount);
			this.ArrangedColumnCount = Math.Max(1, columnCount);

			return finalSize;
		}

		/// <summary>
		/// Gets a value that represents the first row index shown in the gallery.
		/// </summary>
		public int FirstRowIndex
		{
			get => GetValue(FirstRowIndexProperty);
			internal set => SetValue(FirstRowIndexProperty,value);
		}

		/// <summary>
		/// Gets a value indicating the maximum value of <see cref="FirstRowIndex"/>
		/// given the current size of the gallery.
		/// </summary>
		public int MaxFirstRowIndex
		{
			get => GetValue(MaxFirstRowIndexProperty);
			internal set => SetValue(MaxFirstRowIndexProperty, value);
		}

		/// <summary>
		/// When implemented in a derived class, measures the element and returns the desired size to pass to layout.
		/// </summary>
		/// <param name="availableSize">
		/// An upper limit <see cref="Size"/> that should not be exceeded.
		/// </param>
		/// <returns>
		/// A <see cref="Size"/> that represents the size that is required to arrange child content.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			this.isArrangeValid = false;

			var itemSpacing = this.ItemSpacing;
			var panelThickness = GetPanelThickness(itemSpacing);
			var availableHeight = Math.Max(0, availableSize.Height - panelThickness.Top - panelThickness.Bottom);

			var ribbonGallery = NodeParent;
			var maxItemWidth = Math.Max(0, ribbonGallery?.MinItemWidth ?? 0);
			var maxItemHeight = Math.Max(0, ribbonGallery?.MinItemHeight ?? 0);

			var uiChildren = Children.Where(c => c.IsVisible).ToArray();
			foreach (var child in uiChildren)
			{
				// Width is unbounded so each child reports its natural width, which sets the
				// shared cell size.
				child.Measure(new Size(double.PositiveInfinity, availableHeight));
				maxItemWidth = Math.Max(maxItemWidth, child.DesiredSize.Width);
				maxItemHeight = Math.Max(maxItemHeight, child.DesiredSize.Height);
			}

			MaxItemSize = new Size(maxItemWidth, maxItemHeight);

			// Calculate rows
			int rowCount = CalculateRows(
				maxSize: availableHeight,
				maxItemHeight);

			// Calculate the width of as many columns as fit
			int maxColumnCount = GetCurrentColumnCount();
			// Starts with one column, then adds columns while both the gallery's column limit and
			// the available width allow.
			var panelWidth = panelThickness.Left + maxItemWidth + panelThickness.Right;
			for (int columnCount = 1; columnCount < uiChildren.Length; columnCount++)
			{
				if ((columnCount >= maxColumnCount) || (panelWidth + itemSpacing + maxItemWidth > availableSize.Width))
					break;

				panelWidth += itemSpacing + maxItemWidth;
			}

			var desiredHeight = panelThickness.Top
				+ (maxItemHeight * rowCount)
				+ Math.Max(0, rowCount - 1) * itemSpacing
				+ panelThickness.Bottom;

			// Rounded away from zero so midpoint sizes round upward.
			var desiredSize = new Size(Math.Round(panelWidth, MidpointRounding.AwayFromZero), Math.Round(desiredHeight, MidpointRounding.AwayFromZero));

			// Snap the height to a multiple of six in the classic layout
			if ((ribbonGallery != null) && (ribbonGallery.LayoutMode == RibbonLayoutMode.Classic) && (ribbonGallery.VariantSize != VariantSize.Small))
			{
				var remainder = desiredSize.Height % 6;
				// e.g. a height of 64 becomes 66.
				if (remainder > 0)
					desiredSize = desiredSize.WithHeight(desiredSize.Height + (6 - remainder));
			}

			return desiredSize;
		}

		static RibbonGalleryPanel()
		{
			// FirstRowIndex
			FirstRowIndexProperty = AvaloniaProperty.Register<RibbonGalleryPanel, int>(
				name: nameof(FirstRowIndex),
				defaultValue: 0,
				defaultBindingMode: BindingMode.OneWay,
				coerce: CoerceFirstRowIndex);

			// MaxFirstRowIndex
			MaxFirstRowIndexProperty = AvaloniaProperty.Register<RibbonGalleryPanel, int>(
				name: nameof(MaxFirstRowIndex),
				defaultValue: 0,
				defaultBindingMode: BindingMode.OneWay,
				coerce: null);

			// Changing the first shown row only shifts children, so it needs an arrange but no
			// measure.
			AffectsArrange<RibbonGalleryPanel>(FirstRowIndexProperty);

			FirstRowIndexProperty.Changed.AddClassHandler<RibbonGalleryPanel>(
				(RibbonGalleryPanel panel, AvaloniaPropertyChangedEventArgs e) =>
				{
					var nodeParent = panel.NodeParent;
					// Scroll buttons are refreshed whenever the index or its maximum changes.
					nodeParent?.UpdateScrollCommands();
				}
			);

			MaxFirstRowIndexProperty.Changed.AddClassHandler<RibbonGalleryPanel>(
				(RibbonGalleryPanel panel, AvaloniaPropertyChangedEventArgs e) =>
				{
					var nodeParent = panel.NodeParent;
					nodeParent?.UpdateScrollCommands();
				}
			);
		}
	}

	/// <summary>
	/// Represents a button that scrolls a <see cref="RibbonGallery">ribbon gallery</see> down one row.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonGalleryScrollDownButton : RepeatButton
	{

		/// <summary>
		/// Initializes static members of the <see cref="RibbonGalleryScrollDownButton"/> class.
		/// </summary>
		static RibbonGalleryScrollDownButton()
		{
			ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryScrollDownButton>();
		}
	}

	/// <summary>
	/// Represents a button that scrolls a <see cref="RibbonGallery">ribbon gallery</see> up one row.
	/// </summary>
	[ToolboxItem(false)]
	public class RibbonGalleryScrollUpButton : RepeatButton
	{

		/// <summary>
		/// Initializes static members of the <see cref="RibbonGalleryScrollUpButton"/> class.
		/// </summary>
		static RibbonGalleryScrollUpButton()
		{
			ScreenTipService.ConfigureScreenTipProperties<RibbonGalleryScrollUpButton>();
		}
	}
}
