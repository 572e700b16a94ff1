using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a panel that arranges the controls of a <see cref="RibbonControlGroup"/> in a row or in a table of up to three rows.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class RibbonControlGroupPanel : AnimatedPanelBase, IOrientedElement
	{
		
		/// <summary>
		/// Identifies the <see cref="Orientation"/> property.
		/// </summary>
		public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<RibbonControlGroupPanel, Orientation>("Orientation", Orientation.Horizontal);
		
		/// <summary>
		/// Header rects of the visible children in the last table arrangement, indexed by visible
		/// position. An empty array means nothing was arranged as a table.
		/// </summary>
		private Rect[] horizontalTrisectedChildRects;
		
		/// <summary>
		/// Gets the owning <see cref="RibbonControlGroup"/>.
		/// </summary>
		/// <value>The owning <see cref="RibbonControlGroup"/>.</value>
		internal RibbonControlGroup Owner => TemplatedParent as RibbonControlGroup;
		
		/// <summary>
		/// Gets or sets the orientation, indicating the direction that children are stacked.
		/// </summary>
		/// <value>The orientation, indicating the direction that children are stacked.</value>
		public Orientation Orientation {
			get => GetValue(OrientationProperty);
			private set => SetValue(OrientationProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether the children have been arranged in a table of rows.
		/// </summary>
		/// <value><c>true</c> if the children have been arranged in a table of rows; otherwise, <c>false</c>.</value>
		private bool IsArrangedAsTable => ((horizontalTrisectedChildRects?.Length ?? 0) != 0) && (this.Orientation == Orientation.Vertical);
		
		/// <summary>
		/// Gets the owning ribbon.
		/// </summary>
		/// <value>The owning ribbon.</value>
		private Ribbon Ribbon => BarsHelper.GetRootBarControlVisualAncestor(Owner) as Ribbon;
		
		/// <summary>
		/// Arranges the children in a single row.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		private Size ArrangeChildrenHorizontal(Size finalSize) {
			// Calculate how much the content needs to fill, and locate the first star-sized spacer
			double extent = 0d;
			double spacing = 0d;
			int count = 0;
			Control spacer = null;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					BarsHelper.GetSpacerExtentAroundChild(child, out var topSpacing, out var bottomSpacing);
					if (count++ > 0)
						extent += Math.Max(2d, Math.Max(spacing, topSpacing));
					extent += child.DesiredSize.Width;
					spacing = bottomSpacing;

					// Only the first star-sized child takes up the leftover width. Later
					// star-sized children keep their desired width.
					if ((spacer == null) && (child is ISupportsStarSizing sss) && (sss.IsStarSizingAllowed))
						spacer = child;
				}
			}
			
			// Arrange children
			double current = 0d;
			count = 0;
			spacing = 0d;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					// Calculate spacing before the child
					BarsHelper.GetSpacerExtentAroundChild(child, out var topSpacing, out var bottomSpacing);
					if (count++ > 0)
						current += Math.Max(2d, Math.Max(spacing, topSpacing));
					
					// Determine rect to use
					var rect = new Rect(current, ((finalSize.Height - child.DesiredSize.Height) / 2d).Round(), child.DesiredSize.Width, child.DesiredSize.Height);
					if (child == spacer) {
						// If the children already overflow the final width, the leftover is zero
						// and the spacer keeps its desired width instead of shrinking.
						var amountToStar = Math.Max(0d, finalSize.Width - extent);
						if (amountToStar > 0d)
							rect = rect.WithWidth(rect.Width + amountToStar);
					}

					// Arrange child
					this.ArrangeChildWithAnimation(child, rect, false);
					// The running position advances by the stretched width, so children after the
					// spacer shift right by the leftover amount.
					current += rect.Width;

					// Set spacing after child
					spacing = bottomSpacing;
				}

				// Set the external header rect
				SetHostRect(child, default);
			}
			return finalSize;
		}

		/// <summary>
		/// Arranges the children in columns of up to three rows.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		private Size ArrangeChildTable(Size finalSize) {
			// Calculate the size of each column
			var maxHeaderWidth = this.CalculateMaxHeaderWidth();
			var visibleChildCount = this.Children.Where(e => e.IsVisible).Count();
			horizontalTrisectedChildRects = new Rect[visibleChildCount];
			var headerWidths = new double[visibleChildCount];
			// One column per started group of three visible children. For example, 7 children give
			// (7-1)/3+1 = 3 columns, and 0 children still give one empty column.
			var columnSizes = new Size[Math.Max(0, visibleChildCount - 1) / 3 + 1];

			int index = 0;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					var column = index / 3;
					var columnSize = columnSizes[column];
					// Every child that has a header gets the widest header's width, so the
					// controls in a column start at the same x.
					var headerWidth = (GetHeaderWidth(child) > 0d ? maxHeaderWidth : 0d);
					headerWidths[index] = headerWidth;

					columnSize = columnSize.WithWidth(Math.Max(columnSize.Width, headerWidth + child.DesiredSize.Width));
					if (columnSize.Height > 0d)
						columnSize = columnSize.WithHeight(columnSize.Height + 2d);
					columnSize = columnSize.WithHeight(columnSize.Height + child.DesiredSize.Height);
					columnSizes[column] = columnSize;

					index++;
				}
			}
			// Columns are separated by 2. For example, column widths 40 and 60 give 40+60+2 = 102.
			var totalWidth = columnSizes.Sum(s => s.Width) + (columnSizes.Length - 1) * 2d;

			// Determine the row positions
			double rowHeight = (finalSize.Height - 4d) / 3d;
			// These are the row tops. The first row is flush with the top, the last is flush with
			// the bottom, and the middle row is centered between them, so the spacing stays even
			// after rounding.
			var childHeightTable = new double[] { 0d, Math.Round((finalSize.Height - rowHeight) / 2d), Math.Round(finalSize.Height - rowHeight) };
			var horizontalContentAlignment = this.Owner?.HorizontalContentAlignment ?? HorizontalAlignment.Left;
			
			// Arrange children
			double width = 0d;
			int currentColumn = 0;
			index = 0;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					var column = index / 3;
					var columnSize = columnSizes[column];

					// Move to the next column, adding spacing between columns
					if (column != currentColumn) {
						width += columnSizes[currentColumn].Width + 2d;
						currentColumn = column;
					}

					var row = index - column * 3;
					var headerWidth = headerWidths[index];
					// The child is centered vertically within its row band and rounded up to a
					// whole pixel.
					var topOffset = Math.Ceiling(childHeightTable[row] + (rowHeight - child.DesiredSize.Height) / 2d);
					var rect = new Rect(width + headerWidth, topOffset, child.DesiredSize.Width, child.DesiredSize.Height);
					
					// Adjust alignment
					var availableWidth = columnSize.Width - headerWidth;
					if (horizontalContentAlignment == HorizontalAlignment.Center)
						rect = rect.WithX(rect.X + Math.Floor((availableWidth - rect.Width) / 2d));
					else if (horizontalContentAlignment == HorizontalAlignment.Right)
						rect = rect.WithX(rect.X + (availableWidth - rect.Width));
					else if (horizontalContentAlignment == HorizontalAlignment.Stretch)
						rect = rect.WithWidth(availableWidth);

					// Arrange child
					this.ArrangeChildWithAnimation(child, rect, false);

					// Set the external header rect
					horizontalTrisectedChildRects[index] = new Rect(width, topOffset, headerWidth, child.DesiredSize.Height);
					SetHostRect(child, horizontalTrisectedChildRects[index]);

					index++;
				}
				else {
					// Set the external header rect
					SetHostRect(child, default);
				}
			}
			return new Size(totalWidth, finalSize.Height);
		}
		
		/// <summary>
		/// Arranges the content.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// The table path recomputes the header rects, but its returned width is discarded. The
			// panel always reports the final size it was given.
			if (this.Orientation == Orientation.Horizontal)
				this.ArrangeChildrenHorizontal(finalSize);
			else
				this.ArrangeChildTable(finalSize);
			return finalSize;
		}
		
		/// <summary>
		/// Initializes the orientation from the owner.
		/// </summary>
		private void Initialize() {
			// The orientation is copied from the owning group on every measure pass, so arrange
			// always uses the mode that the last measure used.
			this.Orientation = this.Owner?.Orientation ?? Orientation.Horizontal;
		}

		/// <summary>
		/// Measures the content.
		/// </summary>
		/// <param name="availableSize">The available size that this object can give to child objects. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		protected override Size MeasureOverride(Size availableSize) {
			// Get orientation
			this.Initialize();

			// Handle horizontal control group
			if (this.Orientation == Orientation.Horizontal)
				return this.MeasureChildrenHorizontal(availableSize);

			// Handle vertical control group
			return this.MeasureChildTable(availableSize);
		}

		/// <summary>
		/// Measures the children in a single row.
		/// </summary>
		/// <param name="availableSize">The available size that this object can give to child objects. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		private Size MeasureChildrenHorizontal(Size availableSize) {
			// Get starting measurements
			double width = 0d;
			double height = 0d;
			double spacing = 0d;

			// Measure
			var isSpacerRequiredBefore = (bool?)null;
			var isSpacerRequiredAfter = false;
			
			int count = 0;
			Control spacer = null;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					// Measure the child, deferring the first star-sized child until the remaining width is known
					if ((spacer == null) && (child is ISupportsStarSizing sss) && (sss.IsStarSizingAllowed))
						spacer = child;
					else
						child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
					
					// Get spacing
					BarsHelper.GetSpacerExtentAroundChild(child, out var topSpacing, out var bottomSpacing);
					if (!isSpacerRequiredBefore.HasValue)
						isSpacerRequiredBefore = (topSpacing > 0d);
					isSpacerRequiredAfter = (bottomSpacing > 0d);
					
					// Add width for spacing between objects
					if (count++ > 0)
						width += Math.Max(2d, Math.Max(spacing, topSpacing));

					// Update running width
					if (child != spacer)
						width += child.DesiredSize.Width;

					// Update running height
					if (child != spacer)
						height = Math.Max(height, child.DesiredSize.Height);

					spacing = bottomSpacing;
				}
			}

			// Measure the spacer with the remaining width
			if (spacer != null) {
				// The spacer is given only the width the other children and gaps leave over, and
				// no less than zero.
				spacer.Measure(new Size(Math.Max(0d, availableSize.Width - width), availableSize.Height));
				width += spacer.DesiredSize.Width;
				height = Math.Max(height, spacer.DesiredSize.Height);
			}
			
			// Provide a spacing suggestion to the owner
			if (this.Owner != null) {
				// The flags tell the owner whether the first child needs a leading spacer and
				// whether the last child needs a trailing offset.
				BarControlService.SetPanelSpacingSuggestion(this.Owner, (isSpacerRequiredBefore.GetValueOrDefault() ? PanelSpacingSuggestion.NeedsSpacer : PanelSpacingSuggestion.NoneRequired) |
					(isSpacerRequiredAfter ? PanelSpacingSuggestion.NeedsOffset : PanelSpacingSuggestion.NoneRequired));
			}
			
			return new Size(width, height);
		}
		
		/// <summary>
		/// Measures the children in columns of up to three rows.
		/// </summary>
		/// <param name="availableSize">The available size that this object can give to child objects. Infinity can be specified as a value to indicate that the object will size to whatever content is available.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child object allotted sizes.</returns>
		private Size MeasureChildTable(Size availableSize) {
			// Ensure header presenters are measured
			this.MeasureHeaderPresenters();

			// Get the maximum header width
			var maxHeaderWidth = this.CalculateMaxHeaderWidth();

			// Create an array
			var visibleChildCount = this.Children.Where(e => e.IsVisible).Count();
			var sizeArray = new Size[Math.Max(0, visibleChildCount - 1) / 3 + 1];
			double maximumElementHeight = 0d;

			// Go through controls and calculate the size
			int count = 0;
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					// Measure child
					child.Measure(new Size(double.PositiveInfinity, availableSize.Height));

					// Calculate the size of the column
					int column = count / 3;
					var item = sizeArray[column];

					// Determine this item width, including any header
					var headerWidth = (GetHeaderWidth(child) > 0d ? maxHeaderWidth : 0d);
					item = item.WithWidth(Math.Max(item.Width, headerWidth + child.DesiredSize.Width));

					// Add spacing between items
					if (item.Height > 0d)
						item = item.WithHeight(item.Height + 2d);

					// Adjust item height
					item = item.WithHeight(item.Height + child.DesiredSize.Height);

					// Assign size to array
					sizeArray[column] = item;

					// Update maximum height among all items
					maximumElementHeight = Math.Max(maximumElementHeight, child.DesiredSize.Height);

					count++;
				}
			}
			
			// sizeArray always holds at least one entry, so Max never runs on an empty sequence.
			double totalWidth = sizeArray.Sum(s => s.Width) + ((sizeArray.Length - 1) * 2d);
			double totalHeight = sizeArray.Max(s => s.Height);

			// If there is only one column, increase height because it is always 3 rows tall
			if (sizeArray.Length == 1) {
				// A single column is always sized as three rows. For example, one child of height
				// 20 adds 2 × (2 + 20) = 44 of height for the missing rows.
				var skippedRowCount = 3 - count;
				if (skippedRowCount > 0)
					totalHeight += skippedRowCount * (2d + maximumElementHeight);
			}

			// The table layout makes no spacing suggestion, so any suggestion left over from row
			// mode is removed.
			this.ClearValue(BarControlService.PanelSpacingSuggestionProperty);

			return new Size(totalWidth, totalHeight);
		}
		
		/// <summary>
		/// Measures the header presenters of all visible children.
		/// </summary>
		private void MeasureHeaderPresenters() {
			foreach (var child in this.Children) {
				if (child.IsVisible) {
					var headerPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(child);
					if (headerPresenter == null)
						continue;

					// Measure header presenter
					headerPresenter.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				}
			}
		}
		
		/// <summary>
		/// Gets the width of the header of the child.
		/// </summary>
		/// <param name="child">The child.</param>
		/// <returns>
		/// The width of the header of the child, or zero if the child is hidden or has no header.
		/// </returns>
		private static double GetHeaderWidth(Control child) => child.IsVisible ? (ExternalHeaderPresenter.GetExternalHeaderPresenter(child)?.DesiredSize.Width ?? 0d) : 0d;

		/// <summary>
		/// Gets the maximum header width of the children.
		/// </summary>
		/// <returns>
		/// The maximum header width of the children.
		/// </returns>
		private double CalculateMaxHeaderWidth() {
			double headerWidth = 0d;

			// Get the maximum header width
			foreach (var child in this.Children) {
				// Hidden children count as zero, so they never widen the shared header column.
				headerWidth = Math.Max(headerWidth, GetHeaderWidth(child));
			}

			return headerWidth;
		}

		/// <summary>
		/// Positions and sizes the header presenter of the child.
		/// </summary>
		/// <param name="child">The child.</param>
		/// <param name="rect">The header rect.</param>
		private static void SetHostRect(Control child, Rect rect) {
			var headerPresenter = ExternalHeaderPresenter.GetExternalHeaderPresenter(child);
			if (headerPresenter != null) {
				Canvas.SetLeft(headerPresenter, rect.X);
				Canvas.SetTop(headerPresenter, rect.Y);
				// Header presenters are positioned as Canvas children. An empty rect gives them a
				// zero requested size.
				headerPresenter.SetRequestedSize(rect.Size);
			}
		}
	}
}
