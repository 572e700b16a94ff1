using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
	/// <summary>
	/// Represents a panel that positions standard MDI windows at their locations.
	/// </summary>
	public class StandardMdiPanel : Panel
	{
		static StandardMdiPanel()
		{
			// A window that moves is placed again at its new location.
			AffectsParentMeasure<StandardMdiPanel>(WindowControl.LeftProperty, WindowControl.TopProperty);
		}

		/// <summary>
		/// Measures the control.
		/// </summary>
		/// <returns>The desired size.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			var width = 0d;
			var height = 0d;
			foreach (var child in this.Children)
			{
				if (child != null)
				{
					// Children are measured with unbounded space so each window reports its own
					// size, not one clipped to the panel.
					child.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
					if (child is StandardMdiWindowControl standardMdiWindowControl)
					{
						// Maximized windows do not add to the extent. A window at Left 100 with
						// desired width 300 makes the width at least 400.
						if (standardMdiWindowControl.WindowState != WindowState.Maximized)
						{
							width = Math.Max(width, standardMdiWindowControl.Left + standardMdiWindowControl.DesiredSize.Width);
							height = Math.Max(height, standardMdiWindowControl.Top + standardMdiWindowControl.DesiredSize.Height);
						}
					}
				}
			}

			return new Size(width, height);
		}

		/// <summary>
		/// Positions and sizes the <see cref="StandardMdiWindowControl"/> children at their locations.
		/// </summary>
		/// <param name="finalSize">A size available to this panel for arranging its children.</param>
		/// <returns>An actual size that is used after the panel arranges its children.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Assume the main panel provides the width/height
			double width = finalSize.Width;
			double height = finalSize.Height;

			foreach (var child in this.Children.OfType<StandardMdiWindowControl>())
			{
				if (child.WindowState == WindowState.Maximized)
				{
					// A maximized window fills the panel. Its Width and Height would otherwise keep the
					// size it had when it was maximized, so they follow the panel too.
					child.LayoutBounds = new Rect(finalSize);
					child.Arrange(new Rect(finalSize));
					continue;
				}

				// The result is never smaller than finalSize, and it grows to cover windows that
				// extend past the right or bottom edge.
				width = Math.Max(width, child.Left + child.DesiredSize.Width);
				height = Math.Max(height, child.Top + child.DesiredSize.Height);
				child.Arrange(new Rect(new Point(child.Left, child.Top), child.DesiredSize));
			}

			return new Size(width, height);
		}
	}
}
