using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Shows a control in the adorner layer over another control, for the preview of a drag.
/// </summary>
internal class DragAdorner : Decorator {

	private readonly Control adornedElement;

	/// <summary>
	/// Initializes a new instance of the <see cref="DragAdorner"/> class.
	/// </summary>
	/// <param name="adornedElement">The control that is adorned.</param>
	/// <param name="child">The control that is shown over it.</param>
	/// <param name="isHitTestVisible">A value indicating whether the adorner takes pointer input.</param>
	/// <param name="isSizedToAdornedElement">A value indicating whether the adorner takes the size of the adorned control; otherwise, it takes the size of its child.</param>
	/// <param name="isClipEnabled">A value indicating whether the adorner is clipped to the adorned control.</param>
	public DragAdorner(Control adornedElement, Control child, bool isHitTestVisible, bool isSizedToAdornedElement, bool isClipEnabled) {
		this.adornedElement = adornedElement ?? throw new ArgumentNullException(nameof(adornedElement));
		this.Child = child;
		this.IsHitTestVisible = isHitTestVisible;
		if (!isSizedToAdornedElement) {
			this.HorizontalAlignment = HorizontalAlignment.Left;
			this.VerticalAlignment = VerticalAlignment.Top;
		}
		AdornerLayer.SetIsClipEnabled(this, isClipEnabled);
	}

	/// <summary>
	/// Shows the adorner over the adorned control.
	/// </summary>
	public void Activate() {
		var layer = AdornerLayer.GetAdornerLayer(this.adornedElement);
		if ((layer is null) || layer.Children.Contains(this))
			return;

		AdornerLayer.SetAdornedElement(this, this.adornedElement);
		layer.Children.Add(this);
	}

	/// <summary>
	/// Removes the adorner.
	/// </summary>
	public void Close() {
		(this.GetVisualParentLayer())?.Children.Remove(this);
	}

	/// <summary>
	/// Updates the position and size of the adorner after the adorned control or the child changed.
	/// </summary>
	public void Invalidate() {
		this.InvalidateMeasure();
		this.GetVisualParentLayer()?.InvalidateArrange();
	}

	/// <summary>
	/// Gets the adorner layer that shows the adorner.
	/// </summary>
	private AdornerLayer? GetVisualParentLayer() => this.Parent as AdornerLayer ?? global::Avalonia.VisualTree.VisualExtensions.GetVisualParent(this) as AdornerLayer;

}
