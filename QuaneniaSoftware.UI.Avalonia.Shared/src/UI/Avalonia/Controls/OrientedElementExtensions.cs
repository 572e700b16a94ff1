using Avalonia;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extension methods that translate between sizes and the extent (along the orientation) and ascent (across it)
/// of an <see cref="IOrientedElement"/>.
/// </summary>
public static class OrientedElementExtensions {

	private static bool IsHorizontal(IOrientedElement element) => element.Orientation == Orientation.Horizontal;

	/// <summary>
	/// Creates a <see cref="Rect"/> from offsets and lengths along and across the element's orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="extentOffset">The offset along the orientation.</param>
	/// <param name="ascentOffset">The offset across the orientation.</param>
	/// <param name="extent">The length along the orientation.</param>
	/// <param name="ascent">The length across the orientation.</param>
	/// <returns>The <see cref="Rect"/>.</returns>
	public static Rect CreateRect(this IOrientedElement element, double extentOffset, double ascentOffset, double extent, double ascent)
		=> IsHorizontal(element) ? new Rect(extentOffset, ascentOffset, extent, ascent) : new Rect(ascentOffset, extentOffset, ascent, extent);

	/// <summary>
	/// Creates a <see cref="Size"/> from lengths along and across the element's orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="extent">The length along the orientation.</param>
	/// <param name="ascent">The length across the orientation.</param>
	/// <returns>The <see cref="Size"/>.</returns>
	public static Size CreateSize(this IOrientedElement element, double extent, double ascent)
		=> IsHorizontal(element) ? new Size(extent, ascent) : new Size(ascent, extent);

	/// <summary>
	/// Returns one of two values depending on the element's orientation.
	/// </summary>
	/// <typeparam name="T">The type of the values.</typeparam>
	/// <param name="element">The oriented element.</param>
	/// <param name="horizontalValue">The value for a horizontal orientation.</param>
	/// <param name="verticalValue">The value for a vertical orientation.</param>
	/// <returns>The value that matches the orientation.</returns>
	public static T GetOrientedValue<T>(this IOrientedElement element, T horizontalValue, T verticalValue)
		=> IsHorizontal(element) ? horizontalValue : verticalValue;

	/// <summary>
	/// Gets the length of a size across the element's orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="size">The size.</param>
	/// <returns>The height when horizontal; otherwise the width.</returns>
	public static double GetSizeAscent(this IOrientedElement element, Size size)
		=> IsHorizontal(element) ? size.Height : size.Width;

	/// <summary>
	/// Gets the length of a size along the element's orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="size">The size.</param>
	/// <returns>The width when horizontal; otherwise the height.</returns>
	public static double GetSizeExtent(this IOrientedElement element, Size size)
		=> IsHorizontal(element) ? size.Width : size.Height;

	/// <summary>
	/// Gets the length of a rectangle along the element's orientation.
	/// </summary>
	/// <param name="element">The oriented element.</param>
	/// <param name="rect">The rectangle.</param>
	/// <returns>The width when horizontal; otherwise the height.</returns>
	public static double GetSizeExtent(this IOrientedElement element, Rect rect)
		=> element.GetSizeExtent(rect.Size);

}
