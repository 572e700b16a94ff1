using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Input;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Media;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a control that supports a user prompt and supplies a variety of ways to format that prompt.
/// </summary>
[PseudoClasses(":checked")]
[PseudoClasses(":error", ":information", ":question", ":warning")]
[PseudoClasses(":expanded")]
[TemplatePart("PART_ButtonItemsControl", typeof(UserPromptButtonItemsControl))]
public class UserPromptControl : HeaderedContentControl {
	private static readonly Logger? _logger;
	private UserPromptButtonItemsControl? _buttonItemsControl;
	private bool _canExpand;
	private bool _hasAlignedHeader;
	private bool _hasCheckBoxContent;
	private bool _hasExpandedInformationContent;
	private bool _hasFooter;
	private bool _hasHeader;
	private bool _initialGotFocusEventHandled;
	private ICommand? _setResultCommand;

	public static readonly AttachedProperty<string?> ButtonClipboardTextProperty;
	public static readonly StyledProperty<string?> ButtonItemsClipboardTextProperty;
	public static readonly StyledProperty<HorizontalAlignment> ButtonItemsHorizontalAlignmentProperty;
	public static readonly StyledProperty<IEnumerable?> ButtonItemsProperty;
	public static readonly AttachedProperty<MessageBoxResult> ButtonResultProperty;
	public static readonly StyledProperty<ControlTheme?> ButtonThemeProperty;
	public static readonly DirectProperty<UserPromptControl, bool> CanExpandProperty;
	public static readonly StyledProperty<string?> CheckBoxContentClipboardTextProperty;
	public static readonly StyledProperty<object?> CheckBoxContentProperty;
	public static readonly StyledProperty<IDataTemplate?> CheckBoxContentTemplateProperty;
	public static readonly StyledProperty<MessageBoxResult?> CloseResultProperty;
	public static readonly StyledProperty<string?> ContentClipboardTextProperty;
	public static readonly StyledProperty<double> ContentMaxHeightProperty;
	public static readonly StyledProperty<double> ContentMaxWidthProperty;
	public static readonly StyledProperty<string?> DefaultButtonClassesProperty;
	public static readonly StyledProperty<MessageBoxResult> DefaultResultProperty;
	public static readonly StyledProperty<int> ElevationProperty;
	public static readonly StyledProperty<string?> ExpandedInformationCollapsedHeaderTextProperty;
	public static readonly StyledProperty<string?> ExpandedInformationContentClipboardTextProperty;
	public static readonly StyledProperty<object?> ExpandedInformationContentProperty;
	public static readonly StyledProperty<IDataTemplate?> ExpandedInformationContentTemplateProperty;
	public static readonly StyledProperty<string?> ExpandedInformationExpandedHeaderTextProperty;
	public static readonly StyledProperty<string?> FooterClipboardTextProperty;
	public static readonly StyledProperty<object?> FooterIconProperty;
	public static readonly StyledProperty<IDataTemplate?> FooterIconTemplateProperty;
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'FooterIconProperty' instead.")]
	[Browsable(false)]
	public static readonly DirectProperty<UserPromptControl, IImage?> FooterImageSourceProperty;
	public static readonly StyledProperty<object?> FooterProperty;
	public static readonly StyledProperty<IDataTemplate?> FooterTemplateProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasAlignedHeaderProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasCheckBoxContentProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasExpandedInformationContentProperty;
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'IsFooterIconVisibleProperty' instead.")]
	public static readonly DirectProperty<UserPromptControl, bool> HasFooterImageProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasFooterProperty;
	public static readonly DirectProperty<UserPromptControl, bool> HasHeaderProperty;
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	[Obsolete("Use 'IsStatusIconVisibleProperty' instead.")]
	public static readonly DirectProperty<UserPromptControl, bool> HasStatusImageProperty;
	public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty;
	public static readonly StyledProperty<IBrush?> HeaderBorderBrushProperty;
	public static readonly StyledProperty<Thickness> HeaderBorderThicknessProperty;
	public static readonly StyledProperty<string?> HeaderClipboardTextProperty;
	public static readonly StyledProperty<double> HeaderFontSizeProperty;
	public static readonly StyledProperty<IBrush?> HeaderForegroundProperty;
	public static readonly StyledProperty<object?> HelpCommandParameterProperty;
	public static readonly StyledProperty<ICommand?> HelpCommandProperty;
	public static readonly StyledProperty<ScrollBarVisibility> HorizontalScrollBarVisibilityProperty;
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty;
	public static readonly StyledProperty<bool> IsCheckedProperty;
	public static readonly StyledProperty<bool> IsExpandedProperty;
	public static readonly StyledProperty<bool?> IsFooterIconVisibleProperty;
	public static readonly StyledProperty<bool> IsShadowEnabledProperty;
	public static readonly StyledProperty<bool?> IsStatusIconVisibleProperty;
	public static readonly StyledProperty<object?> ResultProperty;
	public static readonly StyledProperty<Color> ShadowColorProperty;
	public static readonly StyledProperty<double> ShadowOpacityProperty;
	public static readonly StyledProperty<MessageBoxButtons> StandardButtonsProperty;
	public static readonly StyledProperty<MessageBoxImage> StandardStatusIconProperty;
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obsolete("Use 'StandardStatusIconProperty' instead.")]
	public static readonly DirectProperty<UserPromptControl, MessageBoxImage> StandardStatusImageProperty;
	public static readonly StyledProperty<object?> StatusIconProperty;
	public static readonly StyledProperty<IDataTemplate?> StatusIconTemplateProperty;
	[Obsolete("Use 'StatusIconProperty' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public static readonly DirectProperty<UserPromptControl, IImage?> StatusImageSourceProperty;
	public static readonly StyledProperty<IBrush?> TrayBackgroundProperty;
	public static readonly StyledProperty<IBrush?> TrayForegroundProperty;
	public static readonly StyledProperty<ScrollBarVisibility> VerticalScrollBarVisibilityProperty;

	/// <summary>
	/// Occurs when the user prompt is responding to clicking a button.
	/// </summary>
	public event EventHandler<UserPromptResponseEventArgs>? Responding;

	/// <summary>
	/// Initializes the <see cref="UserPromptControl"/> class: registers its properties and class handlers and sets its logger.
	/// </summary>
	static UserPromptControl() {
		_logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptControl>();

		ButtonClipboardTextProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, AvaloniaObject, string?>("ButtonClipboardText");
		ButtonResultProperty = AvaloniaProperty.RegisterAttached<UserPromptControl, AvaloniaObject, MessageBoxResult>("ButtonResult");
		ButtonItemsProperty = AvaloniaProperty.Register<UserPromptControl, IEnumerable?>(nameof(ButtonItems), coerce: OnButtonItemsCoerce);
		ButtonItemsClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ButtonItemsClipboardText), coerce: OnButtonItemsClipboardTextCoerce);
		ButtonItemsHorizontalAlignmentProperty = AvaloniaProperty.Register<UserPromptControl, HorizontalAlignment>(nameof(ButtonItemsHorizontalAlignment), HorizontalAlignment.Right);
		ButtonThemeProperty = AvaloniaProperty.Register<UserPromptControl, ControlTheme?>(nameof(ButtonTheme));
		CanExpandProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(CanExpand), o => o.CanExpand);
		CheckBoxContentProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(CheckBoxContent), coerce: OnEmptyStringContentCoerce);
		CheckBoxContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(CheckBoxContentClipboardText), coerce: OnCheckBoxContentClipboardTextCoerce);
		CheckBoxContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(CheckBoxContentTemplate));
		CloseResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult?>(nameof(CloseResult), coerce: OnCloseResultCoerce);
		ContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ContentClipboardText), coerce: OnContentClipboardTextCoerce);
		ContentMaxHeightProperty = AvaloniaProperty.Register<UserPromptControl, double>(nameof(ContentMaxHeight), double.PositiveInfinity);
		ContentMaxWidthProperty = AvaloniaProperty.Register<UserPromptControl, double>(nameof(ContentMaxWidth), double.PositiveInfinity);
		DefaultButtonClassesProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(DefaultButtonClasses), "accent");
		DefaultResultProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxResult>(nameof(DefaultResult));
		ElevationProperty = ShadowChrome.ElevationProperty.AddOwner<UserPromptControl>();
		ExpandedInformationCollapsedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ExpandedInformationCollapsedHeaderText), coerce: OnEmptyStringCoerce);
		ExpandedInformationContentProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(ExpandedInformationContent), coerce: OnEmptyStringContentCoerce);
		ExpandedInformationContentClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ExpandedInformationContentClipboardText), coerce: OnExpandedInformationContentClipboardTextCoerce);
		ExpandedInformationContentTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(ExpandedInformationContentTemplate));
		ExpandedInformationExpandedHeaderTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(ExpandedInformationExpandedHeaderText), coerce: OnEmptyStringCoerce);
		FooterProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(Footer), coerce: OnEmptyStringContentCoerce);
		FooterClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(FooterClipboardText), coerce: OnFooterClipboardTextCoerce);
		FooterIconProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(FooterIcon));
		FooterIconTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(FooterIconTemplate));
		FooterTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(FooterTemplate));
		HasAlignedHeaderProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasAlignedHeader), o => o.HasAlignedHeader);
		HasCheckBoxContentProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasCheckBoxContent), o => o.HasCheckBoxContent);
		HasExpandedInformationContentProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasExpandedInformationContent), o => o.HasExpandedInformationContent);
		HasFooterProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasFooter), o => o.HasFooter);
		HasHeaderProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasHeader), o => o.HasHeader);
		HeaderBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(HeaderBackground));
		HeaderBorderBrushProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(HeaderBorderBrush));
		HeaderBorderThicknessProperty = AvaloniaProperty.Register<UserPromptControl, Thickness>(nameof(HeaderBorderThickness));
		HeaderClipboardTextProperty = AvaloniaProperty.Register<UserPromptControl, string?>(nameof(HeaderClipboardText), coerce: OnHeaderClipboardTextCoerce);
		HeaderFontSizeProperty = AvaloniaProperty.Register<UserPromptControl, double>(nameof(HeaderFontSize), 18d);
		HeaderForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(HeaderForeground));
		HelpCommandProperty = AvaloniaProperty.Register<UserPromptControl, ICommand?>(nameof(HelpCommand));
		HelpCommandParameterProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(HelpCommandParameter));
		HorizontalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(nameof(HorizontalScrollBarVisibility), ScrollBarVisibility.Disabled);
		IsAnimationEnabledProperty = Themes.ThemeProperties.IsAnimationEnabledProperty.AddOwner<UserPromptControl>();
		IsCheckedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(nameof(IsChecked), defaultBindingMode: global::Avalonia.Data.BindingMode.TwoWay);
		IsExpandedProperty = AvaloniaProperty.Register<UserPromptControl, bool>(nameof(IsExpanded), defaultBindingMode: global::Avalonia.Data.BindingMode.TwoWay);
		IsFooterIconVisibleProperty = AvaloniaProperty.Register<UserPromptControl, bool?>(nameof(IsFooterIconVisible), coerce: OnIsFooterIconVisibleCoerce);
		IsShadowEnabledProperty = ShadowChrome.IsShadowEnabledProperty.AddOwner<UserPromptControl>();
		IsStatusIconVisibleProperty = AvaloniaProperty.Register<UserPromptControl, bool?>(nameof(IsStatusIconVisible), coerce: OnIsStatusIconVisibleCoerce);
		ResultProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(Result), coerce: OnResultCoerce);
		ShadowColorProperty = ShadowChrome.ShadowColorProperty.AddOwner<UserPromptControl>();
		ShadowOpacityProperty = ShadowChrome.ShadowOpacityProperty.AddOwner<UserPromptControl>();
		StandardButtonsProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxButtons>(nameof(StandardButtons), MessageBoxButtons.OK);
		StandardStatusIconProperty = AvaloniaProperty.Register<UserPromptControl, MessageBoxImage>(nameof(StandardStatusIcon));
		StatusIconProperty = AvaloniaProperty.Register<UserPromptControl, object?>(nameof(StatusIcon), coerce: OnStatusIconCoerce);
		StatusIconTemplateProperty = AvaloniaProperty.Register<UserPromptControl, IDataTemplate?>(nameof(StatusIconTemplate));
		TrayBackgroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(TrayBackground));
		TrayForegroundProperty = AvaloniaProperty.Register<UserPromptControl, IBrush?>(nameof(TrayForeground));
		VerticalScrollBarVisibilityProperty = AvaloniaProperty.Register<UserPromptControl, ScrollBarVisibility>(nameof(VerticalScrollBarVisibility), ScrollBarVisibility.Auto);

		// The obsolete names read and write the same values as the properties that replaced them.
#pragma warning disable CS0618
		FooterImageSourceProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, IImage?>(nameof(FooterImageSource), o => o.FooterImageSource, (o, v) => o.FooterImageSource = v);
		HasFooterImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasFooterImage), o => o.HasFooterImage);
		HasStatusImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, bool>(nameof(HasStatusImage), o => o.HasStatusImage);
		StandardStatusImageProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, MessageBoxImage>(nameof(StandardStatusImage), o => o.StandardStatusImage, (o, v) => o.StandardStatusImage = v);
		StatusImageSourceProperty = AvaloniaProperty.RegisterDirect<UserPromptControl, IImage?>(nameof(StatusImageSource), o => o.StatusImageSource, (o, v) => o.StatusImageSource = v);
#pragma warning restore CS0618

		// An empty header counts as no header, as the other content properties do.
		HeaderProperty.OverrideMetadata<UserPromptControl>(new StyledPropertyMetadata<object?>(coerce: OnEmptyStringContentCoerce));

		RegisterClassHandlers();
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptControl"/> class.
	/// </summary>
	public UserPromptControl() {
		AssemblyInfo.Instance.ValidateLicense(this);
		this.GotFocus += this.UserPromptControl_GotFocus;
		// Coercion runs at construction so the generated buttons and texts exist before any
		// template is applied.
		SetMainTemplate();
	}

	/// <summary>
	/// Gets or sets the control that hosts the button items.
	/// </summary>
	private UserPromptButtonItemsControl? ButtonItemsControl {
		get => _buttonItemsControl;
		set => _buttonItemsControl = value;
	}

	/// <summary>
	/// Sets the main template for the prompt.
	/// </summary>
	private void SetMainTemplate() {
		// Re-coercing here regenerates every derived value, such as the buttons, the close result,
		// the clipboard texts and the icon visibility, from the current settings.
		CoerceValue(ButtonItemsClipboardTextProperty);
		// The buttons are coerced before the close result because the close result is derived from
		// the button items.
		CoerceValue(ButtonItemsProperty);
		CoerceValue(CloseResultProperty);
		CoerceValue(ContentClipboardTextProperty);
		CoerceValue(ExpandedInformationContentClipboardTextProperty);
		CoerceValue(ExpandedInformationContentProperty);
		CoerceValue(FooterClipboardTextProperty);
		CoerceValue(FooterProperty);
		CoerceValue(HeaderClipboardTextProperty);
		CoerceValue(HeaderProperty);
		CoerceValue(CheckBoxContentClipboardTextProperty);
		CoerceValue(CheckBoxContentProperty);
		CoerceValue(IsFooterIconVisibleProperty);
		CoerceValue(IsStatusIconVisibleProperty);
		CoerceValue(StatusIconProperty);
	}

	/// <summary>
	/// Called when the <seealso cref="ButtonItemsClipboardText"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentButtonItemsClipboardText">The current button items clipboard text.</param>
	/// <returns>The coerced button items clipboard text.</returns>
	private static string? OnButtonItemsClipboardTextCoerce(AvaloniaObject obj, string? currentButtonItemsClipboardText) {
		// Return generated clipboard text if no clipboard text was specified
		if (currentButtonItemsClipboardText is null && obj is UserPromptControl userPromptControl && userPromptControl.ButtonItems is not null)
			return string.Join("   ", userPromptControl.ButtonItems.OfType<object>().Select(button => ToPlainString(button) ?? string.Empty));

		return currentButtonItemsClipboardText;
	}

	/// <summary>
	/// Called when the <seealso cref="ButtonItems"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentButtonItems">The current button items.</param>
	/// <returns>The coerced button items.</returns>
	private static IEnumerable? OnButtonItemsCoerce(AvaloniaObject obj, IEnumerable? currentButtonItems) {
		// Buttons are generated only when no items were supplied, so caller-supplied items are
		// always returned as they are.
		if (currentButtonItems is null) {
			if (obj is UserPromptControl userPromptControl) {
				// The list is built up front because the default check below needs the total
				// count.
				var results = UserPromptExtensions.ToResults(userPromptControl.StandardButtons).ToList();
				var index = -1;
				return results
					.Select(r => {
						index++;
						var button = new Button();
						SetButtonResult(button, r);
						// The class name is the lowercase result, for example "buttonresult-ok",
						// so themes can target a button by its result.
						button.Classes.Add("buttonresult-" + r.ToString().ToLowerInvariant());

						// With no default result set, the first button is the default; otherwise
						// the button whose result matches it is. For example, OK and Cancel with
						// no default result makes OK the default.
						var isDefault = (index == 0 && userPromptControl.DefaultResult == default)
							|| (r == userPromptControl.DefaultResult && r != default);
						// Default classes go only on a prompt with more than one button, so a
						// single button is never styled as the default.
						if (isDefault && results.Count > 1) {
							var defaultButtonClasses = userPromptControl.DefaultButtonClasses;
							if (defaultButtonClasses is not null) {
								var classes = button.Classes;
								// Classes are split on spaces with empty entries dropped, so
								// "accent  primary " adds just "accent" and "primary".
								var classesToAdd = defaultButtonClasses.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
								classes.AddRange(classesToAdd);
							}
						}

						// Only the help button gets the help command, and it is read at creation
						// time, which is why a change to the help command re-coerces the buttons.
						if (r == MessageBoxResult.Help) {
							button.Command = userPromptControl.HelpCommand;
							button.CommandParameter = userPromptControl.HelpCommandParameter;
						}

						// The automation ID is the result name, for example "Cancel", so UI tests
						// can find each generated button.
						AutomationProperties.SetAutomationId(button, r.ToString());

						return button;
					})
					.ToList();
			}
		}

		return currentButtonItems;
	}

	/// <summary>
	/// Called when the <seealso cref="CheckBoxContentClipboardText"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentCheckBoxContentClipboardText">The current CheckBox content clipboard text.</param>
	/// <returns>The coerced CheckBox content clipboard text.</returns>
	private static string? OnCheckBoxContentClipboardTextCoerce(AvaloniaObject obj, string? currentCheckBoxContentClipboardText) {
		// Return generated clipboard text if no clipboard text was specified
		if (currentCheckBoxContentClipboardText is null && obj is UserPromptControl userPromptControl)
			return ToPlainString(userPromptControl.CheckBoxContent);

		return currentCheckBoxContentClipboardText;
	}

	/// <summary>
	/// Called when the <seealso cref="CloseResult"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentCloseResult">The current close result.</param>
	/// <returns>The coerced close result.</returns>
	private static MessageBoxResult? OnCloseResultCoerce(AvaloniaObject obj, MessageBoxResult? currentCloseResult) {
		// A close result is derived only when none was set; an explicit value always wins.
		if (!currentCloseResult.HasValue && obj is UserPromptControl userPromptControl) {
			var buttons = userPromptControl.ButtonItems?.OfType<Button>() ?? Enumerable.Empty<Button>();
			// Help buttons are left out, so they can never become the close result.
			var results = buttons
				.Select(button => GetButtonResult(button))
				.Where(result => result != MessageBoxResult.Help)
				.ToArray();

			// With a single non-help button, closing the prompt gives that button's result.
			if (results.Length == 1)
				return results[0];

			// Buttons are checked in order, and the first Cancel or Close result found is used.
			foreach (var result in results) {
				if (result == MessageBoxResult.Cancel || result == MessageBoxResult.Close)
					return result;
				// Ignore counts as the close result only in the Abort, Retry and Ignore set of
				// exactly three buttons.
				if (result == MessageBoxResult.Ignore && results.Length == 3 && results.Contains(MessageBoxResult.Abort) && results.Contains(MessageBoxResult.Retry))
					return result;
			}
		}

		// When nothing matches, for example with Yes and No, the close result stays null.
		return currentCloseResult;
	}

	/// <summary>
	/// Called when the <seealso cref="ButtonItems"/> property is changed, used to re-coerce the close result.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnCheckResultChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) => obj.CoerceValue(CloseResultProperty);

	/// <summary>
	/// Called when the <seealso cref="CheckBoxContent"/> property is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnCheckBoxContentChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl userPromptControl) {
			// A check box is considered present for any non-null content; after empty-string
			// coercion, "" counts as absent.
			userPromptControl.HasCheckBoxContent = e.NewValue is not null;
		}
		// Delegate to common method
		OnContentChanged(obj, e);
	}

	/// <summary>
	/// Called when a content property is changed, used to keep the logical children up to date.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnContentChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is not UserPromptControl userPromptControl) return;

		// The old content is removed from the logical children and the new content added, so each
		// item is a logical child only while it is set.
		if (e.OldValue is ILogical oldLogical)
			userPromptControl.LogicalChildren.Remove(oldLogical);
		if (e.NewValue is ILogical newLogical)
			userPromptControl.LogicalChildren.Add(newLogical);
	}

	/// <summary>
	/// Called when the <seealso cref="ContentClipboardText"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentContentClipboardText">The current content clipboard text.</param>
	/// <returns>The coerced content clipboard text.</returns>
	private static string? OnContentClipboardTextCoerce(AvaloniaObject obj, string? currentContentClipboardText) {
		// Return generated clipboard text if no clipboard text was specified
		if (currentContentClipboardText is null && obj is UserPromptControl userPromptControl)
			return ToPlainString(userPromptControl.Content);

		return currentContentClipboardText;
	}

	/// <summary>
	/// Called when a string property is re-coerced, used to convert an empty string to <see langword="null"/>.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentValue">The current value.</param>
	/// <returns>The coerced value.</returns>
	private static string? OnEmptyStringCoerce(AvaloniaObject obj, string? currentValue) {
		// Both null and "" become null.
		if (string.IsNullOrEmpty(currentValue))
			return null;

		return currentValue;
	}

	/// <summary>
	/// Called when an object property is re-coerced, used to convert an empty string value to <see langword="null"/>.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentValue">The current value.</param>
	/// <returns>The coerced value.</returns>
	private static object? OnEmptyStringContentCoerce(AvaloniaObject obj, object? currentValue) {
		// Only string values are changed: an empty string becomes null, and any other object
		// passes through.
		if (currentValue is string text)
			return OnEmptyStringCoerce(obj, text);

		return currentValue;
	}

	/// <summary>
	/// Called when the <seealso cref="ExpandedInformationContent"/> property is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnExpandedInformationContentChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl userPromptControl)
			userPromptControl.HasExpandedInformationContent = e.NewValue is not null;
		// Forward to handler for collapsible header
		OnExpandedInformationHeaderChanged(obj, e);
		// Delegate to common method
		OnContentChanged(obj, e);
	}

	/// <summary>
	/// Called when the expanded information content clipboard text is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentExpandedInformationContentClipboardText">The current expanded information content clipboard text.</param>
	/// <returns>The coerced expanded information content clipboard text.</returns>
	private static string? OnExpandedInformationContentClipboardTextCoerce(AvaloniaObject obj, string? currentExpandedInformationContentClipboardText) {
		// Return generated clipboard text if no clipboard text was specified
		if (currentExpandedInformationContentClipboardText is null && obj is UserPromptControl userPromptControl)
			return ToPlainString(userPromptControl.ExpandedInformationContent);

		return currentExpandedInformationContentClipboardText;
	}

	/// <summary>
	/// Called when the <seealso cref="ExpandedInformationCollapsedHeaderText"/> or
	/// <seealso cref="ExpandedInformationExpandedHeaderText"/> properties are changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnExpandedInformationHeaderChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is not UserPromptControl userPromptControl) return;
		// The prompt can expand when there is expanded information or either header text is set.
		userPromptControl.CanExpand = userPromptControl.HasExpandedInformationContent
			|| userPromptControl.ExpandedInformationCollapsedHeaderText is not null
			|| userPromptControl.ExpandedInformationExpandedHeaderText is not null;
	}

	/// <summary>
	/// Called when the <seealso cref="FooterClipboardText"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentFooterClipboardText">The current footer clipboard text.</param>
	/// <returns>The coerced footer clipboard text.</returns>
	private static string? OnFooterClipboardTextCoerce(AvaloniaObject obj, string? currentFooterClipboardText) {
		// Return generated clipboard text if no clipboard text was specified
		if (currentFooterClipboardText is null && obj is UserPromptControl userPromptControl)
			return ToPlainString(userPromptControl.Footer);

		return currentFooterClipboardText;
	}

	/// <summary>
	/// Called when the standard footer icon is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnFooterIconChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is not UserPromptControl userPromptControl) return;
		userPromptControl.CoerceValue(IsFooterIconVisibleProperty);
	}

	/// <summary>
	/// Called when the standard footer is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnFooterChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl userPromptControl)
			userPromptControl.HasFooter = e.NewValue is not null;
		// Delegate to common method
		OnContentChanged(obj, e);
	}

	/// <summary>
	/// Called when the <seealso cref="HasAlignedHeader"/> value is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentHasAlignedHeader">The current value.</param>
	/// <returns>The coerced value.</returns>
	private static bool OnHasAlignedHeaderCoerce(AvaloniaObject obj, bool currentHasAlignedHeader) {
		// Header alignment is derived only while a header is present: it is true when a header
		// background or border brush is set.
		if (obj is UserPromptControl userPromptControl && userPromptControl.HasHeader)
			return userPromptControl.HeaderBackground is not null || userPromptControl.HeaderBorderBrush is not null;

		// Without a header, the current value is kept unchanged.
		return currentHasAlignedHeader;
	}

	/// <summary>
	/// Called when the <seealso cref="HeaderClipboardText"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentHeaderClipboardText">The current header clipboard text.</param>
	/// <returns>The coerced header clipboard text.</returns>
	private static string? OnHeaderClipboardTextCoerce(AvaloniaObject obj, string? currentHeaderClipboardText) {
		// Return generated clipboard text if no clipboard text was specified
		if (currentHeaderClipboardText is null && obj is UserPromptControl userPromptControl)
			return ToPlainString(userPromptControl.Header);

		return currentHeaderClipboardText;
	}

	/// <summary>
	/// Called when the <seealso cref="Result"/> property is re-coerced, used to raise the <see cref="Responding"/> event.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentResult">The current result.</param>
	/// <returns>The coerced result.</returns>
	private static object? OnResultCoerce(AvaloniaObject obj, object? currentResult) {
		// The Responding event fires only for a non-null result, so clearing the result never
		// raises it.
		if (currentResult is not null && obj is UserPromptControl userPromptControl) {
			// A handler may also replace the response, and the replaced value is what gets stored.
			userPromptControl.OnResponding(ref currentResult, out var cancel);
			// A handler that cancels makes the coercion return UnsetValue, so the new result is
			// not applied.
			if (cancel)
				return AvaloniaProperty.UnsetValue;
		}

		return currentResult;
	}

	/// <summary>
	/// Called when the <seealso cref="StatusIcon"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentStatusIcon">The current status icon.</param>
	/// <returns>The coerced status icon.</returns>
	private static object? OnStatusIconCoerce(AvaloniaObject obj, object? currentStatusIcon) {
		// An explicit status icon always wins; a standard image is looked up only when the status
		// icon is null.
		if (currentStatusIcon is not null || obj is not UserPromptControl userPromptControl)
			return currentStatusIcon;

		var imageKey = userPromptControl.StandardStatusIcon switch {
			MessageBoxImage.Error => "QuaneniaSharedImageSourceError",
			MessageBoxImage.Warning => "QuaneniaSharedImageSourceWarning",
			MessageBoxImage.Question => "QuaneniaSharedImageSourceQuestion",
			MessageBoxImage.Information => "QuaneniaSharedImageSourceInformation",
			_ => null
		};
		// A standard icon other than Error, Warning, Question or Information gives no image.
		if (imageKey is null)
			return null;

		// The result is null when there is no default image provider.
		return ImageProvider.Default?.GetImageSource(imageKey);
	}

	/// <summary>
	/// Copies the text of the prompt to the clipboard.
	/// </summary>
	/// <param name="title">The title of the prompt.</param>
	internal void CopyToClipboard(string? title) {
		// The separator is a run of 27 hyphens written above every section, so each block of the
		// copied text starts on a line of its own.
		var separator = new string('-', 27);
		// The title always comes first, even when it is null, so the copied text always begins
		// with a separator and a title line.
		var builder = new StringBuilder().AppendLine(separator).AppendLine(title);

		// The header section is written only when a header is present, while the content and the
		// buttons are always written.
		if (HasHeader)
			builder.AppendLine(separator).AppendLine(HeaderClipboardText);

		builder.AppendLine(separator).AppendLine(ContentClipboardText).AppendLine(separator).AppendLine(ButtonItemsClipboardText);

		// The check box is written like "[X]  Remember me" when checked and "[ ]  Remember me"
		// when not, so the copied text keeps its state.
		if (HasCheckBoxContent)
			builder.AppendLine(separator).Append($"[{(IsChecked ? "X" : " ")}]  ").AppendLine(CheckBoxContentClipboardText);

		if (HasFooter)
			builder.AppendLine(separator).AppendLine(FooterClipboardText);

		if (HasExpandedInformationContent)
			builder.AppendLine(separator).AppendLine(ExpandedInformationContentClipboardText);

		// Clipboard errors are logged rather than thrown, so copying can never break the prompt.
		try {
			// Nothing is copied when the control has no top level or the top level has no
			// clipboard.
			TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(builder.ToString());
		}
		catch (Exception ex) {
			_logger?.LogError(ex, "Error copying text to the clipboard.");
		}
	}

	/// <summary>
	/// Detects the default button and focuses it.
	/// </summary>
	internal void DetectAndFocusDefaultButton() {
		// An index of -1 means no default button was found.
		var index = -1;

		var buttons = ButtonItems?.OfType<Button>();
		if (buttons is not null) {
			// A button already marked as the default wins over the default result.
			var defaultButton = buttons.FirstOrDefault(button => button.IsDefault);
			// A default result equal to the enum default means "unset" and is not searched for.
			if (defaultButton is null && DefaultResult != default)
				defaultButton = buttons.FirstOrDefault(button => GetButtonResult(button) == DefaultResult);

			if (defaultButton is not null && ButtonItems is not null)
				index = ButtonItems.OfType<object>().ToList().IndexOf(defaultButton);
		}

		// Focusing is queued on the UI thread rather than run inline. A found default is focused
		// only at its exact index; with no default, the search starts at the first button.
		Dispatcher.UIThread.InvokeAsync(() => FocusButton(index, index != -1));
	}

	/// <summary>
	/// Focuses the button at the specified index, or the first focusable button from that index on.
	/// </summary>
	/// <param name="index">The index of the button.</param>
	/// <param name="exactIndex">Whether only the button at the exact index may be focused.</param>
	private void FocusButton(int index = 0, bool exactIndex = false) {
		using (_logger?.BeginScope()) {
			var count = ButtonItemsControl?.Items?.Count ?? 0;
			var focused = false;
			if (count > 0) {
				// A non-exact index is clamped into range. For example, with 3 buttons an index of
				// 5 starts at 2 and an index of -1 starts at 0. An exact index is left as it is.
				var startIndex = exactIndex ? index : Math.Min(Math.Max(0, index), count - 1);
				// An exact index out of range, such as -1, focuses nothing.
				if (0 <= startIndex && startIndex < count) {
					for (var i = startIndex; i < count; i++) {
						focused = TryFocusButton(i);
						// With an exact index, only that one button is tried.
						if (focused || exactIndex)
							break;
					}

					// In the non-exact case, the search wraps around to the buttons before the
					// start. For example, with a start of 2 the order is 2, 0, 1.
					if (!(focused || exactIndex)) {
						for (var i = 0; i < startIndex; i++) {
							focused = TryFocusButton(i);
							if (focused)
								return;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Attempts to focus the button container at the specified index.
	/// </summary>
	/// <param name="index">The index of the button.</param>
	/// <returns><see langword="true"/> if the button was focused; otherwise, <see langword="false"/>.</returns>
	private bool TryFocusButton(int index) {
		var container = ButtonItemsControl?.ContainerFromIndex(index);
		// A missing container, for example one not yet generated, or one that is not focusable,
		// counts as a failure so the search moves on.
		if (container is null || !container.Focusable)
			return false;

		container.Focus();
		// Success is judged by whether focus actually landed, not just by the request.
		return container.IsFocused;
	}

	/// <summary>
	/// Returns whether the specified value has content.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <param name="allowEmptyString">Whether an empty string counts as content.</param>
	/// <returns><see langword="true"/> if the value has content; otherwise, <see langword="false"/>.</returns>
	private static bool HasContent(object? value, bool allowEmptyString = false) {
		// A non-string value counts as content whenever it is not null; a string counts only when
		// non-empty, unless empty strings are allowed.
		if (value is not string text || allowEmptyString)
			return value is not null;

		return !string.IsNullOrEmpty(text);
	}

	/// <summary>
	/// Called when the GotFocus event is fired.
	/// </summary>
	/// <param name="sender">The sender of the event.</param>
	/// <param name="e">A <see cref="GotFocusEventArgs"/> that provides information about the event.</param>
	private void UserPromptControl_GotFocus(object? sender, GotFocusEventArgs e) {
		// This handler runs only once: it unsubscribes itself on the first focus.
		if (!_initialGotFocusEventHandled) {
			_initialGotFocusEventHandled = true;

			this.GotFocus -= this.UserPromptControl_GotFocus;

			// When focus first lands on a focusable element inside the prompt, that focus is kept
			// and the default button is not forced.
			if (e.Source is IInputElement { Focusable: true })
				return;

			this.DetectAndFocusDefaultButton();
		}
	}

	/// <summary>
	/// Called when the default button-related properties are changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnDefaultButtonPropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// The buttons are regenerated so the default styling follows the new setting.
		obj.CoerceValue(ButtonItemsProperty);
	}

	/// <summary>
	/// Called when the help command-related properties are changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnHelpCommandChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// The buttons are regenerated so the help button picks up the new command or parameter.
		obj.CoerceValue(ButtonItemsProperty);
	}

	/// <summary>
	/// Raises the <see cref="Responding"/> event.
	/// </summary>
	/// <param name="response">The button response value.</param>
	/// <param name="cancel">Whether the close operation should be canceled.</param>
	private void OnResponding(ref object? response, out bool cancel) {
		var eventHandler = this.Responding;
		if (eventHandler is not null) {
			var args = new UserPromptResponseEventArgs { Response = response };
			eventHandler(this, args);
			cancel = args.Cancel;
			if (!args.Cancel)
				response = args.Response;
		} else
			cancel = false;
	}

	/// <summary>
	/// Called when the standard buttons are changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnSetDefaultButton(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// Force prompt to be refreshed
		obj.CoerceValue(ButtonItemsProperty); // Cause the buttons to be re-coerced, which is needed to create a new button control instance
		obj.CoerceValue(CloseResultProperty);
	}

	/// <summary>
	/// Called when the standard status icon is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnStandardStatusImageChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl userPromptControl) {
			// Exactly one status pseudo-class is set for a standard icon, and none for any other
			// value.
			PseudoClassesExtensionsWorkaround.SetWorkaround(userPromptControl.PseudoClasses, ":error", userPromptControl.StandardStatusIcon == MessageBoxImage.Error);
			PseudoClassesExtensionsWorkaround.SetWorkaround(userPromptControl.PseudoClasses, ":information", userPromptControl.StandardStatusIcon == MessageBoxImage.Information);
			PseudoClassesExtensionsWorkaround.SetWorkaround(userPromptControl.PseudoClasses, ":question", userPromptControl.StandardStatusIcon == MessageBoxImage.Question);
			PseudoClassesExtensionsWorkaround.SetWorkaround(userPromptControl.PseudoClasses, ":warning", userPromptControl.StandardStatusIcon == MessageBoxImage.Warning);
		}
		// The status icon is re-coerced so a default image follows the new standard icon.
		obj.CoerceValue(StatusIconProperty);
	}

	/// <summary>
	/// Called when the status icon is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnStatusIconChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is not UserPromptControl userPromptControl) return;
		userPromptControl.CoerceValue(IsStatusIconVisibleProperty);
	}

	/// <summary>
	/// Called when the <seealso cref="IsFooterIconVisible"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentValue">The current value.</param>
	/// <returns>The coerced value.</returns>
	private static bool? OnIsFooterIconVisibleCoerce(AvaloniaObject obj, bool? currentValue) {
		// Visibility is derived from the icon only when it is left null; an explicit true or false
		// is kept.
		if (obj is UserPromptControl userPromptControl && !currentValue.HasValue)
			return HasContent(userPromptControl.FooterIcon);

		return currentValue;
	}

	/// <summary>
	/// Called when the <seealso cref="IsStatusIconVisible"/> property is re-coerced.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="currentValue">The current value.</param>
	/// <returns>The coerced value.</returns>
	private static bool? OnIsStatusIconVisibleCoerce(AvaloniaObject obj, bool? currentValue) {
		// Visibility is derived from the icon only when it is left null; an explicit true or false
		// is kept.
		if (obj is UserPromptControl userPromptControl && !currentValue.HasValue)
			return HasContent(userPromptControl.StatusIcon);

		return currentValue;
	}

	/// <summary>
	/// Called when a property affecting the visual state is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnVisualStatePropertyChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
	}

	/// <summary>
	/// Called when a header-related property is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnHeaderChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		if (obj is UserPromptControl userPromptControl)
			userPromptControl.HasHeader = HasContent(e.NewValue);
		OnHeaderVisualsChanged(obj, e);
	}

	/// <summary>
	/// Called when a header visual-related property is changed.
	/// </summary>
	/// <param name="obj">The object to operate on.</param>
	/// <param name="e">A <see cref="AvaloniaPropertyChangedEventArgs"/> that provides information about the event.</param>
	private static void OnHeaderVisualsChanged(AvaloniaObject obj, AvaloniaPropertyChangedEventArgs e) {
		// Header visuals feed this value directly, since it is a direct property without a
		// coercion callback.
		if (obj is UserPromptControl userPromptControl)
			userPromptControl.HasAlignedHeader = OnHasAlignedHeaderCoerce(obj, userPromptControl.HasAlignedHeader);
	}

	/// <summary>
	/// Registers the class handlers for property changes.
	/// </summary>
	private static void RegisterClassHandlers() {
		CanExpandProperty.Changed.AddClassHandler<UserPromptControl>(OnVisualStatePropertyChanged);
		HasCheckBoxContentProperty.Changed.AddClassHandler<UserPromptControl>(OnVisualStatePropertyChanged);
		ExpandedInformationCollapsedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedInformationHeaderChanged);
		ExpandedInformationExpandedHeaderTextProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedInformationHeaderChanged);
		HeaderBackgroundProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderVisualsChanged);
		HeaderBorderBrushProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderVisualsChanged);
		HeaderForegroundProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderVisualsChanged);
		HelpCommandParameterProperty.Changed.AddClassHandler<UserPromptControl>(OnHelpCommandChanged);
		HelpCommandProperty.Changed.AddClassHandler<UserPromptControl>(OnHelpCommandChanged);
		DefaultResultProperty.Changed.AddClassHandler<UserPromptControl>(OnDefaultButtonPropertyChanged);
		DefaultButtonClassesProperty.Changed.AddClassHandler<UserPromptControl>(OnDefaultButtonPropertyChanged);
		// Any change to the button items re-derives the close result.
		ButtonItemsProperty.Changed.AddClassHandler<UserPromptControl>(OnCheckResultChanged);
		CheckBoxContentProperty.Changed.AddClassHandler<UserPromptControl>(OnCheckBoxContentChanged);
		ExpandedInformationContentProperty.Changed.AddClassHandler<UserPromptControl>(OnExpandedInformationContentChanged);
		FooterIconProperty.Changed.AddClassHandler<UserPromptControl>(OnFooterIconChanged);
		FooterProperty.Changed.AddClassHandler<UserPromptControl>(OnFooterChanged);
		HeaderProperty.Changed.AddClassHandler<UserPromptControl>(OnHeaderChanged);
		StandardButtonsProperty.Changed.AddClassHandler<UserPromptControl>(OnSetDefaultButton);
		StandardStatusIconProperty.Changed.AddClassHandler<UserPromptControl>(OnStandardStatusImageChanged);
		StatusIconProperty.Changed.AddClassHandler<UserPromptControl>(OnStatusIconChanged);
		IsCheckedProperty.Changed.AddClassHandler<UserPromptControl>((control, e) =>
			PseudoClassesExtensionsWorkaround.SetWorkaround(control.PseudoClasses, ":checked", e.GetNewValue<bool>()));
		IsExpandedProperty.Changed.AddClassHandler<UserPromptControl>((control, e) =>
			PseudoClassesExtensionsWorkaround.SetWorkaround(control.PseudoClasses, ":expanded", e.GetNewValue<bool>()));
	}

	/// <summary>
	/// Gets the <see cref="Result"/> resolved to a <see cref="MessageBoxResult"/>.
	/// </summary>
	internal MessageBoxResult? ResultResolved {
		get {
			// Null means no response has been given yet.
			if (Result is null)
				return null;
			if (Result is MessageBoxResult result)
				return result;
			// An integer is cast straight to the enum, so unnamed values pass through as they are.
			if (Result is int intResult)
				return (MessageBoxResult)intResult;
			// Other values are parsed from their text, for example the string "Yes".
			if (Enum.TryParse<MessageBoxResult>(Result.ToString(), out var parsedResult))
				return parsedResult;

			// Anything that cannot be resolved maps to None.
			return MessageBoxResult.None;
		}
	}

	/// <summary>
	/// Gets the command that sets the <see cref="Result"/>.
	/// </summary>
	internal ICommand SetResultCommand
		=> _setResultCommand ??= new DelegateCommand<object?>(SetResult, param => param is not null);

	/// <summary>
	/// Sets the <see cref="Result"/>.
	/// </summary>
	/// <param name="result">The result.</param>
	private void SetResult(object? result) {
		Result = result;
	}

	/// <summary>
	/// Gets whether the prompt may be closed.
	/// </summary>
	internal bool IsCloseAllowed {
		get {
			// A close result other than the default value always allows closing.
			if (CloseResult.GetValueOrDefault() != default)
				return true;

			var buttonItems = ButtonItems;
			// With no button items, closing is not allowed.
			if (buttonItems is null)
				return false;

			// An empty item list allows closing.
			return !buttonItems.OfType<object>().Any();
		}
	}

	/// <summary>
	/// Gets the clipboard text of a button.
	/// </summary>
	/// <param name="obj">The object from which to read the value.</param>
	/// <returns>The clipboard text.</returns>
	public static string? GetButtonClipboardText(AvaloniaObject obj) {
		if (obj is null)
			throw new ArgumentNullException(nameof(obj));

		return obj.GetValue(ButtonClipboardTextProperty);
	}

	/// <summary>
	/// Sets the clipboard text of a button.
	/// </summary>
	/// <param name="obj">The object to which to write the value.</param>
	/// <param name="value">The clipboard text.</param>
	public static void SetButtonClipboardText(AvaloniaObject obj, string? value) {
		if (obj is null)
			throw new ArgumentNullException(nameof(obj));

		obj.SetValue(ButtonClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets the result of a button.
	/// </summary>
	/// <param name="obj">The object from which to read the value.</param>
	/// <returns>The result.</returns>
	public static MessageBoxResult GetButtonResult(AvaloniaObject obj) {
		if (obj is null)
			throw new ArgumentNullException(nameof(obj));

		return obj.GetValue(ButtonResultProperty);
	}

	/// <summary>
	/// Sets the result of a button.
	/// </summary>
	/// <param name="obj">The object to which to write the value.</param>
	/// <param name="value">The result.</param>
	public static void SetButtonResult(AvaloniaObject obj, MessageBoxResult value) {
		if (obj is null)
			throw new ArgumentNullException(nameof(obj));

		obj.SetValue(ButtonResultProperty, value);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new UserPromptControlAutomationPeer(this);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// The button host is added as a logical child so it joins the prompt's logical tree.
		ButtonItemsControl = e.NameScope.Get<UserPromptButtonItemsControl>("PART_ButtonItemsControl");
		if (ButtonItemsControl is not null)
			LogicalChildren.Add(ButtonItemsControl);

		// Coercion runs again after the template is applied so the derived values match the new
		// parts.
		SetMainTemplate();
	}

	/// <summary>
	/// Gets whether the prompt has a header.
	/// </summary>
	internal bool HasHeader {
		get => _hasHeader;
		private set => SetAndRaise(HasHeaderProperty, ref _hasHeader, value);
	}

	/// <summary>
	/// Gets or sets the button items.
	/// </summary>
	public IEnumerable? ButtonItems {
		get => GetValue(ButtonItemsProperty);
		set => SetValue(ButtonItemsProperty, value);
	}

	/// <summary>
	/// Gets or sets the clipboard text of the button items.
	/// </summary>
	public string? ButtonItemsClipboardText {
		get => GetValue(ButtonItemsClipboardTextProperty);
		set => SetValue(ButtonItemsClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal alignment of the button items.
	/// </summary>
	public HorizontalAlignment ButtonItemsHorizontalAlignment {
		get => GetValue(ButtonItemsHorizontalAlignmentProperty);
		set => SetValue(ButtonItemsHorizontalAlignmentProperty, value);
	}

	/// <summary>
	/// Gets or sets the theme of the buttons.
	/// </summary>
	public ControlTheme? ButtonTheme {
		get => GetValue(ButtonThemeProperty);
		set => SetValue(ButtonThemeProperty, value);
	}

	/// <summary>
	/// Gets whether the expanded information can be expanded.
	/// </summary>
	public bool CanExpand {
		get => _canExpand;
		private set => SetAndRaise(CanExpandProperty, ref _canExpand, value);
	}

	/// <summary>
	/// Gets or sets the content of the check box.
	/// </summary>
	public object? CheckBoxContent {
		get => GetValue(CheckBoxContentProperty);
		set => SetValue(CheckBoxContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the check box content.
	/// </summary>
	public IDataTemplate? CheckBoxContentTemplate {
		get => GetValue(CheckBoxContentTemplateProperty);
		set => SetValue(CheckBoxContentTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the clipboard text of the check box content.
	/// </summary>
	public string? CheckBoxContentClipboardText {
		get => GetValue(CheckBoxContentClipboardTextProperty);
		set => SetValue(CheckBoxContentClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the result used when the prompt is closed.
	/// </summary>
	public MessageBoxResult? CloseResult {
		get => GetValue(CloseResultProperty);
		set => SetValue(CloseResultProperty, value);
	}

	/// <summary>
	/// Gets or sets the clipboard text of the content.
	/// </summary>
	public string? ContentClipboardText {
		get => GetValue(ContentClipboardTextProperty);
		set => SetValue(ContentClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum height of the content.
	/// </summary>
	public double ContentMaxHeight {
		get => GetValue(ContentMaxHeightProperty);
		set => SetValue(ContentMaxHeightProperty, value);
	}

	/// <summary>
	/// Gets or sets the maximum width of the content.
	/// </summary>
	public double ContentMaxWidth {
		get => GetValue(ContentMaxWidthProperty);
		set => SetValue(ContentMaxWidthProperty, value);
	}

	/// <summary>
	/// Gets or sets the space-separated classes applied to the default button.
	/// </summary>
	public string? DefaultButtonClasses {
		get => GetValue(DefaultButtonClassesProperty);
		set => SetValue(DefaultButtonClassesProperty, value);
	}

	/// <summary>
	/// Gets or sets the default result.
	/// </summary>
	public MessageBoxResult DefaultResult {
		get => GetValue(DefaultResultProperty);
		set => SetValue(DefaultResultProperty, value);
	}

	/// <summary>
	/// Gets or sets the elevation.
	/// </summary>
	public int Elevation {
		get => GetValue(ElevationProperty);
		set => SetValue(ElevationProperty, value);
	}

	/// <summary>
	/// Gets or sets the header text of the collapsed expanded information.
	/// </summary>
	public string? ExpandedInformationCollapsedHeaderText {
		get => GetValue(ExpandedInformationCollapsedHeaderTextProperty);
		set => SetValue(ExpandedInformationCollapsedHeaderTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the expanded information content.
	/// </summary>
	public object? ExpandedInformationContent {
		get => GetValue(ExpandedInformationContentProperty);
		set => SetValue(ExpandedInformationContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the clipboard text of the expanded information content.
	/// </summary>
	public string? ExpandedInformationContentClipboardText {
		get => GetValue(ExpandedInformationContentClipboardTextProperty);
		set => SetValue(ExpandedInformationContentClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the expanded information content.
	/// </summary>
	public IDataTemplate? ExpandedInformationContentTemplate {
		get => GetValue(ExpandedInformationContentTemplateProperty);
		set => SetValue(ExpandedInformationContentTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the header text of the expanded expanded information.
	/// </summary>
	public string? ExpandedInformationExpandedHeaderText {
		get => GetValue(ExpandedInformationExpandedHeaderTextProperty);
		set => SetValue(ExpandedInformationExpandedHeaderTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer.
	/// </summary>
	public object? Footer {
		get => GetValue(FooterProperty);
		set => SetValue(FooterProperty, value);
	}

	/// <summary>
	/// Gets or sets the clipboard text of the footer.
	/// </summary>
	public string? FooterClipboardText {
		get => GetValue(FooterClipboardTextProperty);
		set => SetValue(FooterClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer icon.
	/// </summary>
	public object? FooterIcon {
		get => GetValue(FooterIconProperty);
		set => SetValue(FooterIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the footer icon.
	/// </summary>
	public IDataTemplate? FooterIconTemplate {
		get => GetValue(FooterIconTemplateProperty);
		set => SetValue(FooterIconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the footer image source.
	/// </summary>
	[Obsolete("Use 'FooterIcon' instead.")]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public IImage? FooterImageSource {
		// Only the icon is shared with this property; a non-image icon reads as null here.
		get => GetValue(FooterIconProperty) as IImage;
		set => SetValue(FooterIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the footer.
	/// </summary>
	public IDataTemplate? FooterTemplate {
		get => GetValue(FooterTemplateProperty);
		set => SetValue(FooterTemplateProperty, value);
	}

	/// <summary>
	/// Gets whether the header is aligned.
	/// </summary>
	public bool HasAlignedHeader {
		get => _hasAlignedHeader;
		private set => SetAndRaise(HasAlignedHeaderProperty, ref _hasAlignedHeader, value);
	}

	/// <summary>
	/// Gets whether there is check box content.
	/// </summary>
	public bool HasCheckBoxContent {
		get => _hasCheckBoxContent;
		private set => SetAndRaise(HasCheckBoxContentProperty, ref _hasCheckBoxContent, value);
	}

	/// <summary>
	/// Gets whether there is expanded information content.
	/// </summary>
	public bool HasExpandedInformationContent {
		get => _hasExpandedInformationContent;
		private set => SetAndRaise(HasExpandedInformationContentProperty, ref _hasExpandedInformationContent, value);
	}

	/// <summary>
	/// Gets whether there is a footer.
	/// </summary>
	public bool HasFooter {
		get => _hasFooter;
		private set => SetAndRaise(HasFooterProperty, ref _hasFooter, value);
	}

	/// <summary>
	/// Gets whether there is a footer image.
	/// </summary>
	[Browsable(false)]
	[Obsolete("Use 'IsFooterIconVisible' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool HasFooterImage => IsFooterIconVisible.GetValueOrDefault();

	/// <summary>
	/// Gets whether there is a status image.
	/// </summary>
	[Obsolete("Use 'IsStatusIconVisible' instead.")]
	[Browsable(false)]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public bool HasStatusImage => IsStatusIconVisible.GetValueOrDefault();

	/// <summary>
	/// Gets or sets the header background.
	/// </summary>
	public IBrush? HeaderBackground {
		get => GetValue(HeaderBackgroundProperty);
		set => SetValue(HeaderBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the header border brush.
	/// </summary>
	public IBrush? HeaderBorderBrush {
		get => GetValue(HeaderBorderBrushProperty);
		set => SetValue(HeaderBorderBrushProperty, value);
	}

	/// <summary>
	/// Gets or sets the header border thickness.
	/// </summary>
	public Thickness HeaderBorderThickness {
		get => GetValue(HeaderBorderThicknessProperty);
		set => SetValue(HeaderBorderThicknessProperty, value);
	}

	/// <summary>
	/// Gets or sets the clipboard text of the header.
	/// </summary>
	public string? HeaderClipboardText {
		get => GetValue(HeaderClipboardTextProperty);
		set => SetValue(HeaderClipboardTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the header font size.
	/// </summary>
	public double HeaderFontSize {
		get => GetValue(HeaderFontSizeProperty);
		set => SetValue(HeaderFontSizeProperty, value);
	}

	/// <summary>
	/// Gets or sets the header foreground.
	/// </summary>
	public IBrush? HeaderForeground {
		get => GetValue(HeaderForegroundProperty);
		set => SetValue(HeaderForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the command executed by the help button.
	/// </summary>
	public ICommand? HelpCommand {
		get => GetValue(HelpCommandProperty);
		set => SetValue(HelpCommandProperty, value);
	}

	/// <summary>
	/// Gets or sets the parameter of the help command.
	/// </summary>
	public object? HelpCommandParameter {
		get => GetValue(HelpCommandParameterProperty);
		set => SetValue(HelpCommandParameterProperty, value);
	}

	/// <summary>
	/// Gets or sets the horizontal scroll bar visibility.
	/// </summary>
	public ScrollBarVisibility HorizontalScrollBarVisibility {
		get => GetValue(HorizontalScrollBarVisibilityProperty);
		set => SetValue(HorizontalScrollBarVisibilityProperty, value);
	}

	/// <summary>
	/// Gets or sets whether animation is enabled.
	/// </summary>
	public bool IsAnimationEnabled {
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the check box is checked.
	/// </summary>
	public bool IsChecked {
		get => GetValue(IsCheckedProperty);
		set => SetValue(IsCheckedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the expanded information is expanded.
	/// </summary>
	public bool IsExpanded {
		get => GetValue(IsExpandedProperty);
		set => SetValue(IsExpandedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the footer icon is visible.
	/// </summary>
	public bool? IsFooterIconVisible {
		get => GetValue(IsFooterIconVisibleProperty);
		set => SetValue(IsFooterIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the shadow is enabled.
	/// </summary>
	public bool IsShadowEnabled {
		get => GetValue(IsShadowEnabledProperty);
		set => SetValue(IsShadowEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the status icon is visible.
	/// </summary>
	public bool? IsStatusIconVisible {
		get => GetValue(IsStatusIconVisibleProperty);
		set => SetValue(IsStatusIconVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets the result.
	/// </summary>
	public object? Result {
		get => GetValue(ResultProperty);
		set => SetValue(ResultProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow color.
	/// </summary>
	public Color ShadowColor {
		get => GetValue(ShadowColorProperty);
		set => SetValue(ShadowColorProperty, value);
	}

	/// <summary>
	/// Gets or sets the shadow opacity.
	/// </summary>
	public double ShadowOpacity {
		get => GetValue(ShadowOpacityProperty);
		set => SetValue(ShadowOpacityProperty, value);
	}

	/// <summary>
	/// Gets or sets the standard buttons.
	/// </summary>
	public MessageBoxButtons StandardButtons {
		get => GetValue(StandardButtonsProperty);
		set => SetValue(StandardButtonsProperty, value);
	}

	/// <summary>
	/// Gets or sets the status icon.
	/// </summary>
	public object? StatusIcon {
		get => GetValue(StatusIconProperty);
		set => SetValue(StatusIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the template of the status icon.
	/// </summary>
	public IDataTemplate? StatusIconTemplate {
		get => GetValue(StatusIconTemplateProperty);
		set => SetValue(StatusIconTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the standard status icon.
	/// </summary>
	public MessageBoxImage StandardStatusIcon {
		get => GetValue(StandardStatusIconProperty);
		set => SetValue(StandardStatusIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the standard status image.
	/// </summary>
	[Browsable(false)]
	[Obsolete("Use 'StandardStatusIcon' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	public MessageBoxImage StandardStatusImage {
		get => GetValue(StandardStatusIconProperty);
		set => SetValue(StandardStatusIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the status image source.
	/// </summary>
	[Obsolete("Use 'StatusIcon' instead.")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Browsable(false)]
	public IImage? StatusImageSource {
		// Only the icon is shared with this property; a non-image icon reads as null here.
		get => GetValue(StatusIconProperty) as IImage;
		set => SetValue(StatusIconProperty, value);
	}

	/// <summary>
	/// Gets or sets the tray background.
	/// </summary>
	public IBrush? TrayBackground {
		get => GetValue(TrayBackgroundProperty);
		set => SetValue(TrayBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the tray foreground.
	/// </summary>
	public IBrush? TrayForeground {
		get => GetValue(TrayForegroundProperty);
		set => SetValue(TrayForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the vertical scroll bar visibility.
	/// </summary>
	public ScrollBarVisibility VerticalScrollBarVisibility {
		get => GetValue(VerticalScrollBarVisibilityProperty);
		set => SetValue(VerticalScrollBarVisibilityProperty, value);
	}

	/// <summary>
	/// Removes mnemonic markers from the specified text, keeping escaped underscores.
	/// </summary>
	/// <param name="text">The text.</param>
	/// <returns>The text without mnemonic markers.</returns>
	internal static string? UnescapeMnemonics(string? text) {
		// A double underscore is kept as one underscore and single underscores are removed. For
		// example, "_Save__as" becomes "Save_as".
		return text?.Replace("__", "<<ESCAPED>>").Replace("_", string.Empty).Replace("<<ESCAPED>>", "_");
	}

	/// <summary>
	/// Returns the string representation of an arbitrary object.
	/// </summary>
	/// <param name="value">The value.</param>
	/// <returns>The plain-text string.</returns>
	/// <remarks>
	/// Any <see cref="Button"/> instances will be converted to text as follows:
	///   1. Returns the <see cref="ButtonClipboardTextProperty"/> attached property if specified.
	///   2. Calls <see cref="ToPlainString"/> on the button's <see cref="ContentControl.Content"/>.
	///   3. Converts the <see cref="MessageBoxResult"/> to text using <see cref="UserPromptExtensions.ToUIButtonText"/>.
	/// Also recognizes <see cref="string"/>, <see cref="AccessText"/>, and <see cref="TextBlock"/> instances.
	/// </remarks>
	private static string? ToPlainString(object? value) {
		// Buttons fall back from the attached text, to their content, to the standard text for
		// their result; any other value uses ToString.
		return value switch {
			string s => s,
			AccessText accessText => UnescapeMnemonics(accessText.Text),
			Button button => GetButtonClipboardText(button) ?? ToPlainString(button.Content) ?? UnescapeMnemonics(UserPromptExtensions.ToUIButtonText(GetButtonResult(button))),
			TextBlock tb => tb.Text,
			_ => value?.ToString()
		};
	}

	/// <summary>
	/// Provides the automation identifiers of the parts of the prompt.
	/// </summary>
	public static class AutomationIds {
		public const string ContentArea = "ContentArea";
		public const string ExpandedInformation = "ExpandedInformation";
		public const string ExpandedInformationToggle = "ExpandedInformationToggle";
		public const string FooterArea = "FooterArea";
		public const string FooterCheckBox = "FooterCheckBox";
		public const string FooterImage = "FooterImage";
		public const string Header = "Header";
		public const string HeaderArea = "HeaderArea";
		public const string StatusImage = "StatusImage";
	}
}
