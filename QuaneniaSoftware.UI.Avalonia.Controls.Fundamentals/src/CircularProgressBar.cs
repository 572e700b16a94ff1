using System;
using System.Globalization;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
	/// <summary>Represents a control that displays its progress using a circular style progress indicator.</summary>
	[PseudoClasses(":has-progress-text", ":no-progress-text")]
	[PseudoClasses(":determinate", ":indeterminate")]
	public class CircularProgressBar : RangeBase
	{
		/// <summary>Identifies the <see cref="IndicatorBrush"/> avalonia property.</summary>
		public static readonly StyledProperty<IBrush> IndicatorBrushProperty = AvaloniaProperty.Register<CircularProgressBar, IBrush>(nameof(IndicatorBrush), defaultValue: null, inherits: false, defaultBindingMode: BindingMode.OneWay);
		/// <summary>
		/// A single settings instance is kept for the control's whole lifetime and only its
		/// properties are updated, so template bindings to TemplateSettings never need to be
		/// re-targeted.
		/// </summary>
		private readonly CircularProgressBarTemplateSettings templateSettings = new();

		/// <summary>Identifies the <see cref="IsAnimationEnabled"/> avalonia property.</summary>
		/// <remarks>Any animations with this property enabled should animate only when it's <c>true</c>.</remarks>
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty = Themes.ThemeProperties.IsAnimationEnabledProperty.AddOwner<CircularProgressBar>();

		/// <summary>Identifies the <see cref="IsIndeterminate"/> avalonia property.</summary>
		public static readonly StyledProperty<bool> IsIndeterminateProperty = AvaloniaProperty.Register<CircularProgressBar, bool>(nameof(IsIndeterminate), false, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="IsProgressTextAllowed"/> avalonia property.</summary>
		public static readonly StyledProperty<bool> IsProgressTextAllowedProperty = AvaloniaProperty.Register<CircularProgressBar, bool>(nameof(IsProgressTextAllowed), true, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="LineCap"/> avalonia property.</summary>
		public static readonly StyledProperty<PenLineCap> LineCapProperty = AvaloniaProperty.Register<CircularProgressBar, PenLineCap>(nameof(LineCap), PenLineCap.Round, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="LineDashArray"/> avalonia property.</summary>
		public static readonly StyledProperty<AvaloniaList<double>> LineDashArrayProperty = AvaloniaProperty.Register<CircularProgressBar, AvaloniaList<double>>(nameof(LineDashArray), defaultValue: null, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="LineDashOffset"/> avalonia property.</summary>
		public static readonly StyledProperty<double> LineDashOffsetProperty = AvaloniaProperty.Register<CircularProgressBar, double>(nameof(LineDashOffset), 0.0, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="LineThickness"/> avalonia property.</summary>
		public static readonly StyledProperty<double> LineThicknessProperty = AvaloniaProperty.Register<CircularProgressBar, double>(nameof(LineThickness), 4.0, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="ProgressTextFormat"/> avalonia property.</summary>
		public static readonly StyledProperty<string> ProgressTextFormatProperty = AvaloniaProperty.Register<CircularProgressBar, string>(nameof(ProgressTextFormat), GetDefaultFormat(), inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Identifies the <see cref="TrackBrush"/> avalonia property.</summary>
		public static readonly StyledProperty<IBrush> TrackBrushProperty = AvaloniaProperty.Register<CircularProgressBar, IBrush>(nameof(TrackBrush), defaultValue: null, inherits: false, defaultBindingMode: BindingMode.OneWay);

		/// <summary>Initializes static members of the <see cref="CircularProgressBar"/> class.</summary>
		static CircularProgressBar()
		{
			// Switching IsIndeterminate affects both the pseudo-classes and the arc angles, so it
			// routes through a handler that refreshes both. IsProgressTextAllowed changes only the
			// pseudo-classes.
			IsIndeterminateProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.OnIsIndeterminateChanged());
			IsProgressTextAllowedProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.ApplyPseudoClasses());
			// Each input to the percentage, text or angles re-runs UpdateTemplateSettings, keeping
			// TemplateSettings in step with Minimum, Maximum, Value and the format.
			MaximumProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.UpdateTemplateSettings());
			MinimumProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.UpdateTemplateSettings());
			ProgressTextFormatProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.UpdateTemplateSettings());
			ValueProperty.Changed.AddClassHandler<CircularProgressBar>((x, e) => x.UpdateTemplateSettings());
		}

		/// <summary>Initializes a new instance of the <see cref="CircularProgressBar"/> class.</summary>
		public CircularProgressBar()
		{
			QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);
			// The pseudo-classes and template settings are initialized here so they are valid
			// before any property change fires and before the template is applied.
			ApplyPseudoClasses();
			UpdateTemplateSettings();
		}

		/// <summary>Gets the default format for the progress text.</summary>
		/// <returns>A <see cref="String"/> that contains a composite format string.</returns>
		private static string GetDefaultFormat()
		{
			// The PercentPositivePattern codes 0 to 3 are mapped to where the percent sign sits
			// and whether a space separates it from the number. Any other code falls back to a
			// trailing sign with no space.
			return CultureInfo.CurrentCulture.NumberFormat.PercentPositivePattern switch
			{
				0 => "{1:0} %",
				1 => "{1:0}%",
				2 => "%{1:0}",
				3 => "% {1:0}",
				_ => "{1:0}%",
			};
		}

		/// <summary>Called when the <see cref="IsIndeterminate"/> property changes.</summary>
		private void OnIsIndeterminateChanged()
		{
			this.ApplyPseudoClasses();
			this.UpdateTemplateSettings();
		}

		/// <summary>Updates the template settings to reflect the current progress state.</summary>
		private void UpdateTemplateSettings()
		{
			var settings = this.TemplateSettings;
			// A zero-width range (Minimum equal to Maximum) is treated as complete rather than
			// dividing by zero. Otherwise the ratio is clamped, so a Value outside the range still
			// yields a fraction from 0 to 1; with Minimum 0, Maximum 200 and Value 50 this gives
			// 0.25.
			settings.Percentage = Math.Abs(this.Maximum - this.Minimum) < double.Epsilon
				? 1.0
				: ((this.Value - this.Minimum) / (this.Maximum - this.Minimum)).ClampToPercentage();
			// The format receives Value, the percentage scaled to 0–100, Minimum and Maximum as
			// arguments {0} to {3}, so a custom ProgressTextFormat can refer to any of them. The
			// default formats use only {1}; with Percentage 0.25 they produce "25%" or a
			// culture-specific variant.
			settings.ProgressText = string.Format(this.ProgressTextFormat, this.Value, settings.Percentage * 100.0, this.Minimum, this.Maximum);

			// When indeterminate, the arc is a fixed quarter turn whatever the Value, leaving the
			// template to supply any motion. Percentage and ProgressText are still computed above,
			// so they stay current if IsIndeterminate is switched off later.
			if (this.IsIndeterminate)
			{
				settings.StartAngle = 0.0;
				settings.SweepAngle = 90.0;
			}
			else
			{
				settings.StartAngle = 0.0;
				// The determinate arc always starts at angle 0 and sweeps in proportion to the
				// percentage; 0.25 gives a 90 degree sweep and 1.0 a full circle.
				settings.SweepAngle = 360.0 * settings.Percentage;
			}
		}

		/// <summary>Applies the pseudo-classes that reflect the current state of the control.</summary>
		private void ApplyPseudoClasses()
		{
			// The determinate and indeterminate classes are likewise kept mutually exclusive, so a
			// style can target either state.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":determinate", !IsIndeterminate);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":indeterminate", IsIndeterminate);
			// Progress text is shown only when the bar is determinate and text is allowed. The
			// has/no pair is always set as opposites, so exactly one of the two is active for
			// styles to match.
			var hasProgressText = !this.IsIndeterminate && this.IsProgressTextAllowed;
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":has-progress-text", hasProgressText);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":no-progress-text", !hasProgressText);
		}

		/// <summary>
		/// Arranges the control and updates the radius in the template settings.
		/// </summary>
		/// <param name="finalSize">The size that this object should use to arrange itself and its children.</param>
		/// <returns>The size that was used.</returns>
		protected override global::Avalonia.Size ArrangeOverride(global::Avalonia.Size finalSize)
		{
			// The radius is derived from the final arranged size rather than the measured size,
			// because the parent may arrange the control at a size other than the square it
			// requested.
			var result = base.ArrangeOverride(finalSize);

			// Update radius
			var padding = this.Padding;
			// The radius is half the smaller padded dimension, so the ring always fits a square
			// inside the content area. For example, 100×60 with padding 5 on every side gives
			// min(90, 50) / 2 = 25. Each dimension is floored at zero, so padding larger than the
			// size never yields a negative radius.
			this.TemplateSettings.Radius = (Math.Min(Math.Max(0, finalSize.Width - padding.Left - padding.Right),
				Math.Max(0, finalSize.Height - padding.Top - padding.Bottom))) / 2;

			return result;
		}

		/// <summary>Gets or sets the brush that is used to paint the indicator path.</summary>
		/// <returns>The brush that is used to paint the indicator path.</returns>
		public IBrush? IndicatorBrush
		{
			get => this.GetValue(IndicatorBrushProperty);
			set => this.SetValue(IndicatorBrushProperty, value);
		}

		/// <summary>Gets or sets a value indicating whether animations are enabled.</summary>
		/// <value>
		/// <c>true</c> if animations are enabled; otherwise, <c>false</c>.
		/// </value>
		public bool IsAnimationEnabled
		{
			get => this.GetValue(IsAnimationEnabledProperty);
			set => this.SetValue(IsAnimationEnabledProperty, value);
		}

		/// <summary>Gets or sets a value indicating whether the progress bar is indeterminate.</summary>
		/// <value>
		/// <c>true</c> if the progress bar is indeterminate; otherwise, <c>false</c>. The default is <c>false</c>.
		/// </value>
		public bool IsIndeterminate
		{
			get => this.GetValue(IsIndeterminateProperty);
			set => this.SetValue(IsIndeterminateProperty, value);
		}

		/// <summary>Gets or sets a value indicating whether displaying progress text is allowed.</summary>
		/// <value>
		/// <c>true</c> if displaying progress text is allowed; otherwise, <c>false</c>. The default is <c>true</c>.
		/// </value>
		public bool IsProgressTextAllowed
		{
			get => this.GetValue(IsProgressTextAllowedProperty);
			set => this.SetValue(IsProgressTextAllowedProperty, value);
		}

		/// <summary>Gets or sets the shape that is used at the ends of the progress line.</summary>
		public PenLineCap LineCap
		{
			get => this.GetValue(LineCapProperty);
			set => this.SetValue(LineCapProperty, value);
		}

		/// <summary>
		/// Gets or sets a collection of <see cref="double"/> values that indicates the pattern of dashes and
		/// gaps that is used to paint the progress line.
		/// </summary>
		public AvaloniaList<double>? LineDashArray
		{
			get => this.GetValue(LineDashArrayProperty);
			set => this.SetValue(LineDashArrayProperty, value);
		}

		/// <summary>
		/// Gets or sets a <see cref="double"/> value that specifies the distance within the dash pattern where a dash begins.
		/// </summary>
		public double LineDashOffset
		{
			get => this.GetValue(LineDashOffsetProperty);
			set => this.SetValue(LineDashOffsetProperty, value);
		}

		/// <summary>Gets or sets the thickness of the progress line.</summary>
		public double LineThickness
		{
			get => this.GetValue(LineThicknessProperty);
			set => this.SetValue(LineThicknessProperty, value);
		}

		/// <summary>Measures the control, which always requests a square size.</summary>
		/// <param name="availableSize">
		/// The available size that is given by the parent element. This size can be infinity (for stack panel children for example) when the
		/// parent is able to grow without bounds.
		/// </param>
		/// <returns>The square size that the control requests.</returns>
		protected override global::Avalonia.Size MeasureOverride(global::Avalonia.Size availableSize)
		{
			base.MeasureOverride(availableSize);

			// Use a small default size when both dimensions are unconstrained
			var size = 16.0;
			// When only one dimension is bounded, that dimension is used for both sides. When both
			// are bounded, the smaller one is used, keeping the requested size square. The 16
			// fallback applies only when neither dimension is bounded, as inside a stack panel
			// that can grow without limit.
			if (!Double.IsPositiveInfinity(availableSize.Width))
			{
				size = Double.IsPositiveInfinity(availableSize.Height)
					? availableSize.Width
					: Math.Min(availableSize.Width, availableSize.Height);
			}
			else if (!Double.IsPositiveInfinity(availableSize.Height))
			{
				size = availableSize.Height;
			}

			return new global::Avalonia.Size(size, size);
		}

		/// <summary>Called when the control template is applied.</summary>
		/// <param name="e">A <see cref="TemplateAppliedEventArgs"/> that contains the event data.</param>
		protected override void OnApplyTemplate(global::Avalonia.Controls.Primitives.TemplateAppliedEventArgs e)
		{
			base.OnApplyTemplate(e);
			// This recomputes after the template is applied, so newly created template parts bound
			// to TemplateSettings pick up the current state.
			this.UpdateTemplateSettings();
		}

		/// <summary>
		/// Returns AutomationPeer for ProgressBar control.
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			// The standard progress bar automation peer is reused, so assistive technologies read
			// this control as an ordinary range-based progress bar.
			return new ProgressBarAutomationPeer(this);
		}

		/// <summary>Gets or sets a composite string that specifies the progress text format.</summary>
		/// <returns>A <see cref="String"/> that contains the progress text format.</returns>
		public string ProgressTextFormat
		{
			get => this.GetValue(ProgressTextFormatProperty);
			set => this.SetValue(ProgressTextFormatProperty, value);
		}

		/// <summary>Gets the template settings that are exposed to the template.</summary>
		/// <returns>The template settings.</returns>
		public CircularProgressBarTemplateSettings TemplateSettings => this.templateSettings;

		/// <summary>Gets or sets the brush that is used to paint the track path.</summary>
		/// <returns>The brush that is used to paint the track path.</returns>
		public IBrush? TrackBrush
		{
			get => this.GetValue(TrackBrushProperty);
			set => this.SetValue(TrackBrushProperty, value);
		}

		/// <summary>
		/// Provides settings for the control template.
		/// </summary>
		public class CircularProgressBarTemplateSettings : AvaloniaObject
		{
			/// <summary>Identifies the <see cref="Percentage"/> avalonia property.</summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> PercentageProperty = AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(Percentage), x => x.Percentage, defaultBindingMode: BindingMode.OneWay);
			private double percentage;

			/// <summary>Identifies the <see cref="ProgressText"/> avalonia property.</summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, string> ProgressTextProperty = AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, string>(nameof(ProgressText), x => x.ProgressText, defaultBindingMode: BindingMode.OneWay);
			private string? progressText;

			/// <summary>Identifies the <see cref="Radius"/> avalonia property.</summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> RadiusProperty = AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(Radius), x => x.Radius, defaultBindingMode: BindingMode.OneWay);
			private double radius;

			/// <summary>Identifies the <see cref="StartAngle"/> avalonia property.</summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> StartAngleProperty = AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(StartAngle), x => x.StartAngle, defaultBindingMode: BindingMode.OneWay);
			private double startAngle;

			/// <summary>Identifies the <see cref="SweepAngle"/> avalonia property.</summary>
			public static readonly DirectProperty<CircularProgressBarTemplateSettings, double> SweepAngleProperty = AvaloniaProperty.RegisterDirect<CircularProgressBarTemplateSettings, double>(nameof(SweepAngle), x => x.SweepAngle, defaultBindingMode: BindingMode.OneWay);
			private double sweepAngle;

			/// <summary>Gets the percentage.</summary>
			public double Percentage
			{
				get => this.percentage;
				// The setters are internal, so only the owning control updates these values.
				// SetAndRaise notifies template bindings only when a value actually changes.
				internal set => this.SetAndRaise(PercentageProperty, ref this.percentage, value);
			}

			/// <summary>Gets the progress text.</summary>
			public string? ProgressText
			{
				get => this.progressText;
				internal set => this.SetAndRaise(ProgressTextProperty, ref this.progressText, value);
			}

			/// <summary>Gets the radius.</summary>
			public double Radius
			{
				get => this.radius;
				internal set => this.SetAndRaise(RadiusProperty, ref this.radius, value);
			}

			/// <summary>Gets the starting angle for the animated indeterminate progress arc segment.</summary>
			public double StartAngle
			{
				get => this.startAngle;
				internal set => this.SetAndRaise(StartAngleProperty, ref this.startAngle, value);
			}

			/// <summary>Gets the sweep angle for the animated indeterminate progress arc segment.</summary>
			public double SweepAngle
			{
				get => this.sweepAngle;
				internal set => this.SetAndRaise(SweepAngleProperty, ref this.sweepAngle, value);
			}
		}
	}
}
