using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a key tip target that opens a scope holding further key tips, such as a collapsed ribbon group.
/// </summary>
public interface IHasNestedKeyTipElements {
	/// <summary>
	/// Returns the element that holds the nested key tips.
	/// </summary>
	/// <returns>The nested key tip scope.</returns>
	InputElement GetNestedKeyTipScope();
}
