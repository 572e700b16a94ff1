namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a control that can take the room left over in the row of a ribbon control group.
/// </summary>
public interface ISupportsStarSizing {
	/// <summary>
	/// Gets a value indicating whether the control takes the room left over in its row.
	/// </summary>
	bool IsStarSizingAllowed { get; }
}
