using QuaneniaSoftware.Properties.Fundamentals;
using Avalonia;
using Avalonia.Controls;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Arranges content vertically in a multiple-column pattern that is similar to Microsoft Word.
/// </summary>
public class MultiColumnPanel : Panel
{
	/// <summary>
	/// Identifies the <see cref="CanRemoveEmptyColumns"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> CanRemoveEmptyColumnsProperty
		= AvaloniaProperty.Register<MultiColumnPanel, bool>(nameof(CanRemoveEmptyColumns), false);

	/// <summary>
	/// Identifies the <see cref="HorizontalSpacing"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> HorizontalSpacingProperty
		= AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(HorizontalSpacing), 0.0);

	/// <summary>
	/// Identifies the <see cref="MinColumnWidth"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> MinColumnWidthProperty
		= AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(MinColumnWidth), 0.0);

	/// <summary>
	/// Identifies the <see cref="MaxColumnCount"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> MaxColumnCountProperty
		= AvaloniaProperty.Register<MultiColumnPanel, int>(nameof(MaxColumnCount), 2);

	/// <summary>
	/// Identifies the <see cref="VerticalSpacing"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<double> VerticalSpacingProperty
		= AvaloniaProperty.Register<MultiColumnPanel, double>(nameof(VerticalSpacing), 0.0);

	/// <summary>
	/// Initializes the <see cref="MultiColumnPanel"/> type.
	/// </summary>
	static MultiColumnPanel()
	{
		// A change to any of these invalidates measure, which is followed by a new arrange.
		AffectsMeasure<MultiColumnPanel>(
			CanRemoveEmptyColumnsProperty,
			HorizontalSpacingProperty,
			MinColumnWidthProperty,
			MaxColumnCountProperty,
			VerticalSpacingProperty
		);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="MultiColumnPanel"/> class.
	/// </summary>
	public MultiColumnPanel()
	{
		AssemblyInfo.Instance.ValidateLicense(this);
		// Layout rounding keeps column edges on whole pixels, in step with the rounded left
		// offsets computed during arrange.
		UseLayoutRounding = true;
	}

	/// <summary>
	/// Gets the number of columns that should appear.
	/// </summary>
	/// <param name="width">The width of the content area.</param>
	/// <param name="count">The number of items.</param>
	/// <returns>The number of columns.</returns>
	private int GetColumnCount(
		double width,
		int count)
	{
		// A MaxColumnCount of zero or less is treated as 1. With CanRemoveEmptyColumns set, the
		// column count is also capped at the item count, and zero items still yields 1 column.
		var minColumnWidth = MinColumnWidth;

		// Initial calculation
		var result = Math.Max(1, MaxColumnCount);
		if (CanRemoveEmptyColumns)
			result = Math.Min(result, Math.Max(1, count));

		if (minColumnWidth > 0)
		{
			// Iterate until columns no longer fit
			for (int index = 2; index <= result; index++)
			{
				// The first count whose column width falls below the minimum falls back to the
				// previous count. For example, width 300, spacing 10 and minimum 100 give 145 for
				// 2 columns and 93.3 for 3 columns, so the result is 2.
				if (CalculateWidth(width, index) < minColumnWidth)
					return index - 1;
			}
		}

		return result;
	}

	/// <summary>
	/// Calculates the column width.
	/// </summary>
	/// <param name="width">The total width of the content area.</param>
	/// <param name="columnCount">The number of columns into which the content will be split.</param>
	/// <returns>The column width.</returns>
	private double CalculateWidth(
		double width,
		int columnCount)
	{
		// Removes the gaps between columns and splits the rest evenly. For example, (300 - 2*10) /
		// 3 = 93.33. The result is clamped to 0 when the spacing exceeds the width.
		return Math.Max(0, (width - (((columnCount - 1) * HorizontalSpacing))) / columnCount);
	}

	/// <summary>
	/// Determines the bounds of the specified children and returns the number of columns that are used.
	/// </summary>
	/// <param name="finalSize">The size of the content area.</param>
	/// <param name="children">The collection of children to arrange.</param>
	/// <param name="columnCount">The number of columns.</param>
	/// <param name="horizontalSpacing">The amount of horizontal spacing between columns.</param>
	/// <param name="verticalSpacing">The amount of vertical spacing between rows.</param>
	/// <param name="childBounds">An array of bounds for the panel's children</param>
	/// <returns>The actual number of columns.</returns>
	private int MeasureAndGetColumnCount(
		Size finalSize,
		global::Avalonia.Controls.Controls children,
		int columnCount,
		double horizontalSpacing,
		double verticalSpacing,
		Rect[]? childBounds)
	{
		var totalChildWidth = CalculateWidth(finalSize.Width, columnCount);
		var columnIndex = 0;
		var currentTop = 0.0;
		// Counts the columns actually started, which can be fewer than columnCount when the
		// content fits in less height.
		var actualColumnCount = 1;

		for (int childIndex = 0; childIndex < children.Count; childIndex++)
		{
			var child = children[childIndex];

			// The first child of a column always stays in that column, even if it is taller than
			// the available height. The last column never spills, so it takes all remaining
			// children.
			if ((columnIndex < columnCount - 1) && (currentTop > 0.0))
			{
				// See if child will fit, otherwise add column
				if ((currentTop + child.DesiredSize.Height) > finalSize.Height)
				{
					actualColumnCount++;
					columnIndex++;
					currentTop = 0;
				}
			}

			// Assign child bounds
			var currentLeft = (columnIndex == columnCount - 1)
				? finalSize.Width - totalChildWidth
				: Math.Round(columnIndex * (totalChildWidth + horizontalSpacing), MidpointRounding.AwayFromZero);
			if (childBounds != null)
			{
				// The last column is aligned to the right edge so that rounding of earlier offsets
				// leaves no gap. Earlier columns are rounded away from zero. For example, width
				// 300, 2 columns and spacing 10 give width 145 with lefts at 0 and 155.
				childBounds[childIndex] = new Rect(
					currentLeft,
					currentTop,
					totalChildWidth,
					child.DesiredSize.Height);
			}

			// Increment top by child's height
			currentTop += child.DesiredSize.Height + verticalSpacing;
		}

		return actualColumnCount;
	}

	/// <summary>
	/// Arranges the content of a <see cref="Panel"/> element.
	/// </summary>
	/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
	/// <returns>The actual size that is used after the element is arranged in layout.</returns>
	protected override Size ArrangeOverride(Size finalSize)
	{
		var children = this.Children;
		var columnCount = GetColumnCount(finalSize.Width, children.Count);
		var horizontalSpacing = HorizontalSpacing;
		var verticalSpacing = VerticalSpacing;
		// Each index is filled by the pass below, and the same index is passed to Arrange.
		var bounds = new Rect[children.Count];

		var actualColumnCount = MeasureAndGetColumnCount(
			finalSize,
			children,
			columnCount,
			horizontalSpacing,
			verticalSpacing,
			bounds);

		// See if using CanRemoveEmptyColumns
		if ((CanRemoveEmptyColumns) && (actualColumnCount < columnCount))
		{
			// A second pass with fewer columns makes each column wider and overwrites every entry
			// in bounds.
			MeasureAndGetColumnCount(
				finalSize,
				children,
				actualColumnCount,
				horizontalSpacing,
				verticalSpacing,
				bounds);
		}

		for (int index = 0; index < children.Count; index++)
		{
			children[index].Arrange(bounds[index]);
		}

		return finalSize;
	}

	/// <summary>
	/// Gets or sets a value indicating whether the panel can remove empty columns when there is insufficient width to show them.
	/// </summary>
	public bool CanRemoveEmptyColumns
	{
		get => GetValue(CanRemoveEmptyColumnsProperty);
		set => SetValue(CanRemoveEmptyColumnsProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal spacing between columns.
	/// </summary>
	public double HorizontalSpacing
	{
		get => GetValue(HorizontalSpacingProperty);
		set => SetValue(HorizontalSpacingProperty, value);
	}

	/// <summary>
	/// Gets or sets the minimum width of a column.
	/// </summary>
	public double MinColumnWidth
	{
		get => GetValue(MinColumnWidthProperty);
		set => SetValue(MinColumnWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum number of columns that can appear.
	/// </summary>
	public int MaxColumnCount
	{
		get => GetValue(MaxColumnCountProperty);
		set => SetValue(MaxColumnCountProperty, value);
	}

	/// <summary>
	/// Measures the desired size for this <see cref="Panel"/>.
	/// </summary>
	/// <param name="availableSize">The available <see cref="Size"/> that the parent element can give to the elements that it contains.</param>
	/// <returns>The desired <see cref="Size"/> of the panel.</returns>
	protected override Size MeasureOverride(Size availableSize)
	{
		var children = this.Children;
		// The first measurement's height is then used as the height limit to find out how many
		// columns the content really fills.
		var columnCount = GetColumnCount(availableSize.Width, children.Count);
		var horizontalSpacing = HorizontalSpacing;
		var verticalSpacing = VerticalSpacing;

		var result = MeasurePanel(
			availableSize.Width,
			children,
			columnCount,
			horizontalSpacing,
			verticalSpacing
		);

		// See if using CanRemoveEmptyColumns
		if (CanRemoveEmptyColumns)
		{
			// Adjust number columns based on measurement
			var actualColumnCount = MeasureAndGetColumnCount(
				new Size(availableSize.Width, result.Height),
				children,
				columnCount,
				horizontalSpacing,
				verticalSpacing,
				null);
			if (actualColumnCount < columnCount)
			{
				result = MeasurePanel(
					availableSize.Width,
					children,
					actualColumnCount,
					horizontalSpacing,
					verticalSpacing
				);
			}
		}

		return result;
	}

	/// <summary>
	/// Measures the size requested using the specified bounds.
	/// </summary>
	/// <param name="width">The width of the panel.</param>
	/// <param name="children">The collection of children to arrange.</param>
	/// <param name="columnCount">The number of columns to arrange.</param>
	/// <param name="horizontalSpacing">The horizontal space between children.</param>
	/// <param name="verticalSpacing">The vertical space between children.</param>
	/// <returns>The largest <see cref="Size"/> required.</returns>
	private Size MeasurePanel(
		double width,
		global::Avalonia.Controls.Controls children,
		int columnCount,
		double horizontalSpacing,
		double verticalSpacing)
	{
		var columnWidth = CalculateWidth(width, columnCount);
		// Starting from MinColumnWidth keeps the per-column desired width from going below the
		// minimum.
		var totalWidth = MinColumnWidth;
		var totalHeight = 0.0;

		// Measure children
		foreach (var child in children)
		{
			// Infinite height lets each child report its natural height at the column width.
			child.Measure(new Size(columnWidth, double.PositiveInfinity));
			totalWidth = Math.Max(totalWidth, child.DesiredSize.Width);
			totalHeight += child.DesiredSize.Height;
		}

		// Calculate required size
		var resultWidth = (totalWidth * columnCount) + ((horizontalSpacing * Math.Max(0, columnCount - 1)));
		// In a single column, the height is the sum of the child heights plus the gaps between
		// them.
		var resultHeight = totalHeight + (verticalSpacing * (children.Count - 1));
		if (columnCount > 1)
		{
			// Distribute children among columns to find the tallest column
			resultHeight = 0.0;
			var columnIndex = 0;
			var currentHeight = 0.0;
			// The target is the average column height with spacing included, floored at 1. For
			// example, four children of 50 with spacing 10 in 2 columns give (200 + 40) / 2 = 120.
			var targetHeight = Math.Max(1, (totalHeight + (verticalSpacing * children.Count)) / columnCount);

			for (int index = 0; index < children.Count; index++)
			{
				var child = children[index];

				// Moves to the next column once the target is reached. The last child is also
				// pushed forward, so a multi-column layout never leaves the final column empty.
				if ((currentHeight >= targetHeight) ||
					((index > 0) && (columnIndex < columnCount - 1) && (index == children.Count - 1)))
				{
					// Subtracts the trailing spacing added after the column's last child.
					resultHeight = Math.Max(resultHeight, Math.Max(0, currentHeight - verticalSpacing));
					if (columnIndex < columnCount - 1)
					{
						columnIndex++;
						currentHeight = 0;
					}
				}

				currentHeight += child.DesiredSize.Height + verticalSpacing;
			}

			resultHeight = Math.Max(resultHeight, Math.Max(0, currentHeight - verticalSpacing));
		}

		return new Size(resultWidth, resultHeight);
	}

	/// <summary>
	/// Gets or sets the vertical spacing between rows.
	/// </summary>
	public double VerticalSpacing
	{
		get => GetValue(VerticalSpacingProperty);
		set => SetValue(VerticalSpacingProperty, value);
	}
}
