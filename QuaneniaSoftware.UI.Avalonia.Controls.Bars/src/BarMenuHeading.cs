using System.ComponentModel;
using Avalonia;
using Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a heading that introduces the items that follow it in a bar menu.
/// </summary>
[ToolboxItem(false)]
public class BarMenuHeading : TemplatedControl {
	/// <summary>
	/// Identifies the <see cref="Label"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> LabelProperty = BarControlService.LabelProperty
		.AddOwner<BarMenuHeading>();

	/// <summary>
	/// Initializes static members of the <see cref="BarMenuHeading"/> class.
	/// </summary>
	static BarMenuHeading() {
		// A heading is shown as itself in a menu, never wrapped in a menu item, and takes no focus
		BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuHeading>(true);
		FocusableProperty.OverrideDefaultValue<BarMenuHeading>(false);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuHeading"/> class.
	/// </summary>
	public BarMenuHeading() { }

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuHeading"/> class with the specified text.
	/// </summary>
	/// <param name="headingText">The heading text.</param>
	public BarMenuHeading(string headingText) {
		this.Label = headingText;
	}

	/// <summary>
	/// Gets or sets the heading text.
	/// </summary>
	public string? Label {
		get => GetValue(LabelProperty);
		set => SetValue(LabelProperty, value);
	}
}
