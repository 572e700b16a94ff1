namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia.Input;
using global::Avalonia.Interactivity;

/// <summary>
/// Provides event data for the <see cref="KeyTipService.KeyTipOpeningEvent"/>.
/// </summary>
public class KeyTipOpeningEventArgs : RoutedEventArgs
{
	/// <summary>
	/// Offsets start at zero, so the tip sits exactly at the aligned position; for example a value
	/// of 4 shifts it 4 pixels from there.
	/// </summary>
	private double horizontalOffset;
	/// <summary>
	/// Null leaves the choice of reference element to whoever reads these args.
	/// </summary>
	private InputElement? placementTarget;
	private double verticalOffset;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyTipOpeningEventArgs"/> class.
    /// </summary>
    public KeyTipOpeningEventArgs()
	{
		// Bound to the opening event here so the args can be raised without assigning the routed
		// event separately.
		this.RoutedEvent = KeyTipService.KeyTipOpeningEvent;
	}	

	/// <summary>
	/// Gets or sets the <see cref="KeyTipHorizontalAlignment">horizontal alignment</see>
	/// for the key tip.
	/// </summary>
	public KeyTipHorizontalAlignment HorizontalAlignment { get; set; } = KeyTipHorizontalAlignment.KeyTipCenterAtTargetCenter;

	/// <summary>
	/// Gets or sets the horizontal offset (in pixels) to position the key tip popup from the
	/// default position.
	/// </summary>
	public double HorizontalOffset
	{
		get { return this.horizontalOffset; }
		set { this.horizontalOffset = value; }
	}

	/// <summary>
	/// Gets or sets whether the <see cref="KeyTip"/> is opened.
	/// </summary>
	public bool IsVisible { get; set; } = true;

	/// <summary>
	/// Gets or sets the <see cref="InputElement"/> relative to which the <see cref="KeyTip"/> is positioned.
	/// </summary>
	public InputElement? PlacementTarget
	{
		get { return this.placementTarget; }
		set { this.placementTarget = value; }
	}

	/// <summary>
	/// Gets or sets the <see cref="KeyTipVerticalAlignment">vertical alignment</see>
	/// for the key tip.
	/// </summary>
	public KeyTipVerticalAlignment VerticalAlignment { get; set; } = KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom;

	/// <summary>
	/// Gets or sets the vertical offset (in pixels) to position the key tip popup from the
	/// default position.
	/// </summary>
	public double VerticalOffset
	{
		get { return this.verticalOffset; }
		set { this.verticalOffset = value; }
	}
}
