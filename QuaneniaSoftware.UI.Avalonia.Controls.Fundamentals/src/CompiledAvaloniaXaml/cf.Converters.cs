using Avalonia.Data.Converters;

namespace CompiledAvaloniaXaml;

/// <summary>
/// Gives the themes of this assembly the thickness converters that the factories of <c>XamlClosure_1</c> build.
/// </summary>
public partial class cf {

	/// <summary>Gets the converter that keeps only the top side of a thickness (<c>Build_47</c>).</summary>
	public static IValueConverter TopThickness { get; } = (IValueConverter)XamlClosure_1.Build_47(null!);

	/// <summary>Gets the converter that keeps all sides of a thickness but the top (<c>Build_48</c>).</summary>
	public static IValueConverter LeftRightBottomThickness { get; } = (IValueConverter)XamlClosure_1.Build_48(null!);

	/// <summary>Gets the converter that keeps only the bottom side of a thickness (<c>Build_49</c>).</summary>
	public static IValueConverter BottomThickness { get; } = (IValueConverter)XamlClosure_1.Build_49(null!);

	/// <summary>Gets the converter that keeps all sides of a thickness but the bottom (<c>Build_50</c>).</summary>
	public static IValueConverter LeftTopRightThickness { get; } = (IValueConverter)XamlClosure_1.Build_50(null!);

}
