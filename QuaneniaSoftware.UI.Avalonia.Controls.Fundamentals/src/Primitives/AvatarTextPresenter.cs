using System;
using System.Globalization;
using QuaneniaSoftware.Extensions;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Renders text within an <see cref="Avatar"/>.
/// </summary>
public class AvatarTextPresenter : Control {
	
	/// <summary>
	/// Identifies the <see cref="FontFamily"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<FontFamily> FontFamilyProperty = TextElement.FontFamilyProperty.AddOwner<AvatarTextPresenter>();

	/// <summary>
	/// Identifies the <see cref="FontWeight"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<FontWeight> FontWeightProperty = TextElement.FontWeightProperty.AddOwner<AvatarTextPresenter>();

	/// <summary>
	/// Identifies the <see cref="Foreground"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> ForegroundProperty = TextElement.ForegroundProperty.AddOwner<AvatarTextPresenter>();

	/// <summary>
	/// Identifies the <see cref="Text"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<string?> TextProperty = AvaloniaProperty.Register<AvatarTextPresenter, string?>(nameof(Text));


	/// <summary>
	/// Initializes static members of the <see cref="AvatarTextPresenter"/> class. 
	/// </summary>
	static AvatarTextPresenter() {
		// Any change to these properties forces a redraw, since the font size is recomputed on
		// every render.
		Visual.AffectsRender<AvatarTextPresenter>(
			FontFamilyProperty,
			FontWeightProperty,
			ForegroundProperty,
			TextProperty
		);
	}


	/// <summary>
	/// Initializes a new instance of the <see cref="AvatarTextPresenter"/> class.
	/// </summary>
	public AvatarTextPresenter() :
		base() {
		// Fixed left-to-right so centring is not mirrored under a right-to-left parent; the text
		// itself is also laid out left-to-right.
		this.FlowDirection = FlowDirection.LeftToRight;
	}


	/// <summary>
	/// Gets or sets the <see cref="FontFamily"/>
	/// avalonia property.
	/// </summary>
	public FontFamily FontFamily {
		get => this.GetValue(FontFamilyProperty);
		set => this.SetValue(FontFamilyProperty, value);
	}
	
	/// <summary>
	/// Gets or sets the <see cref="FontWeight"/>
	/// avalonia property.
	/// </summary>
	public FontWeight FontWeight {
		get => this.GetValue(FontWeightProperty);
		set => this.SetValue(FontWeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="Foreground"/>
	/// avalonia property.
	/// </summary>
	public IBrush? Foreground {
		get => this.GetValue(ForegroundProperty);
		set => this.SetValue(ForegroundProperty, value);
	}

	/// <summary>
	/// This is called when <em>Avalonia</em> wants the control to render itself.
	/// </summary>
	/// <param name="context">The drawing context.</param>
	public override void Render(DrawingContext context) {
		base.Render(context);

		// Reserved space so initials sit inside the circle rather than touching its edge; at a
		// height of 40 this is 14, so the text's larger side must be at most 26.
		var singleCharacterCrop = (0.35 * this.Bounds.Height).Round();

		string? text = this.Text;
		if (!String.IsNullOrEmpty(text)) {
			// Starts at half the height, never below 8; a height of 40 gives 20.
			var fontSize = Math.Max(8, 0.5 * this.Bounds.Height).Round();
			var typeface = new Typeface(this.FontFamily, FontStyle.Normal, this.FontWeight, FontStretch.Normal);

			FormattedText fortmattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, this.Foreground);
			double maximumTextDimension = Math.Max(fortmattedText.Width, fortmattedText.Height);

			// Adjust the text size if necessary
			while ((fontSize > 8) && ((maximumTextDimension + singleCharacterCrop) > this.Bounds.Height)) {
				fontSize = (fontSize - 1).Round();
				fortmattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fontSize, this.Foreground);
				maximumTextDimension = Math.Max(fortmattedText.Width, fortmattedText.Height);
			}

			// Centres on the measured text, so an overflowing string at size 8 gets negative
			// coordinates and spills evenly on both sides.
			var textPoint = new Point(
				(this.Bounds.Width - fortmattedText.Width) / 2,
				(this.Bounds.Height - fortmattedText.Height) / 2
			);
			context.DrawText(fortmattedText, textPoint);
		}
	}

	/// <summary>
	/// Gets or sets the <see cref="Text"/>
	/// avalonia property.
	/// </summary>
	public string? Text {
		get => this.GetValue(TextProperty);
		set => this.SetValue(TextProperty, value);
	}
}
