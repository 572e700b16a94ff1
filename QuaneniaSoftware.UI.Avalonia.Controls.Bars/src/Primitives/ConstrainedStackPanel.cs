using System;
using System.Linq;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.Collections;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.Properties.Bars;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives {
	/// <summary>
	/// A <see cref="StackPanel"/> whose desired size does not exceed the available size.
	/// </summary>
	[System.ComponentModel.ToolboxItem(false)]
	public class ConstrainedStackPanel : StackPanel, IOrientedElement {

		/// <summary>
		/// Initializes the class.
		/// </summary>
		static ConstrainedStackPanel() {

			// Override default orientation
			StackPanel.OrientationProperty.OverrideDefaultValue<ConstrainedStackPanel>(Orientation.Horizontal);
		}

		/// <summary>
		/// When overridden in a derived class, positions child elements and determines a size for a <see cref="T:Avalonia.Layout.Layoutable"></see> derived class.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the element is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize) {

			// Position the children
			double currentAdvance = 0;
			// Each visible child gets its own desired extent and the full final ascent, laid end
			// to end from the start. Children measured late in MeasureOverride may have been
			// squeezed, so their slots follow what they reported, not what finalSize could hold.
			foreach (Control child in this.Children) {
				if (child.IsVisible) {
					// Collapsed children take no slot and do not advance the position.
					Rect rect = this.CreateRect(currentAdvance, 0, this.GetSizeExtent(child.DesiredSize), this.GetSizeAscent(finalSize));
					child.Arrange(rect);
					currentAdvance += this.GetSizeExtent(child.DesiredSize);
				}
			}

			// The whole final size is reported even when the children use less, so the panel fills
			// its slot.
			return finalSize;
		}

		/// <summary>
		/// When overridden in a derived class, measures the size in layout required for child elements and determines a size for the FrameworkElement-derived class.
		/// </summary>
		/// <param name="availableSize">The available size that parent elements can give to the child elements.</param>
		/// <returns>The size that this object determines it needs during layout, based on its calculations of child element sizes.</returns>
		protected override Size MeasureOverride(Size availableSize) {

			// Get the extent without the borders or padding
			double extent = this.GetSizeExtent(availableSize);
			double ascent = this.GetSizeAscent(availableSize);

			// Measure the children from last to first
			double resultAscent = 0;
			double sizeExtent = 0;
			// Measuring runs from last to first, so later children claim space first and earlier
			// ones get what is left. With an extent of 100 and two children wanting 60 each, the
			// last gets 60 and the first is offered 40.
			for (int i = this.Children.Count - 1; i >= 0; i--) {
				Control child = this.Children[i];
				if (child.IsVisible) {
					child.Measure(this.CreateSize(extent, ascent));
					double childExtent = this.GetSizeExtent(child.DesiredSize);
					// Clamped at zero so an oversized child never gives earlier children a
					// negative extent. Once the space is used up, they are measured against zero.
					extent = Math.Max(0, extent - childExtent);
					sizeExtent += childExtent;
					resultAscent = Math.Max(resultAscent, this.GetSizeAscent(child.DesiredSize));
				}
			}

			// The extent is the sum of what the children report, so it can pass the available
			// extent only if a child reports more than it was offered. The ascent is the tallest
			// child.
			return this.CreateSize(sizeExtent, resultAscent);
		}

		/// <summary>
		/// Gets the orientation of the panel.
		/// </summary>
		/// <value>The orientation.</value>
		Orientation IOrientedElement.Orientation {
			get { return this.Orientation; }
		}
	}
}
