using Avalonia;

namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Provides extension methods for <see cref="Thickness"/> and <see cref="CornerRadius"/> values.
/// </summary>
public static class LayoutValueExtensions {

	/// <summary>
	/// Returns whether every side of the thickness is zero.
	/// </summary>
	/// <param name="thickness">The thickness.</param>
	/// <returns><see langword="true"/> if the thickness is zero; otherwise, <see langword="false"/>.</returns>
	public static bool IsZero(this Thickness thickness)
		=> thickness.Left == 0 && thickness.Top == 0 && thickness.Right == 0 && thickness.Bottom == 0;

	/// <summary>
	/// Returns whether every corner of the radius is zero.
	/// </summary>
	/// <param name="cornerRadius">The corner radius.</param>
	/// <returns><see langword="true"/> if the corner radius is zero; otherwise, <see langword="false"/>.</returns>
	public static bool IsZero(this CornerRadius cornerRadius)
		=> cornerRadius.TopLeft == 0 && cornerRadius.TopRight == 0 && cornerRadius.BottomRight == 0 && cornerRadius.BottomLeft == 0;

}
