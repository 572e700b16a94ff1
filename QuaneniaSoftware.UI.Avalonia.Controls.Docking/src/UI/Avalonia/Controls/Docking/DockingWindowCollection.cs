namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a collection of <see cref="DockingWindow"/> objects.
/// </summary>
public class DockingWindowCollection : DeferrableObservableCollection<DockingWindow>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DockingWindowCollection"/> class.
	/// </summary>
	public DockingWindowCollection() : base(null, false)
	{
	}
}
