using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Provides the base class for <see cref="IVariant"/> objects.
	/// </summary>
	public abstract class VariantBase : AvaloniaObject, IVariant { }
}
