namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a control that a host resizes through a drag grip.
/// </summary>
public interface IDragResizableControl {

	/// <summary>
	/// Gets how the control can be resized.
	/// </summary>
	/// <value>A <see cref="ControlResizeMode"/> value.</value>
	ControlResizeMode ResizeMode { get; }

	/// <summary>
	/// Applies a resize delta from a drag.
	/// </summary>
	/// <param name="horizontalDelta">The horizontal delta since the last applied delta.</param>
	/// <param name="verticalDelta">The vertical delta since the last applied delta.</param>
	void ApplyDragResizeDelta(double horizontalDelta, double verticalDelta);

}
