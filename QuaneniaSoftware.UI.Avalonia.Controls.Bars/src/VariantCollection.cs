using System.Collections.ObjectModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Represents a collection of <see cref="VariantBase"/> objects.
	/// </summary>
	public class VariantCollection : ObservableCollection<VariantBase> { }
}
