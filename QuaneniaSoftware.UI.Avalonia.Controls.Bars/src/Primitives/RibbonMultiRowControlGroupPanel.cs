namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System.Diagnostics.CodeAnalysis;

/// <summary>
/// Hosts items in a <see cref="RibbonMultiRowControlGroup"/>.
/// </summary>
[ToolboxItem(false)]
public class RibbonMultiRowControlGroupPanel : AnimatedPanelBase, IRenderingControl {

  /// <summary>
  /// Holds the row each child was assigned during measure. Arrange reads it back, so arrange
  /// depends on measure having run with the same children.
  /// </summary>
  private static readonly AttachedProperty<int> RowIndexProperty = AvaloniaProperty.RegisterAttached<Visual, int>(
    "RowIndex",
    typeof(RibbonMultiRowControlGroupPanel),
    defaultValue: 0,
    defaultBindingMode: BindingMode.OneWay
  );

  private List<Rect>? separatorRects = null;

  /// <summary>
  /// Gets the owning <see cref="RibbonMultiRowControlGroup"/>.
  /// </summary>
  /// <value>The owning <see cref="RibbonMultiRowControlGroup"/>.</value>
  internal RibbonMultiRowControlGroup? Owner => this.TemplatedParent as RibbonMultiRowControlGroup;

  /// <summary>
  /// Gets the row index of an object.
  /// </summary>
  /// <param name="o">The object whose row index is to be retrieved.</param>
  /// <returns>The row index of the object.</returns>
  private static int GetRowIndex(AvaloniaObject o) => o.GetValue(RowIndexProperty);

  /// <summary>
  /// Sets the row index of an object.
  /// </summary>
  /// <param name="o">The object to set the row index on.</param>
  /// <param name="value">The row index value to set.</param>
  private static void SetRowIndex(AvaloniaObject o, int value) => o.SetValue(RowIndexProperty, value);

  /// <summary>
  /// Renders the control.
  /// </summary>
  /// <param name="context">The rendering context.</param>
  void IRenderingControl.Render(DrawingContext context) {
    // Nothing is drawn when there are no separator rects or when the owner has no separator brush.
    if (this.separatorRects != null && this.Owner?.SeparatorBrush is IBrush brush) {
      foreach (var rect in this.separatorRects)
        context.DrawRectangle(brush, null, rect);
    }
  }

  /// <summary>
  /// Triggers the arrange operations for a normal (single line) layout mode, creating the separator rects needed for this panel.
  /// </summary>
  /// <param name="containerSize">The size of the container.</param>
  /// <param name="layoutMode">The control group's layout mode.</param>
  /// <returns>The post-container size.</returns>
  private Size DoNormalArrange(Size containerSize, RibbonGroupPanelLayoutMode layoutMode) {
    // The rects are cleared each pass, so Render draws nothing when no separators qualify.
    this.separatorRects = null;

    var width = 0d;
    var separatorCount = 0;
    var previousTrailingExtent = 0d;
    var isStacking = layoutMode == RibbonGroupPanelLayoutMode.Stacking;
    var visibleChildren = this.Children.Where((e) => e.IsVisible).ToList();
    for (int i = 0; i < visibleChildren.Count; i++) {
      var child = visibleChildren[i];
      BarsHelper.GetSpacerExtentAroundChild(child, out var leadingExtent, out var trailingExtent);

      // The count goes up for every child here, including zero-width ones, unlike in the measure
      // pass. Spacing is still skipped before zero-width children.
      if (separatorCount++ > 0 && child.DesiredSize.Width > 0) {
        if (isStacking && GetStackingSeparatorType(visibleChildren, i) == SeparatorType.LeadingTrailing) {
          // A stacking separator takes at least 6 on each side plus its 1-pixel line. Otherwise
          // the gap between items is at least 2. These values must match DoNormalMeasure or the
          // arranged width will differ from the measured width.
          var lastExtent = Math.Max(6, Math.Max(previousTrailingExtent, leadingExtent));
          this.separatorRects ??= [];
          // The separator line is inset 7 from the top and bottom, and its height is clamped to
          // zero on short panels.
          this.separatorRects.Add(new(width + lastExtent, 7, 1, Math.Max(0, containerSize.Height - 14)));
          width += 1 + lastExtent * 2;
        }
        else
          width += Math.Max(2, Math.Max(previousTrailingExtent, leadingExtent));
      }

      var childRect = new Rect(width,
        ((containerSize.Height - child.DesiredSize.Height) / 2).Round(),
        child.DesiredSize.Width,
        child.DesiredSize.Height);
      this.ArrangeChildWithAnimation(child, childRect);

      width += child.DesiredSize.Width;
      previousTrailingExtent = trailingExtent;
    }

    width = Math.Ceiling(width);

    return new(width, containerSize.Height);
  }

  /// <summary>
  /// Triggers the arrange operations for a vertical (3 rows) layout mode.
  /// </summary>
  /// <param name="availableSize">The available size for arrangment.</param>
  /// <returns>The post-container size.</returns>
  private Size DoThreeRowArrange(Size availableSize) {
    var children = this.GetOrderedVisibleChildren(isThreeRow: true);
    // Rows are spaced evenly: top at 0, middle centered, bottom flush with the bottom edge. For a
    // height of 70, rowHeight is 22 and the offsets are 0, 24 and 48.
    var rowHeight = Math.Ceiling((availableSize.Height - 4) / 3);
    var offsets = new [] {
      0,
      Math.Round((availableSize.Height - rowHeight) / 2),
      Math.Round(availableSize.Height - rowHeight)
    };
    return this.DoMultirowArrange(availableSize, children, offsets);
  }

  /// <summary>
  /// Triggers the arrange operations for a two-row layout mode.
  /// </summary>
  /// <param name="availableSize">The available size for arrangment.</param>
  /// <returns>The post-container size.</returns>
  private Size DoTwoRowArrange(Size availableSize) {
    var children = this.GetOrderedVisibleChildren(isThreeRow: false);
    var rowHeight = Math.Ceiling((availableSize.Height - 4) / 3);
    // Two rows are inset from the top and bottom by about 40% of a row height. For a height of 70,
    // rowHeight is 22, rowOffset is 9, and the offsets are 9 and 39.
    var rowOffset = Math.Max(0, Math.Ceiling(rowHeight / 2.5));
    var offsets = new [] {
      Math.Round(rowOffset),
      Math.Round(availableSize.Height - rowOffset - rowHeight)
    };
    return this.DoMultirowArrange(availableSize, children, offsets);
  }

  /// <summary>
  /// Triggers the arrange operations for a multi-row layout mode (two or three rows).
  /// </summary>
  /// <param name="availableSize">The available size for arrangment.</param>
  /// <param name="children">The sorted children being arranged.</param>
  /// <param name="rowOffsets">The Y offsets for rows.</param>
  /// <returns>The post-container size.</returns>
  private Size DoMultirowArrange(Size availableSize, IList<Control> children, double[] rowOffsets) {
    this.separatorRects = new();
    // First pass: this sums each row's natural width (leading extents plus child widths) before
    // any stretch is added. Those sums fix the widest row and the debt for every other row.
    double[] currentStlletRowWidths = new double[rowOffsets.Length];

    // Arrange main elements
    var starSizedChildPerRow = new ISupportsStarSizing?[rowOffsets.Length];
    // The row band is one third of the height after a 4-pixel allowance. For a height of 70 that
    // gives 22 per band. Children are centered inside their band.
    var rowExtent = (availableSize.Height - 4) / 3;
    var isThreeRow = rowOffsets.Length == 3;
    for (int i = 0; i < children.Count; i++) {
      var child = children[i];
      var rowIndex = GetRowIndex(child);

      var leadingExtent = GetLeadingExtentForChild(children, i, isThreeRow, out _);
      currentStlletRowWidths[rowIndex] += leadingExtent + child.DesiredSize.Width;

      // Only the first star-sizable child in each row receives that row's stretch.
      if (child is ISupportsStarSizing t && t.IsStarSizingAllowed && starSizedChildPerRow[rowIndex] == null)
        starSizedChildPerRow[rowIndex] = t;
    }

    var maxWidth = Math.Ceiling(currentStlletRowWidths.Max());
    var currentRowWidths = new double[rowOffsets.Length];
    for (int i = 0; i < children.Count; i++) {
      var child = children[i];
      var rowIndex = GetRowIndex(child);

      var leadingExtent = GetLeadingExtentForChild(children, i, isThreeRow, out var sepType);

      // The separator sits 2 past the current row width, inside the fixed 5 that
      // GetLeadingExtentForChild returns for LeadingTrailing. It is inset 2 from the top and
      // bottom of the row band.
      if (sepType == SeparatorType.LeadingTrailing)
        this.separatorRects.Add(new(currentRowWidths[rowIndex] + 2, rowOffsets[rowIndex] + 2, 1, Math.Max(0, rowExtent - 4)));

      currentRowWidths[rowIndex] += leadingExtent;
      var childTopOffset = Math.Ceiling(rowOffsets[rowIndex] + ((rowExtent - child.DesiredSize.Height) / 2));
      var childRect = new Rect(
        currentRowWidths[rowIndex],
        childTopOffset,
        child.DesiredSize.Width,
        child.DesiredSize.Height);
      currentRowWidths[rowIndex] += child.DesiredSize.Width;

      if (starSizedChildPerRow[rowIndex] == child) {
        // The debt is the gap between this row's natural width and the widest row. For example,
        // with rows of 120 and 95, the star child in the 95 row is widened by 25 and later
        // children shift right by the same amount.
        var debt = Math.Max(0, maxWidth - currentStlletRowWidths[rowIndex]);
        if (debt > 0) {
          childRect = childRect.WithWidth(childRect.Width + debt);
          currentRowWidths[rowIndex] += debt;
        }
      }

      this.ArrangeChildWithAnimation(child, childRect);
    }

    return new(maxWidth, availableSize.Height);
  }

  /// <summary>
  /// Triggers the measurement operations for a vertical (3 rows) layout mode.
  /// </summary>
  /// <param name="availableSize">The available size for arrangment.</param>
  /// <returns>The post-container size.</returns>
  private Size DoThreeRowMeasure(Size availableSize) {
    // Distribute the children between the top and bottom rows
    var children = this.GetOrderedVisibleChildren(isThreeRow: true);
    // Passing 2 places the children only in rows 0 and 2. Row 1 starts empty and is filled only by
    // the loop below, which pulls children across the boundary between the two outer rows.
    ArrangeRowAssignments(availableSize, children, 2);
    var cellSizes = MeasureMultirowChildren(children, true);

    // Locate the first child that is not in the top row
    var firstLowerIndex = -1;
    for (var i = 0; i < children.Count; i++) {
      if (GetRowIndex(children[i]) > 0) {
        firstLowerIndex = i;
        break;
      }
    }

    // Move children around the boundary into the middle row while that lightens the row they come from
    if (firstLowerIndex != -1) {
      var upperIndex = firstLowerIndex - 1;
      var lowerIndex = firstLowerIndex;
      while (upperIndex >= 0 && lowerIndex < children.Count) {
        int index;
        // Takes from the top row, walking left from the boundary, while the top row is wider than
        // the bottom row. Otherwise it takes from the bottom row, walking right. The guards keep
        // index 0 and the last child from ever leaving their outer rows.
        if (upperIndex > 0 && cellSizes[0].Width > cellSizes[2].Width)
          index = upperIndex--;
        else if (lowerIndex < children.Count - 1)
          index = lowerIndex++;
        else
          break;

        var child = children[index];
        var rowIndex = GetRowIndex(child);
        // Moves a top-row child into the middle row only when the top row stays wider than the
        // middle row after losing it. The child's own leading extent is removed with it, and its
        // extent at index + 1 is added to the middle row, because the middle row takes the child
        // next to the boundary.
        if (rowIndex == 0 && cellSizes[0].Width - child.DesiredSize.Width > cellSizes[1].Width) {
          var removedExtent = GetLeadingExtentForChild(children, index, true, out _);
          cellSizes[0] = cellSizes[0].WithWidth(cellSizes[0].Width - (child.DesiredSize.Width + removedExtent));
          SetRowIndex(child, 1);
          var addedExtent = GetLeadingExtentForChild(children, index + 1, true, out _);
          cellSizes[1] = cellSizes[1].WithWidth(cellSizes[1].Width + (child.DesiredSize.Width + addedExtent));
        }
        else if (rowIndex == 2 && cellSizes[2].Width - child.DesiredSize.Width > cellSizes[1].Width) {
          var removedExtent = GetLeadingExtentForChild(children, index + 1, true, out _);
          cellSizes[2] = cellSizes[2].WithWidth(cellSizes[2].Width - (child.DesiredSize.Width + removedExtent));
          SetRowIndex(child, 1);
          var addedExtent = GetLeadingExtentForChild(children, index, true, out _);
          cellSizes[1] = cellSizes[1].WithWidth(cellSizes[1].Width + (child.DesiredSize.Width + addedExtent));
        }
        else
          break;
      }
    }

    // Runs after row balancing so that the star children are measured against the final row
    // widths.
    this.MeasureStarSizedRows(availableSize, children, cellSizes);

    return new(
      Math.Ceiling(Math.Max(cellSizes[0].Width, Math.Max(cellSizes[1].Width, cellSizes[2].Width))),
      (Math.Max(Math.Max(cellSizes[0].Height, cellSizes[1].Height), cellSizes[2].Height) * 3) + 4);
  }

  /// <summary>
  /// Triggers the measurement operations for a normal (single line) layout mode.
  /// </summary>
  /// <param name="availableSize">The available size for arrangment.</param>
  /// <param name="layoutMode">The control group's layout mode.</param>
  /// <returns>The post-container size.</returns>
  private Size DoNormalMeasure(Size availableSize, RibbonGroupPanelLayoutMode layoutMode) {
    var totalWidth = 0d;
    var totalHeight = 0d;
    var separatorCount = 0;
    var previousTrailingExtent = 0d;
    var isStacking = layoutMode == RibbonGroupPanelLayoutMode.Stacking;
    var visibleChildren = this.Children.Where((e) => e.IsVisible).ToList();

    foreach (var child in visibleChildren) {
      // Children get unbounded width so that each reports its natural width in a single line.
      child.Measure(new(double.PositiveInfinity, availableSize.Height));
    }

    for (int i = 0; i < visibleChildren.Count; i++) {
      var child = visibleChildren[i];
      // Zero-width children add no spacing and do not advance the separator count.
      if (child.DesiredSize.Width > 0) {
        BarsHelper.GetSpacerExtentAroundChild(child, out var leadingExtent, out var trailingExtent);

        if (separatorCount++ > 0) {
          if (isStacking && GetStackingSeparatorType(visibleChildren, i) == SeparatorType.LeadingTrailing)
            totalWidth += 1 + (2 * Math.Max(6, Math.Max(previousTrailingExtent, leadingExtent)));
          else
            totalWidth += Math.Max(2, Math.Max(previousTrailingExtent, leadingExtent));
        }

        totalWidth += child.DesiredSize.Width;
        totalHeight = Math.Max(totalHeight, child.DesiredSize.Height);
        previousTrailingExtent = trailingExtent;
      }
    }

    totalWidth = Math.Ceiling(totalWidth);

    return new(totalWidth, totalHeight);
  }

  /// <summary>
  /// Triggers the measurement operations for a horizontal (2 rows) layout mode.
  /// </summary>
  /// <param name="availableSize">The available size for arrangment.</param>
  /// <returns>The post-container size.</returns>
  private Size DoTwoRowMeasure(Size availableSize) {
    var children = this.GetOrderedVisibleChildren(isThreeRow: false);
    ArrangeRowAssignments(availableSize, children, 1);
    var cellSizes = MeasureMultirowChildren(children, false);
    this.MeasureStarSizedRows(availableSize, children, cellSizes);

    return new(
      Math.Ceiling(Math.Max(cellSizes[0].Width, cellSizes[1].Width)),
      (Math.Max(cellSizes[0].Height, cellSizes[1].Height) * 3) + 4);
  }

  /// <summary>
  /// Measures the width and height of each row from the current row assignments of the provided children.
  /// </summary>
  /// <param name="children">The set of all children being considered.</param>
  /// <param name="isThreeRow">Whether the layout mode is three-rows.</param>
  /// <returns>Array of <see cref="Size"/> objects representing the row width and height.</returns>
  [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
  private static Size[] MeasureMultirowChildren(IList<Control> children, bool isThreeRow) {
    var rowWidths = new Size[isThreeRow ? 3 : 2];

    for (var j = 0; j < children.Count; j++) {
      var child = children[j];
      var rowSet = GetRowIndex(child);
      var rowSize = rowWidths[rowSet];
      var leadingExtent = GetLeadingExtentForChild(children, j, isThreeRow, out _);

      rowWidths[rowSet] = new(
        rowSize.Width + leadingExtent + child.DesiredSize.Width,
        Math.Max(rowSize.Height, child.DesiredSize.Height));
    }

    return rowWidths;
  }

  /// <summary>
  /// Gets the leading extent for a child at the provided index, including additional extent from separators.
  /// </summary>
  /// <param name="children">The ordered list of visible children.</param>
  /// <param name="index">The desired index to evaluate.</param>
  /// <param name="isThreeRow">Whether the layout mode is three-rows.</param>
  /// <param name="separatorType">The kind of separator used for the child at the specified index.</param>
  /// <returns>The leading extent of the child at the specified index.</returns>
  private static double GetLeadingExtentForChild(IList<Control> children, int index, bool isThreeRow, out SeparatorType separatorType) {
    separatorType = GetSeparatorType(children, index, isThreeRow);

    switch (separatorType) {
      case SeparatorType.LeadingTrailing:
        return 5;
      case SeparatorType.LeadingOnly:
        if (index > 0) {
          BarsHelper.GetSpacerExtentAroundChild(children[index - 1], out _, out var trailingExtent);
          BarsHelper.GetSpacerExtentAroundChild(children[index], out var leadingExtent, out _);
          // The gap is the larger of the previous child's trailing spacer and this child's leading
          // spacer, with a minimum of 2.
          return Math.Max(2, Math.Max(trailingExtent, leadingExtent));
        }
        return 0;
      default:
        return 0;
    }
  }

  /// <summary>
  /// Gets the type of separator to use based on the provided set of children and the parent layout mode.
  /// </summary>
  /// <param name="children">The ordered list of visible children.</param>
  /// <param name="index">The desired index to evaluate.</param>
  /// <param name="isThreeRow">Whether the layout mode is three-rows.</param>
  /// <returns>Type of separator to use.</returns>
  private static SeparatorType GetSeparatorType(IList<Control> children, int index, bool isThreeRow) {
    if (index <= 0 || index >= children.Count)
      return SeparatorType.Neither;

    Control? predecessorControl = null;
    // The scan skips invisible predecessors, although the lists passed in here hold only visible
    // children.
    for (var j = index - 1; predecessorControl == null && j >= 0; j--) {
      var tempChild = children[j];
      if (tempChild.IsVisible)
        predecessorControl = tempChild;
    }

    // A separator or gap is placed only between neighbors that share a row. The first child of a
    // row gets no leading extent.
    if (predecessorControl != null && GetRowIndex(predecessorControl) == GetRowIndex(children[index])) {
      // Non-group children always allow a separator. A group can restrict separators to the
      // three-row or two-row mode, or turn them off. A separator needs both neighbors to allow it;
      // otherwise only a spacing gap is used.
      var predecessorSeparates = predecessorControl is not RibbonControlGroup predecessor
        ? true
        : predecessor.SeparatorMode switch {
          RibbonControlGroupSeparatorMode.Never => false,
          RibbonControlGroupSeparatorMode.MultiRowThreeRowOnly => isThreeRow,
          RibbonControlGroupSeparatorMode.MultiRowTwoRowOnly => !isThreeRow,
          _ => true,
        };

      if (predecessorSeparates &&
        (children[index] is RibbonControlGroup successor
          ? successor.SeparatorMode switch {
            RibbonControlGroupSeparatorMode.Never => false,
            RibbonControlGroupSeparatorMode.MultiRowThreeRowOnly => isThreeRow,
            RibbonControlGroupSeparatorMode.MultiRowTwoRowOnly => !isThreeRow,
            _ => true,
          }
        : true))
        return SeparatorType.LeadingTrailing;

      return SeparatorType.LeadingOnly;
    }


    return SeparatorType.Neither;
  }

  /// <summary>
  /// Gets the type of separator to use for a child in a normal (single line) layout that is stacking.
  /// </summary>
  /// <param name="children">The ordered list of visible children.</param>
  /// <param name="index">The desired index to evaluate.</param>
  /// <returns>Type of separator to use.</returns>
  private static SeparatorType GetStackingSeparatorType(IList<Control> children, int index) {
    if (index <= 0 || index >= children.Count)
      return SeparatorType.Neither;

    Control? predecessorControl = null;
    for (var j = index - 1; predecessorControl == null && j >= 0; j--) {
      var tempChild = children[j];
      if (tempChild.IsVisible)
        predecessorControl = tempChild;
    }

    if (predecessorControl != null) {
      var successorControl = children[index];

      // Here null means the neighbor is not a group and has no preference. A separator is drawn
      // only when neither neighbor refuses it and at least one is a group that requests it. Two
      // plain controls therefore get no separator.
      bool? predecessorSeparates = predecessorControl is RibbonControlGroup predecessor
        ? predecessor.SeparatorMode switch {
          RibbonControlGroupSeparatorMode.Always => true,
          RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize
            => BarControlService.GetVariantSize(predecessorControl) != BarControlService.GetVariantSize(successorControl),
          RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize
            => BarControlService.GetVariantSize(predecessorControl) == BarControlService.GetVariantSize(successorControl),
          _ => false,
        }
        : (bool?)null;

      if (predecessorSeparates != false) {
        bool? successorSeparates = successorControl is RibbonControlGroup successor
          ? successor.SeparatorMode switch {
            RibbonControlGroupSeparatorMode.Always => true,
            RibbonControlGroupSeparatorMode.StackingNeighborDifferentVariantSize
              => BarControlService.GetVariantSize(predecessorControl) != BarControlService.GetVariantSize(successorControl),
            RibbonControlGroupSeparatorMode.StackingNeighborSameVariantSize
              => BarControlService.GetVariantSize(predecessorControl) == BarControlService.GetVariantSize(successorControl),
            _ => false,
          }
          : (bool?)null;

        if (successorSeparates != false && (predecessorSeparates == true || successorSeparates == true))
          return SeparatorType.LeadingTrailing;
      }
    }

    return SeparatorType.Neither;
  }

  /// <summary>
  /// Gets the visible children in row and column order.
  /// </summary>
  /// <param name="isThreeRow">If <see langword="true"/>, assume three-rows (and take the <see
  /// cref="RibbonMultiRowControlGroup.ThreeRowItemSortOrder" />)</param>
  /// <returns>The order <see cref="Control" /> objects hosted by this panel.</returns>
  private IList<Control> GetOrderedVisibleChildren(bool isThreeRow) {
    var childrenCount = this.Children.Count;
    IList<int>? externalOrdering = null;

    if (isThreeRow) {
      externalOrdering = new List<int>();

      var sortOrder = this.Owner?.ThreeRowItemSortOrder;
      if (sortOrder != null) {
        foreach (var i in sortOrder) {
          // Sort-order entries that are out of range or repeated are ignored. Indices left
          // unlisted are appended in their natural order, so every child appears exactly once.
          if (i >= 0 && i < childrenCount && !externalOrdering.Contains(i))
            externalOrdering.Add(i);
        }
      }

      for (var i = 0; i < childrenCount; i++) {
        if (!externalOrdering.Contains(i))
          externalOrdering.Add(i);
      }
    }

    // Now loop through the external ordering and use it to set the child controls ordering
    var childOrdering = new List<Control>(childrenCount);
    for (var i = 0; i < childrenCount; i++) {
      // Invisible children are dropped after ordering, so positions in the sort order refer to
      // indices in Children, not to visible positions.
      var childIndex = isThreeRow ? externalOrdering![i] : i;
      var child = this.Children[childIndex];
      if (child.IsVisible)
        childOrdering.Add(child);
    }

    return childOrdering;
  }

  /// <summary>
  /// Arranges the rows for the provided children based on the provided available size and row count
  /// (2 or 3).
  /// </summary>
  /// <param name="availableSize">The available arrangment size.</param>
  /// <param name="children">The ordered set of children to be distributed.</param>
  /// <param name="rowCount">The index of the last row; children are distributed between the first row and this row.</param>
  /// <returns>Array of <see cref="Size"/> objects representing the row width and height.</returns>
  [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
  private static Size[] ArrangeRowAssignments(Size availableSize, IList<Control> children, int rowCount) {
    // Every child is measured before row assignment because the balancing reads DesiredSize.
    foreach (var child in children)
      child.Measure(availableSize);

    // The rowCount parameter is the index of the last row, so there are rowCount + 1 width slots.
    // Middle slots stay zero here.
    var rowWidths = new Size[rowCount + 1];
    var i = 0;
    var j = children.Count - 1;
    while (i <= j) {
      // This is a greedy two-ended fill. Whichever outer row is narrower takes the next child from
      // its own end: row 0 takes from the front and the last row takes from the back. This keeps
      // the order of the list, with the top row as a prefix and the bottom row as a suffix.
      bool isFirstLargerThanI = rowWidths[0].Width <= rowWidths[rowCount].Width;
      var child = children[isFirstLargerThanI ? i++ : j--];
      var rowToTakeIt = isFirstLargerThanI ? 0 : rowCount;
      SetRowIndex(child, rowToTakeIt);
      rowWidths[rowToTakeIt] = new(rowWidths[rowToTakeIt].Width + child.DesiredSize.Width,
        Math.Max(rowWidths[rowToTakeIt].Height, child.DesiredSize.Height));
    }

    return rowWidths;
  }

  /// <summary>
  /// Applies the measured desired size of the provided children to each star-sizeable control to
  /// bridge the disparity between column headers in vertical layouts.
  /// </summary>
  /// <param name="availableSize">The available layout size.</param>
  /// <param name="children">The children being arranged.</param>
  /// <param name="rowWidths">The widths of each calculated row.</param>
  [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
  private void MeasureStarSizedRows(Size availableSize, IList<Control> children, Size[] rowWidths) {
    var starSizedChildPerRow = new ISupportsStarSizing?[rowWidths.Length];

    for (var j = 0; j < children.Count; j++) {
      var child = children[j];
      if (child is ISupportsStarSizing t && t.IsStarSizingAllowed && starSizedChildPerRow[GetRowIndex(child)] == null)
        starSizedChildPerRow[GetRowIndex(child)] = t;
    }

    // A star child is re-measured with its own width plus the debt, so its DesiredSize already
    // includes the stretch that the arrange pass applies.
    var maxWidth = Math.Ceiling(rowWidths.Select((s) => s.Width).Max());
    for (var i = 0; i < rowWidths.Length; ++i) {
      if (starSizedChildPerRow[i] is Control c) {
        var debt = Math.Max(0, maxWidth - rowWidths[i].Width);
        if (debt > 0)
          c.Measure(new(c.DesiredSize.Width + debt, availableSize.Height));
      }
    }
  }

  /// <summary>
  /// Called to arrange the children of the panel.
  /// </summary>
  /// <param name="finalSize">Size the panel should use to arrange its children.</param>
  /// <returns>
  /// The actual size that is used after the children are arranged in layout.
  /// </returns>
  protected override Size ArrangeOverride(Size finalSize) {
    var layoutMode = this.GetLayoutMode();

    var size = layoutMode switch {
      RibbonGroupPanelLayoutMode.TwoRow => this.DoTwoRowArrange(finalSize),
      RibbonGroupPanelLayoutMode.ThreeRow => this.DoThreeRowArrange(finalSize),
      _ => this.DoNormalArrange(finalSize, layoutMode),
    };

    // Reports the content width to an enclosing scroll presenter, because the returned value is
    // always finalSize.
    if (this.FindAncestorOfType<ScrollableOverflowPresenter>() is { } scrollablePresenter)
      scrollablePresenter.ChildExtent = size.Width;

    // Returns finalSize rather than the computed width.
    return finalSize;
  }

  /// <summary>
  /// Measures the child elements of a <see cref="T:Avalonia.Controls.Panel"/> to
  /// prepare for arranging them during the <see cref="M:Avalonia.Layout.Layoutable.ArrangeCore(Avalonia.Rect)" /> pass.
  /// </summary>
  /// <param name="availableSize">
  /// The available space that a parent element can allocate a child control.
  /// </param>
  /// <returns>
  /// A <see cref="T:Avalonia.Size"/> that represents the size that is required to arrange child content.
  /// </returns>
  protected override Size MeasureOverride(Size availableSize) {
    var layoutMode = this.GetLayoutMode();

    var desiredSize = layoutMode switch {
      RibbonGroupPanelLayoutMode.TwoRow => this.DoTwoRowMeasure(availableSize),
      RibbonGroupPanelLayoutMode.ThreeRow => this.DoThreeRowMeasure(availableSize),
      _ => this.DoNormalMeasure(availableSize, layoutMode),
    };

    return desiredSize;
  }

  /// <summary>
  /// Gets the layout mode from the owner's control group.
  /// </summary>
  /// <returns>The layout mode.</returns>
  private RibbonGroupPanelLayoutMode GetLayoutMode() => this.Owner?.PanelLayoutMode ?? RibbonGroupPanelLayoutMode.Stacking;

  /// <summary>
  /// The kind of separator to use between items.
  /// </summary>
  private enum SeparatorType {

    /// <summary>
    /// No separator.
    /// </summary>
    Neither,

    /// <summary>
    /// Leading extent only.
    /// </summary>
    LeadingOnly,

    /// <summary>
    /// Leading and trailing extent.
    /// </summary>
    LeadingTrailing,
  }
}
