using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Avalonia;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Media;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a templated control that provides two lines of text with automatic wrapping between words (at whitespace characters).
	/// </summary>
	[PseudoClasses(":indicator-alone")]
	public class TwoLineLabel : TemplatedControl
	{
		/// <summary>
		/// Identifies the <see cref="HasPopup" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> HasPopupProperty =
			AvaloniaProperty.Register<TwoLineLabel, bool>(nameof(HasPopup));

		/// <summary>
		/// Identifies the <see cref="Line1Text" /> avalonia property.
		/// </summary>
		public static readonly DirectProperty<TwoLineLabel, string> Line1TextProperty =
			AvaloniaProperty.RegisterDirect<TwoLineLabel, string>(nameof(Line1Text), x => x.Line1Text);

		/// <summary>
		/// Identifies the <see cref="Line2Text" /> avalonia property.
		/// </summary>
		public static readonly DirectProperty<TwoLineLabel, string> Line2TextProperty =
			AvaloniaProperty.RegisterDirect<TwoLineLabel, string>(nameof(Line2Text), x => x.Line2Text);

		/// <summary>
		/// Identifies the <see cref="PopupIndicator" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> PopupIndicatorProperty =
			AvaloniaProperty.Register<TwoLineLabel, object?>(nameof(PopupIndicator));

		/// <summary>
		/// Identifies the <see cref="PopupIndicatorTemplate" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty =
			AvaloniaProperty.Register<TwoLineLabel, IDataTemplate?>(nameof(PopupIndicatorTemplate));

		/// <summary>
		/// Identifies the <see cref="Text" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> TextProperty =
			AvaloniaProperty.Register<TwoLineLabel, string?>(nameof(Text));

		/// <summary>
		/// Identifies the <see cref="UseSingleLine" /> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> UseSingleLineProperty =
			AvaloniaProperty.Register<TwoLineLabel, bool>(nameof(UseSingleLine));

		private string? line1Text, line2Text;

		/// <summary>
		/// Each match is a run of characters other than whitespace or a hyphen, so a match is one
		/// word and hyphens also count as break points.
		/// </summary>
		private static readonly Regex splitPointRegex = new Regex(
			"[^\\u0009-\\u000D\\u0020\\u0085\\u1680\\u180E\\u2000-\\u200B\\u2028\\u2029\\u205F\\u3000\\-]+",
			RegexOptions.Compiled);

		/// <summary>
		/// Initializes static members of the <see cref="TwoLineLabel"/> class.
		/// </summary>
		static TwoLineLabel()
		{
			// Any change to the text or to the single line setting re-measures the control, and
			// that is what recalculates the two lines.
			AffectsMeasure<TwoLineLabel>(new AvaloniaProperty[]
			{
				TextProperty, UseSingleLineProperty
			});
		}

		/// <summary>
		/// Splits text into two lines that will best fit within a wrapping control one word at a time.
		/// </summary>
		private void CalculateLines()
		{
			// Remove line returns because they confuse the wrapping algorithm
			var text = (this.Text ?? string.Empty).Replace("\n", " ").Trim();
			// In single line mode line 1 is left empty and all the text goes on line 2, so the
			// ":indicator-alone" pseudo class is not set.
			if (this.UseSingleLine)
			{
				// Single line so make line 1 empty and line 2 the string
				this.Line1Text = string.Empty;
				this.Line2Text = text;
				return;
			}

			var matchIndices = splitPointRegex.Matches(text);
			// Text with one word or none stays whole on line 1.
			if (matchIndices.Count <= 1)
			{
				// Only one point to split on so make line 1 the string and line 2 empty
				this.Line1Text = text;
				this.Line2Text = string.Empty;
				return;
			}

			// Each word is measured on its own with the control's current font, and the separators
			// are not counted in the width.
			var asciiCharacterWidths = new double[matchIndices.Count];
			var totalWidth = 0d;
			var fontTypeface = new Typeface(FontFamily, FontStyle, FontWeight, FontStretch);
			var fontSize = FontSize;
			for (var indexStart = 0; indexStart < asciiCharacterWidths.Length; indexStart++)
			{
				asciiCharacterWidths[indexStart] = new FormattedText(matchIndices[indexStart].Value.Trim(), System.Globalization.CultureInfo.CurrentCulture, this.FlowDirection, fontTypeface, fontSize, Brushes.Black).Width;
				totalWidth += asciiCharacterWidths[indexStart];
			}

			// Total word widths under 28 are treated as too short to split, so the text stays on
			// line 1.
			if (totalWidth < 28)
			{
				// Not wide enough to consistently wrap so treat it as single line
				this.Line1Text = text;
				this.Line2Text = string.Empty;
				return;
			}

			// Two ends of the string are continually migrated towards the center until they intersect
			// Track the total length to the left and right of the intersection point as they are added
			var indexStartStart = 0;
			// The left and right sums each start with the word at their own end, and each step the
			// smaller sum takes the next word. For widths 10, 20, 30, 15 the left takes the 20 and
			// then the right takes the 30, giving 30 against 45, so line 2 starts at the third
			// word.
			var indexEndStart = asciiCharacterWidths.Length - 1;
			var totalWidthStart = asciiCharacterWidths[indexStartStart++];
			var totalWidthEnd = asciiCharacterWidths[indexEndStart--];
			while (indexStartStart <= indexEndStart)
			{
				if (totalWidthStart <= totalWidthEnd)
					totalWidthStart += asciiCharacterWidths[indexStartStart++];
				else
					totalWidthEnd += asciiCharacterWidths[indexEndStart--];
			}
			// When the loop ends, indexEndStart + 1 is the first word of the right side, which is
			// always at least 1 because the left side starts with one word.
			var textLineSplitIndex = indexEndStart + 1;

			// Make the start of the second half into the end of the first
			this.Line1Text = text.Substring(0, matchIndices[textLineSplitIndex].Index).Trim();
			// The split falls at the start of that word, so any separator in front of it ends up
			// on line 1 and is removed by Trim.
			this.Line2Text = text.Substring(matchIndices[textLineSplitIndex].Index, text.Length - matchIndices[textLineSplitIndex].Index).Trim();
		}

		/// <summary>
		/// Updates the style for the current state.
		/// </summary>
		private void UpdateStyle()
		{
			// When line 2 is empty, the popup indicator is styled as standing alone.
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":indicator-alone", string.IsNullOrEmpty(this.Line2Text));
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the popup indicator.
		/// </summary>
		public bool HasPopup
		{
			get => this.GetValue(HasPopupProperty);
			set => this.SetValue(HasPopupProperty, value);
		}

		/// <summary>
		/// Gets the first line of text.
		/// </summary>
		public string? Line1Text
		{
			get => this.line1Text;
			private set => this.SetAndRaise(Line1TextProperty, ref this.line1Text, value);
		}

		/// <summary>
		/// Gets the second line of text.
		/// </summary>
		public string? Line2Text
		{
			get => this.line2Text;
			private set => this.SetAndRaise(Line2TextProperty, ref this.line2Text, value);
		}

		/// <summary>
		/// Measures the child elements of an <see cref="T:System.Windows.Controls.Panel"/> in anticipation of arranging them during the <see cref="M:System.Windows.Controls.Panel.ArrangeOverride(System.Windows.Size)"/> pass.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.Windows.Size"/> that represents the size that is required to arrange child content.
		/// </returns>
		/// <param name="availableSize">The size that this object can give to child objects. Infinity (<see cref="F:System.Double.PositiveInfinity"/>) can be specified as a value to indicate that the object will size to whatever content is available.</param>
		protected override Size MeasureOverride(Size availableSize)
		{
			// The lines are rebuilt on every measure pass so they follow the current font and text
			// before the template is measured.
			this.CalculateLines();
			this.UpdateStyle();
			return base.MeasureOverride(availableSize);
		}

		/// <summary>
		/// Gets or sets the popup indicator value.
		/// </summary>
		public object? PopupIndicator
		{
			get => this.GetValue(PopupIndicatorProperty);
			set => this.SetValue(PopupIndicatorProperty, value);
		}

		/// <summary>
		/// Gets or sets the popup indicator template.
		/// </summary>
		public IDataTemplate? PopupIndicatorTemplate
		{
			get => this.GetValue(PopupIndicatorTemplateProperty);
			set => this.SetValue(PopupIndicatorTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets the text to wrap between two lines.
		/// </summary>
		public string? Text
		{
			get => this.GetValue(TextProperty);
			set => this.SetValue(TextProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether to display all text on a single single line.
		/// </summary>
		public bool UseSingleLine
		{
			get => this.GetValue(UseSingleLineProperty);
			set => this.SetValue(UseSingleLineProperty, value);
		}
	}
}
