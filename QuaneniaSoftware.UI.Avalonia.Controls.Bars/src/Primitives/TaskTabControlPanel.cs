using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a panel that arranges tab buttons vertically in a fixed-height area.
	/// </summary>
	public class TaskTabControlPanel : Panel
	{
		/// <summary>
		/// The gap between stacked tabs is 0.75 of a unit, scaled by the current layout scale
		/// setting.
		/// </summary>
		private double heightScaled => LayoutSettings.Instance.ScaleDouble(0.75);

		/// <summary>
		/// Arranges child elements within the specified bounds.
		/// </summary>
		/// <returns>
		/// The actual size that is used after the element is arranged in layout.
		/// </returns>
		/// <param name="finalSize">The size that this element uses to arrange its child elements.</param>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Tabs are stacked top to bottom at their desired heights, each stretched to the full
			// panel width, with the scaled gap between visible tabs only.
			if (this.Children.Count > 0)
			{
				var y = 0d;
				foreach (var element in this.Children)
				{
					if (element.IsVisible)
					{
						if (y > 0)
							y += this.heightScaled;
						element.Arrange(new Rect(0, y, finalSize.Width, element.DesiredSize.Height));
						y += element.DesiredSize.Height;
					}
				}
			}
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
			var x = 0d;
			var y = 0d;

			if (this.Children.Count > 0)
			{
				foreach (var element in this.Children)
				{
					if (!element.IsVisible)
						continue;

					// Unlike the toolbar panel, the gap here is added before measuring, but the
					// result is the same because y is checked before the child's height is added.
					if (y > 0)
						y += this.heightScaled;
					element.Measure(new Size(availableSize.Width, double.PositiveInfinity));

					y += element.DesiredSize.Height;
					x = Math.Max(x, element.DesiredSize.Width);
				}
			}
			// Width is that of the widest visible tab, and height is the sum of the heights plus
			// the gaps.
			return new Size(x, y);
		}
	}
}
