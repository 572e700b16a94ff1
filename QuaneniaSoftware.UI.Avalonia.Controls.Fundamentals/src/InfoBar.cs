using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Media;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Metadata;
using Avalonia.Styling;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls {

	[TemplatePart(MessageElementPartName, typeof(InputElement))]
	[TemplatePart(IconPresenterPartName, typeof(ContentPresenter))]
	[TemplatePart(ActionPresenterPartName, typeof(InputElement))]
	[TemplatePart(ContentPresenterPartName, typeof(ContentPresenter))]
	[TemplatePart(CloseButtonPartName, typeof(Button))]
	[TemplatePart(TitleElementPartName, typeof(InputElement))]
	[PseudoClasses(new[] { ":information", ":success", ":warning", ":error" })]
	[PseudoClasses(new[] { ":wrapped" })]
	public class InfoBar : ContentControl {

		/// <summary>
		/// Identifies the <see cref="Action"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> ActionProperty =
			AvaloniaProperty.Register<InfoBar, object?>(nameof(Action));

		/// <summary>
		/// Identifies the <see cref="ActionTemplate"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> ActionTemplateProperty =
			AvaloniaProperty.Register<InfoBar, IDataTemplate?>(nameof(ActionTemplate));

		/// <summary>
		/// Identifies the <see cref="CanClose"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> CanCloseProperty =
			AvaloniaProperty.Register<InfoBar, bool>(nameof(CanClose), true);

		/// <summary>
		/// Identifies the <see cref="CloseButtonCommand"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ICommand?> CloseButtonCommandProperty =
			AvaloniaProperty.Register<InfoBar, ICommand?>(nameof(CloseButtonCommand));

		/// <summary>
		/// Identifies the <see cref="CloseButtonCommandParameter"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<object?> CloseButtonCommandParameterProperty =
			AvaloniaProperty.Register<InfoBar, object?>(nameof(CloseButtonCommandParameter));

		/// <summary>
		/// Identifies the <see cref="CloseButtonTheme"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<ControlTheme?> CloseButtonThemeProperty =
			AvaloniaProperty.Register<InfoBar, ControlTheme?>(nameof(CloseButtonTheme));

		/// <summary>
		/// Identifies the <see cref="HasAction"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasActionProperty =
			AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasAction), x => x.HasAction);

		/// <summary>
		/// Identifies the <see cref="HasContent"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasContentProperty =
			AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasContent), x => x.HasContent);

		/// <summary>
		/// Identifies the <see cref="HasMessage"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasMessageProperty =
			AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasMessage), x => x.HasMessage);

		/// <summary>
		/// Identifies the <see cref="HasTitle"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> HasTitleProperty =
			AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(HasTitle), x => x.HasTitle);

		/// <summary>
		/// Identifies the <see cref="HorizontalSpacing"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<double> HorizontalSpacingProperty =
			AvaloniaProperty.Register<InfoBar, double>(nameof(HorizontalSpacing), 10d);

		/// <summary>
		/// Identifies the <see cref="Icon"/> avalonia property.
		/// </summary>
		/// <remarks>
		/// This can be a <see cref="PathIcon"/>, <see cref="IImage"/>, drawing or other custom value.
		/// </remarks>
		public static readonly StyledProperty<object?> IconProperty =
			AvaloniaProperty.Register<InfoBar, object?>(nameof(Icon), coerce: OnIconCoerce);

		/// <summary>
		/// Identifies the <see cref="IconTemplate"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<IDataTemplate?> IconTemplateProperty =
			AvaloniaProperty.Register<InfoBar, IDataTemplate?>(nameof(IconTemplate));

		/// <summary>
		/// Identifies the <see cref="IsAnimationEnabled"/> avalonia property.
		/// </summary>
		/// <inheritdoc cref="ThemeProperties.IsAnimationEnabledProperty" path="//status" />
		public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
			ThemeProperties.IsAnimationEnabledProperty.AddOwner<InfoBar>();

		/// <summary>
		/// Identifies the <see cref="IsIconVisible"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool?> IsIconVisibleProperty =
			AvaloniaProperty.Register<InfoBar, bool?>(nameof(IsIconVisible), coerce: OnIsIconVisibleCoerce);

		/// <summary>
		/// Identifies the <see cref="IsOpen"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<bool> IsOpenProperty =
			AvaloniaProperty.Register<InfoBar, bool>(nameof(IsOpen), true, defaultBindingMode: BindingMode.TwoWay, coerce: OnIsOpenCoerce);

		/// <summary>
		/// Identifies the <see cref="IsWrapped"/> avalonia property.
		/// </summary>
		public static readonly DirectProperty<InfoBar, bool> IsWrappedProperty =
			AvaloniaProperty.RegisterDirect<InfoBar, bool>(nameof(IsWrapped), x => x.IsWrapped);

		/// <summary>
		/// Identifies the <see cref="Message"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> MessageProperty =
			AvaloniaProperty.Register<InfoBar, string?>(nameof(Message));

		/// <summary>
		/// Identifies the <see cref="Severity"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<InfoBarSeverity> SeverityProperty =
			AvaloniaProperty.Register<InfoBar, InfoBarSeverity>(nameof(Severity), InfoBarSeverity.Information);

		/// <summary>
		/// Identifies the <see cref="Title"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<string?> TitleProperty =
			AvaloniaProperty.Register<InfoBar, string?>(nameof(Title));

		/// <summary>
		/// Identifies the <see cref="VerticalSpacing"/> avalonia property.
		/// </summary>
		public static readonly StyledProperty<double> VerticalSpacingProperty =
			AvaloniaProperty.Register<InfoBar, double>(nameof(VerticalSpacing), 10d);

		internal const string
			ActionPresenterPartName = "PART_ActionPresenter",
			CloseButtonPartName = "PART_CloseButton",
			ContentPresenterPartName = "PART_ContentPresenter",
			IconPresenterPartName = "PART_IconPresenter",
			MessageElementPartName = "PART_MessageElement",
			TitleElementPartName = "PART_TitleElement"
			;

		// Events

		/// <summary>
		/// Raised when the close button is clicked
		/// </summary>
		public event EventHandler<RoutedEventArgs>? CloseButtonClick;

		/// <summary>
		/// Raised when the info bar was closed
		/// </summary>
		public event EventHandler<EventArgs>? Closed;

		/// <summary>
		/// Raised when the info bar closing
		/// </summary>
		public event EventHandler<InfoBarClosingEventArgs>? Closing;

		// Private Fields

		private bool hasAction;
		private bool hasContent;
		private bool hasMessage;
		private bool hasTitle;
		private bool isWrapped;
		// This field holds the reason passed to the next Closing event. Every path resets it to
		// Programmatic except a click that has not been handled yet.
		private InfoBarCloseReason closeReason = InfoBarCloseReason.Programmatic;
		private Button? closeButtonElement;

		/// <summary>
		/// Initializes the <see cref="InfoBar"/> class.
		/// </summary>
		static InfoBar() {
			// These class handlers are registered once per type. Each instance method then keeps
			// the derived Has* flags, logical children and pseudo classes in step with its
			// property.
			ActionProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleActionPropertyChanged(e));
			ContentProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleContentPropertyChanged(e));
			MessageProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleMessagePropertyChanged(e));
			TitleProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleTitlePropertyChanged(e));
			IconProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleIconPropertyChanged(e));
			IsOpenProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleIsOpenPropertyChanged(e));
			IsWrappedProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleIsWrappedPropertyChanged(e));
			SeverityProperty.Changed.AddClassHandler<InfoBar>((x, e) => x.HandleSeverityPropertyChanged(e));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="InfoBar"/> class.
		/// </summary>
		public InfoBar() {
			QuaneniaSoftware.Properties.Fundamentals.AssemblyInfo.Instance.ValidateLicense(this);
			// Coercion only happens on a change, so the default-severity icon and the icon
			// visibility are forced here. Without this call, a new bar with no Icon set would have
			// no icon.
			CoerceIconProperties();
			UpdatePseudoClasses();
		}

		/// <summary>
		/// Gets or sets an optional action element.
		/// </summary>
		/// <value>The action element.</value>
		/// <remarks>
		/// This action will remain visible if the InfoBar is wrapped.
		/// </remarks>
		/// <seealso cref="ActionTemplate"/>
		[DependsOn(nameof(ActionTemplate))]
		public object? Action {
			get => GetValue(ActionProperty);
			set => SetValue(ActionProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="Action"/> property.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> for the action.</value>
		/// <seealso cref="Action"/>
		public IDataTemplate? ActionTemplate {
			get => GetValue(ActionTemplateProperty);
			set => SetValue(ActionTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether this instance can be closed.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance can be closed; otherwise, <see langword="false"/>.
		/// </value>
		public bool CanClose {
			get => GetValue(CanCloseProperty);
			set => SetValue(CanCloseProperty, value);
		}

		/// <summary>
		/// Gets or sets the command which is executed when the close button is clicked.
		/// </summary>
		/// <value>
		/// The command.
		/// </value>
		public ICommand? CloseButtonCommand {
			get => GetValue(CloseButtonCommandProperty);
			set => SetValue(CloseButtonCommandProperty, value);
		}

		/// <summary>
		/// Gets or sets the command parameter which is passed to the <see cref="CloseButtonCommand"/>.
		/// </summary>
		/// <value>
		/// The command parameter.
		/// </value>
		public object? CloseButtonCommandParameter {
			get => GetValue(CloseButtonCommandParameterProperty);
			set => SetValue(CloseButtonCommandParameterProperty, value);
		}

		/// <summary>
		/// Gets or sets the <see cref="ControlTheme"/> to use on the close button.
		/// </summary>
		public ControlTheme? CloseButtonTheme {
			get => GetValue(CloseButtonThemeProperty);
			set => SetValue(CloseButtonThemeProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance has an action.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance has an action; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasAction {
			get => hasAction;
			private set => SetAndRaise(HasActionProperty, ref hasAction, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance has its content set.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance has content; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasContent {
			get => hasContent;
			private set => SetAndRaise(HasContentProperty, ref hasContent, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance has its message set.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance has message; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasMessage {
			get => hasMessage;
			private set => SetAndRaise(HasMessageProperty, ref hasMessage, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance has its title set.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance has title; otherwise, <see langword="false"/>.
		/// </value>
		public bool HasTitle {
			get => hasTitle;
			private set => SetAndRaise(HasTitleProperty, ref hasTitle, value);
		}

		/// <summary>
		/// Gets or sets the spacing to add between horizontal items.
		/// </summary>
		public double HorizontalSpacing {
			get => GetValue(HorizontalSpacingProperty);
			set => SetValue(HorizontalSpacingProperty, value);
		}

		/// <summary>
		/// Gets or sets the icon.
		/// </summary>
		/// <remarks>
		/// If set to none, defaults will be chosen based on the <see cref="Severity"/>.
		/// </remarks>
		[DependsOn(nameof(IconTemplate))]
		public object? Icon {
			get => GetValue(IconProperty);
			set => SetValue(IconProperty, value);
		}

		/// <summary>
		/// Gets or sets the data template for the <see cref="Icon"/> property.
		/// </summary>
		/// <value>The <see cref="IDataTemplate"/> for the icon.</value>
		/// <seealso cref="Icon"/>
		public IDataTemplate? IconTemplate {
			get => GetValue(IconTemplateProperty);
			set => SetValue(IconTemplateProperty, value);
		}

		/// <summary>
		/// Gets or sets a value indicating whether animations are enabled.
		/// </summary>
		/// <inheritdoc cref="ThemeProperties.IsAnimationEnabledProperty" path="//status" />
		public bool IsAnimationEnabled {
			get => GetValue(IsAnimationEnabledProperty);
			set => SetValue(IsAnimationEnabledProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the icon is visible.
		/// </summary>
		/// <value>Whether the icon is visible.</value>
		/// <remarks>
		/// If set to <see langword="null"/> the value will be determined by <see cref="Icon"/>. If <see cref="Icon"/> is set,
		/// it will become visible. Otherwise it will be invisible.
		/// </remarks>
		public bool? IsIconVisible {
			get => GetValue(IsIconVisibleProperty);
			set => SetValue(IsIconVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether this instance is open.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if is open; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsOpen {
			get => GetValue(IsOpenProperty);
			set => SetValue(IsOpenProperty, value);
		}

		/// <summary>
		/// Gets a value indicating whether this instance is wrapped.
		/// </summary>
		/// <value>
		/// <see langword="true"/> if this instance is wrapped; otherwise, <see langword="false"/>.
		/// </value>
		public bool IsWrapped {
			get => isWrapped;
			set => SetAndRaise(IsWrappedProperty, ref isWrapped, value);
		}

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		public string? Message {
			get => GetValue(MessageProperty);
			set => SetValue(MessageProperty, value);
		}

		/// <inheritdoc cref="TemplatedControl.OnApplyTemplate(TemplateAppliedEventArgs)" />
		protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
			base.OnApplyTemplate(e);

			// Coerce icon/visible again
			CoerceIconProperties();

			// Store off the close button
			CloseButtonElement = e.NameScope.Find<Button>(CloseButtonPartName);
		}

		/// <inheritdoc cref="Control.OnCreateAutomationPeer" />
		protected override AutomationPeer OnCreateAutomationPeer()
			=> new InfoBarAutomationPeer(this);

		/// <inheritdoc cref="ContentControl.RegisterContentPresenter(ContentPresenter)" />
		protected override bool RegisterContentPresenter(ContentPresenter presenter) {
			// These presenters have their content set by the template from Action and Icon.
			// Returning true without calling base stops the ContentControl from taking them as its
			// own content presenter.
			switch (presenter.Name) {
				case ActionPresenterPartName:
				case IconPresenterPartName:
					// Do nothing for parts that need values set
					return true;
				default:
					return base.RegisterContentPresenter(presenter);
			}
		}

		/// <summary>
		/// Gets or sets a <see cref="InfoBarSeverity"/> that determine the color and icon of the control.
		/// </summary>
		/// <value>One of the <see cref="InfoBarSeverity"/> values. The default is Information.</value>
		public InfoBarSeverity Severity {
			get => GetValue(SeverityProperty);
			set => SetValue(SeverityProperty, value);
		}

		/// <summary>
		/// Gets or sets the optional title to accompany <see cref="Message"/>.
		/// </summary>
		/// <value>The title.</value>
		public string? Title {
			get => GetValue(TitleProperty);
			set => SetValue(TitleProperty, value);
		}

		/// <inheritdoc />
		public override string ToString()
			=> GetType().FullName + "[Title='" + Title + "']";

		/// <summary>
		/// Gets or sets the spacing to add between vertical items.
		/// </summary>
		public double VerticalSpacing {
			get => GetValue(VerticalSpacingProperty);
			set => SetValue(VerticalSpacingProperty, value);
		}

		// Internal Properties

		[SuppressMessage("CodeQuality", "IDE0052:Remove unread private members", Justification = "Coding convention.")]
		private Button? CloseButtonElement {
			get => closeButtonElement;
			// The old button is unhooked before the new one is stored. Reapplying the template
			// then never leaves two buttons wired, and a stale button never closes the bar.
			set {
				if (closeButtonElement != null)
					closeButtonElement.Click -= CloseButtonElement_Click;

				closeButtonElement = value;

				if (closeButtonElement != null)
					closeButtonElement.Click += CloseButtonElement_Click;
			}
		}

		/// <summary>
		/// Coerces the <see cref="IsIconVisibleProperty"/> and <see cref="IconProperty"/> values.
		/// </summary>
		private void CoerceIconProperties() {
			// The coercions have to run in this order. IsIconVisible is coerced from Icon, so when
			// Icon goes from null to a default icon, HandleIconPropertyChanged is what re-coerces
			// IsIconVisible.
			this.CoerceValue(IsIconVisibleProperty);
			this.CoerceValue(IconProperty);
		}

		/// <summary>
		/// Coerce an icon based upon the severity.
		/// </summary>
		private static object? OnIconCoerce(AvaloniaObject d, object? value) {
			// Only a null value gets a default, so an explicit icon always wins. Severity change
			// handlers call CoerceValue again, which makes a default icon follow the severity
			// while a user icon is left alone. A severity outside the four cases gets no icon.
			if (d is InfoBar infoBar && value == null) {
				var imageProvider = ImageProvider.Default;
				switch (infoBar.Severity) {
					case InfoBarSeverity.Warning:
						return imageProvider.GetImageSource("QuaneniaSharedImageSourceInfoBarWarning");

					case InfoBarSeverity.Error:
						return imageProvider.GetImageSource("QuaneniaSharedImageSourceInfoBarError");

					case InfoBarSeverity.Information:
						return imageProvider.GetImageSource("QuaneniaSharedImageSourceInfoBarInformation");

					case InfoBarSeverity.Success:
						return imageProvider.GetImageSource("QuaneniaSharedImageSourceInfoBarSuccess");

					default:
						return null;
				}
			}
			return value;
		}

		/// <summary>
		/// Coerces <see cref="IsIconVisible"/> based on the state of <see cref="IconProperty"/>
		/// </summary>
		private static bool? OnIsIconVisibleCoerce(AvaloniaObject d, bool? value) {
			// An explicit true or false is kept as is. Null is resolved from the coerced Icon, so
			// IconProperty has to be coerced before this is read for the default icon to count.
			if (d is InfoBar infoBar && !value.HasValue) {
				return ContentConsideredHasContent(infoBar.Icon);
			}
			return value;
		}

		/// <summary>
		/// Coerces the <see cref="IsOpenProperty"/> based on its value.
		/// </summary>
		private static bool OnIsOpenCoerce(AvaloniaObject d, bool value) {
			// Closing runs inside coercion, so a handler that cancels makes the requested false
			// come back as true and IsOpen never changes. In that case no change is raised, Closed
			// is not raised, and the pending reason is reset here instead.
			if (!value && d is InfoBar infoBar) {
				infoBar.OnClosing(out bool cancel);
				if (cancel) {
					infoBar.closeReason = InfoBarCloseReason.Programmatic;
					return true;
				}
			}
			return value;
		}

		/// <summary>
		/// Determines if a value is "considered" some sort of content.
		/// </summary>
		internal static bool ContentConsideredHasContent(object? value, bool allowEmptyStrings = false) {
			// When allowEmptyStrings is false, both "" and null count as absent. For example, ""
			// gives false and " " gives true, because only the empty string is excluded and
			// whitespace is not.
			if (value is string s) {
				if (allowEmptyStrings)
					return true;

				return !string.IsNullOrEmpty(s);
			}

			return value != null;
		}

		/// <summary>
		/// Called when the <see cref="ActionProperty"/> property has changed.
		/// </summary>
		private void HandleActionPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// Unregister if the old is a logical child
			if (e.OldValue is ILogical oldLogicalChild)
				base.LogicalChildren.Remove(oldLogicalChild);

			// See if we now have actions
			HasAction = e.NewValue != null;

			// Register if the new is a logical child
			if (e.NewValue is ILogical newLogicalChild)
				base.LogicalChildren.Add(newLogicalChild);
		}

		/// <summary>
		/// Called when the <see cref="ContentControl.ContentProperty"/> property value has changed.
		/// </summary>
		private void HandleContentPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// This is a plain null check, so an empty string still counts as content.
			HasContent = e.NewValue != null;
		}

		/// <summary>
		/// Called when the <see cref="MessageProperty"/> property value on an object has changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void HandleMessagePropertyChanged(AvaloniaPropertyChangedEventArgs e)
			=> HasMessage = ContentConsideredHasContent(e.NewValue, false);

		/// <summary>
		/// Called when the <see cref="TitleProperty"/> property value on an object has changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void HandleTitlePropertyChanged(AvaloniaPropertyChangedEventArgs e)
			=> HasTitle = ContentConsideredHasContent(e.NewValue, false);

		/// <summary>
		/// Called when the <see cref="IconProperty"/> property value on an object has changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void HandleIconPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// Unregister if the old is a logical child
			if (e.OldValue is ILogical oldLogicalChild)
				LogicalChildren.Remove(oldLogicalChild);

			// Coerce IsIconVisible property
			this.CoerceValue(IsIconVisibleProperty);

			// Register if the new is a logical child
			if (e.NewValue is ILogical newLogicalChild)
				LogicalChildren.Add(newLogicalChild);
		}

		/// <summary>
		/// Called when the <see cref="IsOpenProperty"/> property value on an object has changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void HandleIsOpenPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// This runs only after coercion has let the close through, so Closed is never raised
			// for a cancelled close. The reason is reset only after Closed runs, so the next close
			// starts from Programmatic.
			if (e.GetNewValue<bool>() == false) {
				OnClosed();
				closeReason = InfoBarCloseReason.Programmatic;
			}
		}

		/// <summary>
		/// Called when the <see cref="IsWrappedProperty"/> property value on an object has changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void HandleIsWrappedPropertyChanged(AvaloniaPropertyChangedEventArgs e)
			=> UpdatePseudoClasses();

		/// <summary>
		/// Called when the <see cref="SeverityProperty"/> property value on an object has changed.
		/// </summary>
		/// <param name="e">The event args.</param>
		private void HandleSeverityPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// Update icon if set to default
			this.CoerceValue(IconProperty);

			// This runs after the icon coercion so that styles keyed on severity and the default
			// icon switch on the same change.
			UpdatePseudoClasses();
		}

		/// <summary>
		/// Handles when the close button is clicked.
		/// </summary>
		private void CloseButtonElement_Click(object? sender, RoutedEventArgs e) {
			if (e.Handled)
				return;

			// The reason has to be stored before IsOpen is set, because the Closing handler reads
			// it during coercion. It only stays CloseButton if this same click goes on to set
			// IsOpen to false.
			closeReason = InfoBarCloseReason.CloseButton;

			// Raise external event
			CloseButtonClick?.Invoke(this, e);

			// A CloseButtonClick handler that marks the event handled keeps the bar open. In that
			// case closeReason is still CloseButton, so a later programmatic close would report it
			// unless something resets it first.
			if (e.Handled)
				return;

			// If not handled, close the info bar
			if (CloseButtonCommand == null)
				IsOpen = false;
		}

		/// <summary>
		/// Raises the <see cref="Closed"/> event.
		/// </summary>
		private void OnClosed()
			=> Closed?.Invoke(this, EventArgs.Empty);

		/// <summary>
		/// Raises the <see cref="Closing"/> event.
		/// </summary>
		/// <param name="cancel"><see langword="true"/> to cancel closing the infobar.</param>
		private void OnClosing(out bool cancel) {
			cancel = false;

			// Raise event
			var handler = Closing;
			// With no Closing subscriber, cancel stays false and closing always goes ahead.
			if (handler != null) {
				var args = new InfoBarClosingEventArgs(closeReason);
				handler.Invoke(this, args);
				cancel = args.Cancel;
			}
		}

		/// <summary>
		/// Updates pseudo class values for easy template binding.
		/// </summary>
		private void UpdatePseudoClasses() {
			// Exactly one severity class is on at a time for the four known values. A value
			// outside these leaves all four off.
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":information", Severity == InfoBarSeverity.Information);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":success", Severity == InfoBarSeverity.Success);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":warning", Severity == InfoBarSeverity.Warning);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":error", Severity == InfoBarSeverity.Error);
			PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":wrapped", IsWrapped);
		}
	}

}
