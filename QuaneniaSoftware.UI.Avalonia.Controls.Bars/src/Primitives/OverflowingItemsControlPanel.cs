using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a special control panel that supports consecutively filling itself with realized containers until
	/// an overflow condition has occurred.
	/// </summary>
	public class OverflowingItemsControlPanel : OverflowingItemsControlPanelBase, IOrientedElement
	{
		/// <summary>
		/// Identifies the <see cref="ItemSpacing"/> property.
		/// </summary>
		public static readonly StyledProperty<double> ItemSpacingProperty = AvaloniaProperty.Register<OverflowingItemsControlPanel, double>(
			nameof(ItemSpacing));

		/// <summary>
		/// Identifies the <see cref="Orientation"/> property.
		/// </summary>
		public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<OverflowingItemsControlPanel, Orientation>(
			nameof(Orientation));

		/// <summary>
		/// Invalidates the measurement of a child control when overflowed.
		/// </summary>
		/// <param name="element">The child element.</param>
		internal static void InvalidateMeasureForChildControlWhenOverflowed(Visual element)
		{
			// The loop body always ends in break, so only the immediate visual parent is examined;
			// this loop never walks up the tree.
			while (element != null)
			{
				// Only a child currently hosted by an overflow panel counts as overflowed; a child
				// still in this panel does nothing here.
				if (element.GetVisualParent() is OverflowingItemsControlOverflowPanel itemsHostPanel)
					if (itemsHostPanel.TemplatedParent is IOverflowingBarItemsControl itemsControl)
						if (itemsControl.ItemsHostPanel is OverflowingItemsControlPanel overflowingItemsControlPanel)
							overflowingItemsControlPanel.InvalidateMeasureForVisualAncestorPath<IOverflowingBarItemsControl>(true);
				break;
			}
		}

		private IOverflowingBarItemsControl ItemsControl
			=> base.ItemsControl as IOverflowingBarItemsControl;

		private void ApplyDefaultGlobalPropertyValues()
		{
			var itemsControl = this.ItemsControl;

			// With no owning items control the panel falls back to the enum default orientation
			// and zero spacing.
			Orientation = (itemsControl != null) ? itemsControl.Orientation : default(Orientation);
			ItemSpacing = (itemsControl != null) ? itemsControl.ItemSpacing : 0;

			// The overflow panel's spacing is kept in step with this panel's, so both lists space
			// their items alike.
			if (((itemsControl?.OverflowPanel) is OverflowingItemsControlOverflowPanel itemsControlOverflowPanel))
				itemsControlOverflowPanel.ItemSpacing = this.ItemSpacing;
		}

		/// <summary>
		/// Applies the correct size (small/medium) variant to the specified child control.
		/// </summary>
		/// <param name="childElement">The child element.</param>
		protected virtual void ApplyVariantSize(Control childElement)
		{
		}

		/// <summary>
		/// When implemented in a derived class, arranges the control's children and determines the size of the control.
		/// </summary>
		/// <param name="finalSize">The final area within the parent that this object should use to arrange itself and its children.</param>
		/// <returns>The actual size that is used after the control is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			var offset = 0d;

			var visibleChildCount = 0;

			// Position the child rectangles
			foreach (var child in Children)
			{
				if (child.IsVisible)
				{
					// Spacing goes only between visible children, never before the first. Example:
					// extents 40 and 30 with spacing 4 place the second child at offset 44.
					if (visibleChildCount++ > 0)
						offset += this.ItemSpacing;

					// Each child gets its own desired extent along the orientation axis but the
					// full final ascent across it.
					child.Arrange(this.CreateRect(offset, 0, this.GetSizeExtent(child.DesiredSize), this.GetSizeAscent(finalSize)));
					offset += this.GetSizeExtent(child.DesiredSize);
				}
			}

			// The whole final size is returned, not the summed offset, so any leftover space stays
			// unused at the end.
			return finalSize;
		}

		/// <summary>
		/// Retrieves the control in the specified arrow key direction.
		/// </summary>
		/// <param name="direction">The key direction.</param>
		/// <param name="from">The control to start from or <c>null</c> to start from the focused control.</param>
		/// <param name="wrap">A value indicating whether to wrap from the last control to the first.</param>
		/// <returns>An <see cref="IInputElement"/> representing the control or <c>null</c> if a control was not found.</returns>
		protected override IInputElement GetControl(NavigationDirection direction, IInputElement from, bool wrap)
			=> this.GetControlInDirectionForOrientedPanel(direction, from, wrap, default);

		/// <summary>
		/// Gets or sets the item spacing.
		/// </summary>
		/// <value>The item spacing.</value>
		public double ItemSpacing
		{
			get
			{
				return base.GetValue(ItemSpacingProperty);
			}

			set
			{
				this.SetValue(ItemSpacingProperty, value);
			}
		}

		/// <summary>
		/// Measures the child elements of a <see cref="Panel"/> in anticipation of arranging them during the <see cref="Layout"/> pass.
		/// </summary>
		/// <param name="availableSize">The available size that has been given by the layout system.</param>
		/// <returns>The desired size of the panel.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Orientation and spacing are re-read from the items control on every measure, because
			// the rest of the pass depends on them.
			this.ApplyDefaultGlobalPropertyValues();

			var availableExtent = this.GetSizeExtent(availableSize);

			//
			// Measure
			//

			var desiredExtent = 0d;
			var desiredAscent = 0d;

			var hadOverflow = false;
			// Once one item fails to fit, every later item is forced into overflow too, so the
			// visible items stay a contiguous prefix.
			var hadForcedOverflow = false;

			var orientation = this.Orientation;
			var isVerticalOrientation = (orientation == Orientation.Vertical);

			var itemsControl = this.ItemsControl;
			var overflowPanel = itemsControl?.OverflowPanel;

			// All containers are realized first, since an overflow decision needs every item's
			// size.
			this.RealizeAllContainers();

			if ((itemsControl != null) && (overflowPanel != null))
			{
				var firstIndex = 0;
				var secondIndex = 0;
				var lastOverflowed = false;

				Control lastControl = null;
				var realizedContainers = this.GetRealizedContainers();
				if (realizedContainers != null)
					foreach (var child in realizedContainers)
					{
						this.ApplyVariantSize(child);
						BarControlService.SetItemLayoutOrientation(child, orientation);

						// In vertical layout, an item that does not support vertical orientation
						// overflows at once.
						var shouldOverflow = hadForcedOverflow || (isVerticalOrientation && !BarControlService.GetIsVerticalLayoutOrientationSupported(child));

						// Infinite extent lets the child report its natural length; the ascent is
						// still bounded by the available size.
						child.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
						var childExtent = this.GetSizeExtent(child.DesiredSize);

						// A separator directly after an overflowed item also overflows, so a
						// separator is not left leading the overflow menu.
						if (lastOverflowed && (child is Separator))
							shouldOverflow = true;

						if (!shouldOverflow)
						{
							var isSeparator = (child is Separator);

							// Spacing is added only when an item is already placed. Example:
							// placed extent 100, spacing 4, child 30 against 130 available gives
							// 134, so it overflows.
							if ((desiredExtent + ((firstIndex > 0) ? this.ItemSpacing : 0) + childExtent > availableExtent))
							{
								hadForcedOverflow = true;
								shouldOverflow = true;
								// A failed fit is treated like a separator so that a trailing
								// separator in this panel gets collapsed below.
								isSeparator = true;
							}

							if (isSeparator && (lastControl is Separator))
							{
								// A separator left at the end of this panel is shrunk to zero
								// extent and its length removed, clamped so the total never goes
								// negative.
								desiredExtent = Math.Max(0, desiredExtent - this.GetSizeExtent(lastControl.DesiredSize));
								lastControl.Measure(this.CreateSize(0, this.GetSizeAscent(availableSize)));
							}
						}
						hadOverflow |= shouldOverflow;

						if (shouldOverflow)
						{
							this.MoveChildToOverflowPanel(secondIndex++, child);
							// Overflowed items in a vertical bar are switched to horizontal layout
							// and measured again for the menu.
							if (orientation == Orientation.Vertical)
							{
								BarControlService.SetItemLayoutOrientation(child, Orientation.Horizontal);
								child.Measure(this.CreateSize(double.PositiveInfinity, this.GetSizeAscent(availableSize)));
							}
						}
						else
						{
							this.MoveChildToThisPanel(firstIndex++, child);

							// firstIndex was already incremented, so this is always true and
							// spacing is added even before the first item; the extra spacing is
							// part of the desired extent.
							if (firstIndex > 0)
								desiredExtent += this.ItemSpacing;
							desiredExtent += childExtent;
							desiredAscent = Math.Max(desiredAscent, this.GetSizeAscent(child.DesiredSize));

							lastControl = child;
						}

						lastOverflowed = shouldOverflow;
					}

				// The overflow count is secondIndex, the number of children moved to the overflow
				// panel in this pass.
				var currentItemsControl = base.ItemsControl;
				if (currentItemsControl != null)
					OverflowingItemsControlPanelBase.SetOverflowedItemCount(currentItemsControl, secondIndex);

				// Reserves one spacing gap for the overflow button whenever anything overflowed.
				if (hadOverflow)
					desiredExtent += this.ItemSpacing;    // Account for overflow button
			}

			return this.CreateSize(desiredExtent, desiredAscent);
		}

		/// <summary>
		/// Gets or sets the orientation of the panel.
		/// </summary>
		public Orientation Orientation
		{
			get
			{
				return base.GetValue(OrientationProperty);
			}

			private set
			{
				this.SetValue(OrientationProperty, value);
			}
		}
	}
}
