using Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using global::Avalonia;
using global::Avalonia.Layout;
using System;
using System.Linq;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a container panel that hosts ribbon content.
	/// </summary>
	public class RibbonContainerPanel : AnimatedPanelBase
	{
		private Size _lastFinalSize;
		
		/// <summary>
		/// Gets the ribbon instance.
		/// </summary>
		/// <returns>The ribbon instance if found; otherwise, <c>null</c>.</returns>
		private Ribbon? GetRibbon()
		{
			// The ribbon may be hosted inside a ContentControl, so unwrap one level before the
			// type check.
			var control = FindRibbonElement();
			if (control is ContentControl contentControl)
				control = contentControl.Content as Control;

			return control as Ribbon;
		}
		
		/// <summary>
		/// Returns the ribbon or content control that contains the ribbon.
		/// </summary>
		/// <returns>The ribbon or the content control hosting it if found; otherwise, <c>null</c>.</returns>
		private Control? FindRibbonElement()
		{
			// A directly hosted visible ribbon wins over one wrapped in a ContentControl; hidden
			// ribbons are ignored so their space goes to content.
			return
				(Control?)Children.OfType<Ribbon>().FirstOrDefault(e => e.IsEffectivelyVisible) ??
				Children.OfType<ContentControl>().FirstOrDefault(e => e.Content is Ribbon ribbon && ribbon.IsEffectivelyVisible);
		}

		/// <summary>
		/// When implemented in a derived class, returns class-specific arrangement logic.
		/// </summary>
		/// <param name="finalSize">The final area within the parent control.</param>
		/// <returns>The actual size that is used after the control is arranged in layout.</returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Animation only runs when the panel itself was resized; an arrange pass at the same
			// final size snaps children into place.
			bool animateChanges = !this._lastFinalSize.Equals(finalSize);
			var ribbonElement = this.FindRibbonElement();
			var ribbonHeight = finalSize.Height;
			if (ribbonElement != null)
			{
				// The ribbon gets its desired height at the top and is never animated; everything
				// else is laid out relative to it.
				ribbonElement.Arrange(new Rect(0, 0, finalSize.Width, ribbonElement.DesiredSize.Height));
				// Clamped at zero so a ribbon taller than the panel leaves an empty, not negative,
				// content area. Example: 300 high with a 120 ribbon leaves 180.
				ribbonHeight = Math.Max(0d, finalSize.Height - ribbonElement.DesiredSize.Height);
			}
			
			foreach (var child in this.Children)
			{
				if ((child == ribbonElement) || (!child.IsEffectivelyVisible))
					continue;
				
				// Every other visible child gets the same band below the ribbon, so they overlap
				// rather than stack one after another.
				this.ArrangeChildWithAnimation(child, new Rect(0, finalSize.Height - ribbonHeight, finalSize.Width, ribbonHeight), animateChanges);
			}

			this._lastFinalSize = finalSize;
			return finalSize;
		}

		/// <summary>
		/// When implemented in a derived class, returns class-specific measurement logic.
		/// </summary>
		/// <param name="availableSize">The available size that was given by the parent control.</param>
		/// <returns>The desired size of the control.</returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			double width = 0;
			double ribbonHeight = 0;
			double childHeight = 0;
			var ribbonElement = this.FindRibbonElement();

			if (ribbonElement != null)
			{
				ribbonElement.Measure(availableSize);
				ribbonHeight = ribbonElement.DesiredSize.Height;
			}

			// Children are measured against the height left after the ribbon, never less than
			// zero.
			var childAvailableHeight = Math.Max(0d, availableSize.Height - ribbonHeight);
			foreach (var child in this.Children)
			{
				if ((child == ribbonElement) || (!child.IsEffectivelyVisible))
					continue;

				child.Measure(new Size(availableSize.Width, childAvailableHeight));
				width = Math.Max(width, child.DesiredSize.Width);
				childHeight = Math.Max(childHeight, child.DesiredSize.Height);
			}

			double desiredHeight = ribbonHeight + childHeight;
			// Under infinite constraints the natural size is reported; otherwise it is capped to
			// what was offered.
			width = Double.IsPositiveInfinity(availableSize.Width) ? width : Math.Min(availableSize.Width, width);
			desiredHeight = Double.IsPositiveInfinity(availableSize.Height) ? desiredHeight : Math.Min(availableSize.Height, desiredHeight);

			return new Size(width, desiredHeight);
		}

		/// <summary>
		/// Raises the control's key-down event.
		/// </summary>
		/// <param name="e">A <see cref="KeyEventArgs" /> that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			
			// Ctrl+F1 is skipped if a child or a base handler already consumed the key.
			if (e.Handled)
				return;
			
			if (e is { Key: Key.F1, KeyModifiers: KeyModifiers.Control })
				this.GetRibbon()?.ToggleMinimized();
		}
	}
}
