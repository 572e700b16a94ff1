using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the host of a popup's content that keeps a requested minimum width and, below the content, shows a grip
/// that resizes the <see cref="DragResizableControl"/> when dragged.
/// </summary>
[TemplatePart(ResizeGripPartName, typeof(Thumb))]
public class ResizablePopupContentHost : ContentControl {

	private const string ResizeGripPartName = "PART_ResizeGrip";

	/// <summary>
	/// Identifies the <see cref="RequestedMinWidth"/> property.
	/// </summary>
	public static readonly StyledProperty<double> RequestedMinWidthProperty = AvaloniaProperty.Register<ResizablePopupContentHost, double>(
		nameof(RequestedMinWidth));

	private IDragResizableControl? dragResizableControl;
	private Thumb? resizeGrip;

	static ResizablePopupContentHost() {
		AffectsMeasure<ResizablePopupContentHost>(RequestedMinWidthProperty);
	}

	/// <summary>
	/// Gets or sets the control that the grip resizes.
	/// </summary>
	/// <value>The <see cref="IDragResizableControl"/>, or <c>null</c> for no grip.</value>
	public IDragResizableControl? DragResizableControl {
		get => this.dragResizableControl;
		set {
			this.dragResizableControl = value;
			this.UpdateResizeGrip();
		}
	}

	/// <summary>
	/// Gets or sets the minimum width that the popup's owner requests for the content.
	/// </summary>
	public double RequestedMinWidth {
		get => this.GetValue(RequestedMinWidthProperty);
		set => this.SetValue(RequestedMinWidthProperty, value);
	}

	/// <inheritdoc/>
	protected override Size MeasureOverride(Size availableSize) {
		var size = base.MeasureOverride(availableSize);
		return size.WithWidth(Math.Min(availableSize.Width, Math.Max(size.Width, this.RequestedMinWidth)));
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		if (this.resizeGrip is not null)
			this.resizeGrip.DragDelta -= this.OnResizeGripDragDelta;
		this.resizeGrip = e.NameScope.Find<Thumb>(ResizeGripPartName);
		if (this.resizeGrip is not null)
			this.resizeGrip.DragDelta += this.OnResizeGripDragDelta;
		this.UpdateResizeGrip();
	}

	private void OnResizeGripDragDelta(object? sender, VectorEventArgs e) {
		if (this.dragResizableControl is not { } control)
			return;
		control.ApplyDragResizeDelta((control.ResizeMode == ControlResizeMode.Both) ? e.Vector.X : 0, e.Vector.Y);
	}

	private void UpdateResizeGrip() {
		if (this.resizeGrip is not { } grip)
			return;

		var resizeMode = this.dragResizableControl?.ResizeMode ?? ControlResizeMode.None;
		grip.IsVisible = resizeMode != ControlResizeMode.None;
		grip.Cursor = new Cursor((resizeMode == ControlResizeMode.Both) ? StandardCursorType.BottomRightCorner : StandardCursorType.SizeNorthSouth);
	}

}
