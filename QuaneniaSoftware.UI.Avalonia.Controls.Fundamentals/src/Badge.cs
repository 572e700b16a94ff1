using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Themes;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a content control that supports content and dot representation.
/// </summary>
[TemplatePart(Name = "PART_RootContent", Type = typeof(Visual))]
[PseudoClasses(":hide", ":show")]
[PseudoClasses(":dot")]
public class Badge : ContentControl {
	/// <summary>
	/// Identifies the <see cref="DotLength"/> property.
	/// </summary>
	public static readonly StyledProperty<double> DotLengthProperty = AvaloniaProperty.Register<Badge, double>(nameof(DotLength), 8);
	
	/// <summary>
	/// Identifies the <see cref="IsActive"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsActiveProperty = AvaloniaProperty.Register<Badge, bool>(nameof(IsActive), true);
	
	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<Badge>();
	
	/// <summary>
	/// Identifies the <see cref="Kind"/> property.
	/// </summary>
	public static readonly StyledProperty<BadgeKind> KindProperty = AvaloniaProperty.Register<Badge, BadgeKind>(nameof(Kind), BadgeKind.Default);

	/// <summary>
	/// Null means the visibility of the adorned element is unknown; CoerceIsVisible then treats it
	/// as visible.
	/// </summary>
	bool? isAdornedElementVisible;
	Visual? rootContent;

	/// <summary>
	/// Initializes the <see cref="Badge"/> class.
	/// </summary>
	static Badge() {
		// IsVisible is coerced, so a Badge is shown only when the adorned element is not known to
		// be hidden, the requested value is true, and IsActive is true.
		IsVisibleProperty.OverrideMetadata(typeof(Badge), new StyledPropertyMetadata<bool>(coerce: CoerceIsVisible));

		KindProperty.Changed.AddClassHandler<Badge>((x, _) => x.UpdatePseudoClasses());
		ContentProperty.Changed.AddClassHandler<Badge>((x, _) => x.UpdatePseudoClasses());
		ContentTemplateProperty.Changed.AddClassHandler<Badge>((x, _) => x.UpdatePseudoClasses());
		IsActiveProperty.Changed.AddClassHandler<Badge>((x, e) => x.OnIsActiveChanged(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="Badge"/> class.
	/// </summary>
	public Badge() {
		// License validation runs in the constructor, before the initial pseudo-class update.
		AssemblyInfo.Instance.ValidateLicense(this);
		// The initial :dot state is set at once, because the change handlers fire only on later
		// property changes.
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Coerces the <see cref="Visual.IsVisible"/> value.
	/// </summary>
	/// <param name="target">The target object.</param>
	/// <param name="value">The value to coerce.</param>
	/// <returns>The coerced value.</returns>
	private static bool CoerceIsVisible(AvaloniaObject target, bool value) {
		if (target is not Badge badge) {
			return value;
		}
		// A hidden adorned element wins over both the requested value and IsActive.
		if (!badge.IsAdornedElementVisible.GetValueOrDefault(true)) {
			return false;
		}
		if (!value) {
			return false;
		}
		return badge.IsActive;
	}

	/// <summary>
	/// Occurs when the <see cref="IsActive"/> property is changed.
	/// </summary>
	/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
	private void OnIsActiveChanged(AvaloniaPropertyChangedEventArgs e) {
		// Turning on re-coerces IsVisible so the badge can appear again. Turning off only swaps
		// pseudo-classes and does not re-coerce here, which leaves any hide transition driven by
		// styles free to play.
		if (e.GetNewValue<bool>()) {
			CoerceValue(IsVisibleProperty);
			ApplyShowPseudoClasses();
		}
		else {
			ApplyHidePseudoClasses();
		}
	}

	/// <summary>
	/// Applies the pseudo-classes for a hidden badge.
	/// </summary>
	private void ApplyHidePseudoClasses() {
		// Both pseudo-classes are always set together, so :hide and :show stay mutually exclusive.
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":hide", true);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":show", false);
	}

	/// <summary>
	/// Applies the pseudo-classes for a shown badge.
	/// </summary>
	private void ApplyShowPseudoClasses() {
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":show", true);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":hide", false);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the adorned element is visible.
	/// </summary>
	/// <value>
	/// A value indicating whether the adorned element is visible, or <c>null</c> if unknown.
	/// </value>
	internal bool? IsAdornedElementVisible {
		get => isAdornedElementVisible;
		set {
			// Coercion runs only on a real change, which avoids repeated layout work when the same
			// value is assigned again.
			if (isAdornedElementVisible != value) {
				isAdornedElementVisible = value;
				CoerceValue(IsVisibleProperty);
			}
		}
	}

	/// <summary>
	/// Handles <see cref="AvaloniaObject.PropertyChanged"/> changed events.
	/// </summary>
	/// <param name="sender">The sender.</param>
	/// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
	private void AdornedElement_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e) {
		// Other property changes on the root content are ignored; only its visibility affects
		// whether the badge is shown.
		if ((e.Property == IsVisibleProperty)) {
			IsAdornedElementVisible = e.GetNewValue<bool>();
		}
	}

	/// <summary>
	/// Gets or sets the root content, attaching to its property changes.
	/// </summary>
	private Visual? RootContent {
		get => rootContent;
		set {
			// The handler is detached from the previous root content before reassigning, so a
			// template that is applied again does not leave an old visual subscribed.
			if (rootContent != null) {
				rootContent.PropertyChanged -= AdornedElement_PropertyChanged;
			}
			rootContent = value;
			if (rootContent != null) {
				rootContent.PropertyChanged += AdornedElement_PropertyChanged;
			}
		}
	}

	/// <summary>
	/// Updates the pseudo-classes of the badge.
	/// </summary>
	private void UpdatePseudoClasses() {
		// The Default kind falls back to a dot only when there is neither content nor a content
		// template. For example, Content set to "3" gives a content badge, while no content at all
		// gives a dot.
		var isDot = Kind switch {
			BadgeKind.Dot => true,
			BadgeKind.Content => false,
			_ => ((Content == null) && (ContentTemplate == null)),
		};
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":dot", isDot);
	}

	/// <summary>
	/// Updates the <see cref="IsVisibleProperty"/> value.
	/// </summary>
	protected virtual void CoerceAllProperties() {
		CoerceValue(IsVisibleProperty);
	}

	/// <summary>
	/// Gets or sets the size (width and height) of the <see cref="Badge"/> when <see cref="KindProperty"/> is not set to <see cref="BadgeKind.Content"/>.
	/// </summary>
	/// <value>
	/// The size (width and height) of the <see cref="Badge"/> when <see cref="KindProperty"/> is not set to <see cref="BadgeKind.Content"/>.
	/// The default value is <c>8.0</c>.
	/// </value>
	public double DotLength {
		get => GetValue(DotLengthProperty);
		set => SetValue(DotLengthProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the badge is active.
	/// </summary>
	/// <value>
	/// A value indicating whether the badge is active.
	/// The default value is <c>true</c>.
	/// </value>
	public bool IsActive {
		get => GetValue(IsActiveProperty);
		set => SetValue(IsActiveProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether animations are enabled.
	/// </summary>
	/// <value>
	/// A value indicating whether animations are enabled.
	/// The default value is <c>true</c>.
	/// </value>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the kind of badge.
	/// </summary>
	/// <value>
	/// The kind of badge.
	/// The default value is <see cref="BadgeKind.Default"/>.
	/// </value>
	public BadgeKind Kind {
		get => GetValue(KindProperty);
		set => SetValue(KindProperty, value);
	}

	/// <summary>
	/// Measures the control.
	/// </summary>
	/// <param name="availableSize">The available size that was given by the parent control.</param>
	/// <returns>The desired size of the control.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		var result = base.MeasureOverride(availableSize);
		// This check reads the pseudo-class, so it depends on UpdatePseudoClasses having already
		// run for the current Kind and content.
		if (PseudoClasses.Contains(":dot")) {
			// Width and height are provided by style template
			return result;
		}

		// Ensure width is not less than height
		return ((result.Width < result.Height)
			? result.WithWidth(result.Height)
			: result);
	}

	/// <summary>
	/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
	/// </summary>
	/// <param name="e"><see cref="TemplateAppliedEventArgs"/> containing information about which <see cref="INameScope"/> contains a given name.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// IsVisible is coerced again once the template exists, before the root content is
		// attached.
		CoerceAllProperties();

		// Get a reference to the root content
		RootContent = e.NameScope.Get<Visual>("PART_RootContent");

		// Update the pseudo classes
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Creates an <see cref="BadgeAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>An <see cref="BadgeAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new BadgeAutomationPeer(this);
	}

	/// <summary>
	/// Returns a <see cref="string"/> that represents the current object.
	/// </summary>
	/// <returns>
	/// A <see cref="string"/> that represents the current object.
	/// </returns>
	public override string ToString() {
		return $"{GetType().FullName}[Kind='{Kind}']";
	}
}
