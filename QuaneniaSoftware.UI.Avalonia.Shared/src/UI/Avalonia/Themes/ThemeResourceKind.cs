namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Specifies a resource that the shared theme (<see cref="ModernTheme"/>) provides.
/// </summary>
/// <remarks>
/// <see cref="ThemeResourceKindExtensions.ToResourceKey"/> gives the key under which the resource is found.
/// </remarks>
public enum ThemeResourceKind {

	/// <summary>A <see cref="bool"/>: whether the click that dismisses a bar menu flyout also reaches the element under it.</summary>
	BarMenuFlyoutOverlayDismissEventPassThrough,

	/// <summary>An <see cref="global::Avalonia.Media.IBrush"/> for the lines drawn around the parts of a bar menu popup.</summary>
	DefaultBarMenuPopupSurroundingLineBrush,

	/// <summary>A <see cref="double"/>: the thickness of a drag-resize grip.</summary>
	DefaultDragResizeThickness,

	/// <summary>A <see cref="double"/>: the thickness of a scroll bar.</summary>
	ScrollBarThickness,

}

/// <summary>
/// Provides extension methods for <see cref="ThemeResourceKind"/> values.
/// </summary>
public static class ThemeResourceKindExtensions {

	/// <summary>
	/// Returns the resource key of the specified theme resource, e.g. <c>QuaneniaSharedScrollBarThickness</c>.
	/// </summary>
	/// <param name="kind">The theme resource.</param>
	/// <returns>The resource key.</returns>
	public static object ToResourceKey(this ThemeResourceKind kind) => "QuaneniaShared" + kind.ToString();

}
