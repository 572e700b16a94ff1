using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a collection of <see cref="SizeVariant"/> objects.
	/// </summary>
	public class SizeVariantCollection : ObservableCollection<SizeVariant> { }
}
