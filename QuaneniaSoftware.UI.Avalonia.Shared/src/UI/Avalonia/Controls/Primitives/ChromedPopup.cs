using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents a popup that wraps its content, <see cref="ChromeChild"/>, in chrome: a bordered surface with a drop shadow.
/// </summary>
/// <remarks>
/// The popup's <see cref="Popup.Child"/> is a <see cref="Decorator"/> holding a <see cref="ShadowChrome"/>, whose
/// <see cref="global::Avalonia.Layout.Layoutable.Margin"/> leaves room for the shadow, holding a <see cref="Border"/> around the content.
/// </remarks>
public class ChromedPopup : Popup {

	/// <summary>
	/// Identifies the <see cref="ChromeChild"/> property.
	/// </summary>
	public static readonly StyledProperty<Control?> ChromeChildProperty = AvaloniaProperty.Register<ChromedPopup, Control?>(nameof(ChromeChild));

	private readonly Border border;

	static ChromedPopup() {
		ChromeChildProperty.Changed.AddClassHandler<ChromedPopup>((x, e) => x.border.Child = (Control?)e.NewValue);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="ChromedPopup"/> class.
	/// </summary>
	public ChromedPopup() {
		this.border = new Border() {
			BorderThickness = new Thickness(1),
			CornerRadius = new CornerRadius(4),
			Padding = new Thickness(0),
		};
		this.border.Bind(Border.BackgroundProperty, this.border.GetResourceObservable("FlyoutPresenterBackground"));
		this.border.Bind(Border.BorderBrushProperty, this.border.GetResourceObservable("FlyoutBorderThemeBrush"));

		var shadowChrome = new ShadowChrome() { Child = this.border };
		shadowChrome.Margin = ShadowChrome.GetShadowThickness(ShadowChrome.ShadowAngle, shadowChrome.Elevation);
		this.Child = new Decorator() { Child = shadowChrome };
	}

	/// <summary>
	/// Gets or sets the content shown within the chrome.
	/// </summary>
	public Control? ChromeChild {
		get => this.GetValue(ChromeChildProperty);
		set => this.SetValue(ChromeChildProperty, value);
	}

}
