namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents a collection of <see cref="DocumentWindow"/> objects.
/// </summary>
public class DocumentWindowCollection : DeferrableObservableCollection<DocumentWindow>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="DocumentWindowCollection"/> class.
	/// </summary>
	public DocumentWindowCollection() : base(null, false)
	{
	}
}
