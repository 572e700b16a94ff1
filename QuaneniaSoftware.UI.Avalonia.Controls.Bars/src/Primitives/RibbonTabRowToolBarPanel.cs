using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a panel that arranges quick access toolbar items in the ribbon tab row.
	/// </summary>
	public class RibbonTabRowToolBarPanel : Panel
	{
		/// <summary>
		/// Arranges child elements within the specified bounds.
		/// </summary>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		/// <param name="finalSize">The size that this element uses to arrange its child elements.</param>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Children are laid out left to right at their desired widths, with a fixed 7 pixel
			// gap between visible items, and each one is stretched to the full row height.
			if (this.Children.Count > 0)
			{
				var x = 0d;
				foreach (var element in this.Children)
				{
					if (element.IsVisible)
					{
						// The gap goes only between items: with widths 20 and 30 the second starts
						// at 27, and collapsed children add neither width nor a gap.
						if (x > 0)
							x += 7d;
						element.Arrange(new Rect(x, 0, element.DesiredSize.Width, finalSize.Height));
						x += element.DesiredSize.Width;
					}
				}
			}
			// The full final size is returned even when the items take less width than was given.
			return finalSize;
		}

		/// <summary>
		/// Measures the child elements of an <see cref="T:System.Windows.Controls.Panel"/> in anticipation of arranging them during the <see cref="M:System.Windows.Controls.Panel.ArrangeOverride(System.Windows.Size)"/> pass.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Windows.Size"/> that represents the size that is required to arrange child content.
		/// </returns>
		/// <param name="availableSize">The size that this object can give to child objects. Infinity (<see cref="F:System.Double.PositiveInfinity"/>) can be specified as a value to indicate that the object will size to whatever content is available.</param>
		protected override Size MeasureOverride(Size availableSize)
		{
			// This must keep the same gap rule as ArrangeOverride, or the arranged items would
			// overrun the measured width.
			var x = 0d;
			var y = 0d;

			if (this.Children.Count > 0)
			{
				foreach (var element in this.Children)
				{
					if (!element.IsVisible)
						continue;

					// Determine constraint based on state
					element.Measure(new Size(double.PositiveInfinity, availableSize.Height));

					// The gap is added after measuring, so a first visible child with zero width
					// leaves x at 0 and the next child gets no gap in front of it.
					if (x > 0)
						x += 7d;

					x += element.DesiredSize.Width;
					y = Math.Max(y, element.DesiredSize.Height);
				}
			}
			// Height is that of the tallest visible child; with no visible children the panel asks
			// for zero size.
			return new Size(x, y);
		}
	}
}
