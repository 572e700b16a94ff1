using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Shared;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Exposes a fluent API for configuring and showing a <see cref="UserPromptControl"/>.
/// </summary>
/// <seealso cref="UserPromptControl" />
public sealed class UserPromptBuilder {
  private static readonly Logger? logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptBuilder>();

  private static ChromedDecorations defaultDialogChromedDecorations = ChromedDecorations.TitleBarOnlyPreferred;
  private static UserPromptDisplayMode defaultDisplayMode = UserPromptDisplayMode.DialogPreferred;
  private static UserPromptOverlayTitleMode defaultOverlayTitleMode = UserPromptOverlayTitleMode.ShowWhenNoHeader;
  private static Action<UserPromptBuilder>? globalConfigureCallbacks = c => { };

  private readonly HashSet<Func<Button>> buttonFactories = [];

  private Action<UserPromptBuilder> afterBuildCallbacks = c => { };
  private Action<UserPromptBuilder> afterInitializeCallbacks = c => { };
  private Action<UserPromptWindow> afterInitializeWindowCallbacks = c => { };
  private Action<UserPromptBuilder, MessageBoxResult> afterShowCallbacks = (c, e) => { };
  private Action<UserPromptBuilder> beforeShowCallbacks = c => { };
  private bool triggerShowResponding;
  private Func<UserPromptControl, Object?>? checkBoxContentFactory;
  private Func<UserPromptControl, Object?>? contentFactory;
  private Func<UserPromptControl, Object?>? expandedInformationContentFactory;
  private Func<UserPromptControl, Object?>? footerFactory;
  private Func<UserPromptControl, Object?>? headerContentFactory;
  private Action<UserPromptBuilder, UserPromptResponseEventArgs> respondingCallbacks = (c, e) => { };

  #region Properties

  /// <summary>
  /// Gets or sets the actual display mode that is being used when the prompt is shown.
  /// </summary>
  public UserPromptDisplayMode? ActualDisplayMode { get; private set; }

  /// <summary>
  /// Gets a value that indicates whether to auto-size.
  /// </summary>
  /// <value>
  /// <c>true</c> if to always auto-size; <c>false</c> if to never auto-size; <c>null</c> if to
  /// auto-size based on defaults.
  /// </value>
  public Boolean? AutoSize { get; private set; }

  /// <summary>
  /// Gets or sets the width below which auto-size is no longer attempted.
  /// </summary>
  /// <value>The width below which auto-size is no longer attempted.</value>
  public Double AutoSizeMinimumWidth { get; private set; } = 500.0;

  /// <summary>
  /// Gets the custom ControlTheme for the buttons.
  /// </summary>
  /// <value>The custom ControlTheme for the buttons.</value>
  public ControlTheme? ButtonTheme { get; private set; }

  /// <summary>
  /// Gets the string that is shown in the button items area in clipboard text.
  /// </summary>
  public String? ButtonItemsClipboardText { get; private set; }

  /// <summary>
  /// Gets the HorizontalAlignment for button items.
  /// </summary>
  public HorizontalAlignment? ButtonItemsHorizontalAlignment { get; private set; }

  /// <summary>
  /// Gets the classes to assign to <see cref="UserPromptControl.DefaultButtonClasses"/>.
  /// </summary>
  /// <value>
  /// The classes to assign; or <c>null</c> if to use default behavior.
  /// </value>
  public String? DefaultButtonClasses { get; private set; }

  /// <summary>
  /// Gets a value that indicates whether the user prompt window can be resized.
  /// </summary>
  /// <value>
  /// <c>true</c> if the user prompt window can be resized; <c>false</c> if the user prompt
  /// window cannot be resized; <c>null</c> if to use default behavior based on content.
  /// </value>
  public Boolean? CanResize { get; private set; }

  /// <summary>
  /// Gets the string that is shown in clipboard text for the check box content.
  /// </summary>
  public String? CheckBoxContentClipboardText { get; private set; }

  /// <summary>
  /// Gets the DataTemplate for the check box content.
  /// </summary>
  public IDataTemplate? CheckBoxContentTemplate { get; private set; }

  /// <summary>
  /// Gets a value that indicates the button result when a forced prompt closure occurs.
  /// </summary>
  /// <value>
  /// A <see cref="MessageBoxResult"/> that indicates the button result when a forced prompt
  /// closure occurs; or <c>null</c> to use default behavior.
  /// </value>
  public MessageBoxResult? CloseResult { get; private set; }

  /// <summary>
  /// Gets the clipboard text defined for the main content area.
  /// </summary>
  public String? ContentClipboardText { get; private set; }

  /// <summary>
  /// Gets the default button result when the prompt is shown and the user presses ENTER.
  /// </summary>
  /// <value>
  /// A <see cref="MessageBoxResult"/> indicating what button result to return when the prompt
  /// is triggered by the user pressing ENTER; otherwise, <c>null</c> to
  /// use default behavior.
  /// </value>
  public MessageBoxResult? DefaultResult { get; private set; }

  /// <summary>
  /// Gets a value that represents the custom <see cref="ChromedDecorations"/> requested when the prompt
  /// is displayed as a dialog.
  /// </summary>
  /// <value>
  /// A <see cref="ChromedDecorations"/> that represents the custom decorations requested; or
  /// <c>null</c> to use the default <see cref="DefaultDialogChromedDecorations"/>.
  /// </value>
  public ChromedDecorations? DialogChromedDecorations { get; private set; }

  /// <summary>
  /// Gets the collapsed header text for expanded information.
  /// </summary>
  public String? ExpandedInformationCollapsedHeaderText { get; private set; }

  /// <summary>
  /// Gets the string that is shown in clipboard text for the expanded information content.
  /// </summary>
  public String? ExpandedInformationContentClipboardText { get; private set; }

  /// <summary>
  /// Gets the <see cref="Templates.DataTemplate"/> for expanded information.
  /// </summary>
  /// <value>The <see cref="Templates.DataTemplate"/> for expanded information.</value>
  public IDataTemplate? ExpandedInformationContentTemplate { get; private set; }

  /// <summary>
  /// Gets the expanded header text for expanded information.
  /// </summary>
  public String? ExpandedInformationExpandedHeaderText { get; private set; }

  /// <summary>
  /// Gets or sets the fallback title to use instead of current assembly if no other title
  /// is resolved.
  /// </summary>
  public static String? FallbackTitle { get; set; }

  /// <summary>
  /// Gets the string that is shown in clipboard text for the footer content.
  /// </summary>
  public String? FooterClipboardText { get; private set; }

  /// <summary>
  /// Gets the IDataTemplate to use to present the content footer.
  /// </summary>
  public IDataTemplate? FooterTemplate { get; private set; }

  /// <summary>
  /// Gets the custom icon to present in the footer.
  /// </summary>
  public Object? FooterIcon { get; private set; }

  /// <summary>
  /// Gets the IDataTemplate to use to present the footer icon.
  /// </summary>
  public IDataTemplate? FooterIconTemplate { get; private set; }

  /// <summary>
  /// Gets the footer image.
  /// </summary>
  /// <value>
  /// The footer image.
  /// </value>
  [Browsable(false)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Obsolete($"Use '{nameof(FooterIcon)}' instead.")]
  public IImage? FooterImage => this.FooterIcon as IImage;

  /// <summary>
  /// Gets the custom header background that is applied when the prompt is a dialog.
  /// </summary>
  public IBrush? HeaderBackground { get; private set; }

  /// <summary>
  /// Gets the custom header border brush that is applied when the prompt is a dialog.
  /// </summary>
  public IBrush? HeaderBorderBrush { get; private set; }

  /// <summary>
  /// Gets the custom header border thickness that is applied when the prompt is a dialog.
  /// </summary>
  public Thickness? HeaderBorderThickness { get; private set; }

  /// <summary>
  /// Gets the header text to display as clipboard text.
  /// </summary>
  public String? HeaderClipboardText { get; private set; }

  /// <summary>
  /// Gets the custom header text font size that is applied.
  /// </summary>
  public Double? HeaderFontSize { get; private set; }

  /// <summary>
  /// Gets the custom header foreground that is applied.
  /// </summary>
  public IBrush? HeaderForeground { get; private set; }

  /// <summary>
  /// Gets the DataTemplate to use to present the content header.
  /// </summary>
  public IDataTemplate? HeaderTemplate { get; private set; }

  /// <summary>
  /// Gets the Command to invoke when the Help button is activated.
  /// </summary>
  /// <value>
  /// The Command to invoke when the Help button is activated or <c>null</c> if no help button
  /// registration exists.
  /// </value>
  public ICommand? HelpCommand { get; private set; }

  /// <summary>
  /// Gets the parameter to pass to the <see cref="HelpCommand"/>.
  /// </summary>
  public Object? HelpCommandParameter { get; private set; }

  /// <summary>
  /// Gets the horizontal content alignment.
  /// </summary>
  public HorizontalAlignment? HorizontalContentAlignment { get; private set; }

  /// <summary>
  /// Gets the horizontal scroll bar visibility.
  /// </summary>
  public ScrollBarVisibility? HorizontalScrollBarVisibility { get; private set; }

  /// <summary>
  /// Gets the <see cref="UserPromptControl"/> instance that will be presented to the user.
  /// </summary>
  public UserPromptControl Instance { get; private set; } = null!;

  /// <summary>
  /// Gets a value that indicates whether the check box is checked.
  /// </summary>
  /// <value>
  /// <c>true</c> if a check box is auto-checked; otherwise, <c>false</c>.
  /// </value>
  public Boolean? IsChecked { get; private set; }

  /// <summary>
  /// Gets a value that indicates whether to auto expand.
  /// </summary>
  /// <value>
  /// <c>true</c> if to always auto-expand; <c>false</c> if to never auto-expand; <c>null</c> if to
  /// auto-expand based on defaults.
  /// </value>
  public Boolean? IsExpanded { get; private set; }

  /// <summary>
  /// Gets the optional owner <see cref="TopLevel"/>.
  /// </summary>
  public TopLevel? Owner { get; private set; }

  /// <summary>
  /// Gets a value that indicates the icon to use in the heading area.
  /// </summary>
  public MessageBoxImage? StandardStatusIcon { get; private set; }

  /// <summary>
  /// Gets the standard buttons to present to the user.
  /// </summary>
  public MessageBoxButtons? StandardButtons { get; private set; }

  /// <summary>
  /// Gets the type of the status icon that can be presented to the user.
  /// </summary>
  /// <value>
  /// The type of the status icon that can be presented to the user.
  /// </value>
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Browsable(false)]
  [Obsolete($"Use '{nameof(StandardStatusIcon)}' instead.")]
  public MessageBoxImage? StandardStatusImage => this.StandardStatusIcon;

  /// <summary>
  /// Gets the custom status icon to present on the left-side of the prompt
  /// </summary>
  public Object? StatusIcon { get; private set; }

  /// <summary>
  /// Gets the IDataTemplate to use to present the status icon.
  /// </summary>
  public IDataTemplate? StatusIconTemplate { get; private set; }

  /// <summary>
  /// Gets the custom icon to present as the prompt content.
  /// </summary>
  /// <value>
  /// The custom icon to present as the prompt content.
  /// </value>
  [Browsable(false)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Obsolete($"Use '{nameof(StatusIcon)}' instead.")]
  public IImage? StatusImage => this.StatusIcon as IImage;

  /// <summary>
  /// Gets an optional tag associated with the prompt invocation.
  /// </summary>
  public Object? Tag { get; private set; }

  /// <summary>
  /// Gets the title.
  /// </summary>
  public String? Title { get; private set; }

  /// <summary>
  /// Gets the vertical content alignment.
  /// </summary>
  public VerticalAlignment? VerticalContentAlignment { get; private set; }

  /// <summary>
  /// Gets the vertical scroll bar visibility.
  /// </summary>
  public ScrollBarVisibility? VerticalScrollBarVisibility { get; private set; }

  /// <summary>
  /// Gets the window startup location.
  /// </summary>
  public WindowStartupLocation? WindowStartupLocation { get; private set; }

  #endregion

  #region Methods

  /// <summary>
  /// Registers the specified action to call immediately after the instance is built.
  /// </summary>
  /// <param name="callback">The call back.</param>
  /// <returns></returns>
  public UserPromptBuilder AfterBuild(Action<UserPromptBuilder> callback) {
    this.afterBuildCallbacks += callback;
    return this;
  }

  /// <summary>
  /// Registers the specified action to call immediately.
  /// </summary>
  /// <param name="callback">The call back.</param>
  /// <returns></returns>
  public UserPromptBuilder AfterInitialize(Action<UserPromptBuilder> callback) {
    this.afterInitializeCallbacks += callback;
    return this;
  }

  /// <summary>
  /// Registers the specified action to call immediately the <see cref="UserPromptWindow"/> is initialized.
  /// </summary>
  /// <param name="callback">A callback method to call.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  /// <remarks>The callback is <b>not</b> called when the prompt is presented as an overlay.</remarks>
  public UserPromptBuilder AfterInitializeWindow(Action<UserPromptWindow> callback) {
    this.afterInitializeWindowCallbacks += callback;
    return this;
  }

  /// <summary>
  /// Registers the specified action to call immediately after the user is shown and exits the message
  /// prompt dialog.
  /// </summary>
  /// <param name="callback">The call back.</param>
  /// <returns></returns>
  public UserPromptBuilder AfterShow(Action<UserPromptBuilder, MessageBoxResult> callback) {
    this.afterShowCallbacks += callback;
    return this;
  }

  /// <summary>
  /// Registers the specified action to call immediately before the prompt is shown.
  /// </summary>
  /// <param name="callback">The call back.</param>
  /// <returns></returns>
  public UserPromptBuilder BeforeShow(Action<UserPromptBuilder> callback) {
    this.beforeShowCallbacks += callback;
    return this;
  }

  /// <summary>
  /// Builds the <see cref="UserPromptControl"/> instance but does not show it.
  /// </summary>
  /// <returns>The instance of <see cref="UserPromptControl"/>.</returns>
  /// <exception cref="InvalidOperationException">
  /// An instance has already been built and/or shown, and no more instances can be built using this instance of <see cref="UserPromptBuilder"/>.
  /// </exception>
  public UserPromptControl BuildWithoutShowing() {
    this.BuildCore();
    return this.Instance;
  }

  /// <summary>
  /// Registers the specified action to call when the user responds to the prompt.
  /// </summary>
  /// <param name="callback">The call back.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder OnResponding(Action<UserPromptBuilder, UserPromptResponseEventArgs> callback) {
    // Responding is only attached during the build when at least one non-null callback was
    // registered.
    this.triggerShowResponding |= callback is not null;
    this.respondingCallbacks += callback;
    return this;
  }

  /// <summary>
  /// Sets whether the prompt is auto-sized.
  /// </summary>
  /// <param name="autoSize">
  /// <c>true</c> to always auto-size; <c>false</c> to never auto-size; <c>null</c> to
  /// auto-size based on defaults.
  /// </param>
  /// <param name="minimumWidth">The optional width below which auto-size is no longer attempted.</param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithAutoSize(Boolean? autoSize, Double? minimumWidth = null) {
    this.AutoSize = autoSize;
    if (minimumWidth is not null)
      this.AutoSizeMinimumWidth = minimumWidth.Value;
    return this;
  }

  /// <summary>
  /// Adds a custom button to display using an action that configures a <see cref="UserPromptButtonBuilder"/>.
  /// </summary>
  /// <param name="configure">An action that configures a new <see cref="UserPromptButtonBuilder"/>.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithButton(Action<UserPromptButtonBuilder> configure) {
    if (configure is null)
      throw new ArgumentNullException(nameof(configure));

    this.buttonFactories.Add(() => {
      var builder = UserPromptButtonBuilder.Configure();
      configure(builder);
      return builder.Build(this);
    });
    return this;
  }

  /// <summary>
  /// Adds a custom button to display using an existing <see cref="UserPromptButtonBuilder"/> instance.
  /// </summary>
  /// <param name="buttonBuilder">A <see cref="UserPromptButtonBuilder"/> instance.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithButton(UserPromptButtonBuilder buttonBuilder) {
    if (buttonBuilder is null)
      throw new ArgumentNullException(nameof(buttonBuilder));

    this.buttonFactories.Add(() => buttonBuilder.Build(this));
    return this;
  }

  /// <summary>
  /// Adds a custom button to display.
  /// </summary>
  /// <param name="result">The prompt closure result to associate with the command.</param>
  /// <param name="command">The command to associate with the button.</param>
  /// <param name="commandParameter">An optional parameter to use with <paramref name="command"/>.</param>
  /// <param name="label">The optional label to display for the action.</param>
  /// <param name="afterInitialize">
  /// An optional action to call after the button is initialized but before the prompt closes as a result
  /// of clicking the button.
  /// </param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithButton(MessageBoxResult result, ICommand? command = null, Object? commandParameter = null,
    String? label = null, Action<UserPromptButtonBuilder>? afterInitialize = null) {
    return this.WithButton(builder => {
      builder.WithResult(result).AfterInitialize(afterInitialize);
      if (label is not null) {
        builder.WithContent(label);
        // Single underscores mark access keys and are removed from the clipboard text, while a
        // doubled underscore stands for a literal one. For example, "Save__As_File" becomes
        // "Save_AsFile".
        builder.WithContentClipboardText(label.Replace("__", EscapedUnderscore).Replace("_", String.Empty).Replace(EscapedUnderscore, "_"));
      }
      if (command is not null)
        builder.WithCommand(command, commandParameter);
    });
  }

  /// <summary>
  /// Sets the string that is shown in the button items area in clipboard text.
  /// </summary>
  /// <param name="text">A string that is shown in clipboard text.</param>
  public UserPromptBuilder WithButtonItemsClipboardText(String? text) {
    this.ButtonItemsClipboardText = text;
    return this;
  }

  /// <summary>
  /// Sets the horizontal alignment for button items.
  /// </summary>
  /// <param name="alignment">The <see cref="HorizontalAlignment"/> for button items.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithButtonItemsHorizontalAlignment(HorizontalAlignment? alignment) {
    this.ButtonItemsHorizontalAlignment = alignment;
    return this;
  }

  /// <summary>
  /// Sets a value that indicates whether the user prompt window can be resized.
  /// </summary>
  /// <param name="canResize">
  /// <c>true</c> to set the user prompt window as resizable; <c>false</c> to set the
  /// user prompt window as not resizable; <c>null</c> to use to default behavior
  /// based on the content.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithCanResize(Boolean? canResize) {
    this.CanResize = canResize;
    return this;
  }

  /// <summary>
  /// Sets a check box in the content area.
  /// </summary>
  /// <param name="content">The content to set.</param>
  /// <param name="isChecked">Indicates whether the check box should be checked initially.</param>
  public UserPromptBuilder WithCheckBox(Object content, Boolean isChecked = false) {
    return this
      .WithCheckBoxContent(content)
      .WithIsChecked(isChecked);
  }

  /// <summary>
  /// Sets the content of the check box in the content area.
  /// </summary>
  /// <param name="content">The content to set.</param>
  public UserPromptBuilder WithCheckBoxContent(Object content) {
    this.checkBoxContentFactory = c => content;
    return this;
  }

  /// <summary>
  /// Sets the content of the check box in the content area using a factory method.
  /// </summary>
  public UserPromptBuilder WithCheckBoxContent(Func<Object?> contentFactory) {
    this.checkBoxContentFactory = contentFactory is not null ? c => contentFactory() : null;
    return this;
  }

  /// <summary>
  /// Sets the content of the check box in the content area using a factory method.
  /// </summary>
  public UserPromptBuilder WithCheckBoxContent(Func<UserPromptControl, Object?> contentFactory) {
    this.checkBoxContentFactory = contentFactory;
    return this;
  }

  /// <summary>
  /// Sets the string that is shown in clipboard text for the check box content.
  /// </summary>
  /// <param name="text">A string that is shown in clipboard text.</param>
  public UserPromptBuilder WithCheckBoxContentClipboardText(String? text) {
    this.CheckBoxContentClipboardText = text;
    return this;
  }

  /// <summary>
  /// Sets the content template of the check box in the content area.
  /// </summary>
  /// <param name="contentTemplate">The content to set.</param>
  public UserPromptBuilder WithCheckBoxContentTemplate(IDataTemplate contentTemplate) {
    this.CheckBoxContentTemplate = contentTemplate;
    return this;
  }

  /// <summary>
  /// Sets the <see cref="MessageBoxResult"/> that is returned when a forced prompt closure occurs.
  /// </summary>
  /// <param name="result">
  /// A <see cref="MessageBoxResult"/> that indicates the button result when a forced prompt
  /// closure occurs; or <c>null</c> to use default behavior.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithCloseResult(MessageBoxResult? result) {
    this.CloseResult = result;
    return this;
  }

  /// <summary>
  /// Sets the user prompt content.
  /// </summary>
  /// <param name="content">The content.</param>
  public UserPromptBuilder WithContent(Object? content) {
    this.contentFactory = c => content;
    return this;
  }

  /// <summary>
  /// Sets the user prompt content using a factory method.
  /// </summary>
  public UserPromptBuilder WithContent(Func<Object?> contentFactory) {
    this.contentFactory = contentFactory is not null ? c => contentFactory() : null;
    return this;
  }

  /// <summary>
  /// Sets the user prompt content using a factory method.
  /// </summary>
  public UserPromptBuilder WithContent(Func<UserPromptControl, Object?> contentFactory) {
    this.contentFactory = contentFactory;
    return this;
  }

  /// <summary>
  /// Sets the string that is shown in clipboard text for the main content area.
  /// </summary>
  /// <param name="text">A string that is shown in clipboard text.</param>
  public UserPromptBuilder WithContentClipboardText(String? text) {
    this.ContentClipboardText = text;
    return this;
  }

  /// <summary>
  /// Sets the <see cref="MessageBoxResult"/> that is returned if the prompt is triggered by the
  /// user pressing ENTER.
  /// </summary>
  /// <param name="result">A <see cref="MessageBoxResult"/> containing the default button result.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  /// <remarks>
  /// Passing <c>null</c> for <paramref name="result"/> erases the effective
  /// value set using either <c>WithDefaultResult()</c> or <c>WithStandardButtons()</c>.
  /// </remarks>
  public UserPromptBuilder WithDefaultResult(MessageBoxResult? result) {
    this.DefaultResult = result;
    return this;
  }

  /// <summary>
  /// Sets header content for expanded information using three string elements.
  /// </summary>
  /// <param name="collapsedHeaderText">The collapsed header text.</param>
  /// <param name="expandedHeaderText">The expanded header text.</param>
  /// <param name="expandedContent">The expanded content.</param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithExpandedInformation(String? collapsedHeaderText, String? expandedHeaderText, Object? expandedContent) {
    return this
      .WithExpandedInformationHeaderText(collapsedHeaderText, expandedHeaderText)
      .WithExpandedInformationContent(expandedContent);
  }

  /// <summary>
  /// Sets the content for expanded information.
  /// </summary>
  /// <param name="content">The content to set.</param>
  public UserPromptBuilder WithExpandedInformationContent(Object? content) {
    this.expandedInformationContentFactory = c => content;
    return this;
  }

  /// <summary>
  /// Sets the content for expanded information using a factory method.
  /// </summary>
  public UserPromptBuilder WithExpandedInformationContent(Func<Object?> contentFactory) {
    this.expandedInformationContentFactory = contentFactory is not null ? c => contentFactory() : null;
    return this;
  }

  /// <summary>
  /// Sets the content for expanded information using a factory method.
  /// </summary>
  public UserPromptBuilder WithExpandedInformationContent(Func<UserPromptControl, Object?> contentFactory) {
    this.expandedInformationContentFactory = contentFactory;
    return this;
  }

  /// <summary>
  /// Sets the string that is shown in clipboard text for the expanded information content.
  /// </summary>
  /// <param name="text">A string that is shown in clipboard text.</param>
  public UserPromptBuilder WithExpandedInformationContentClipboardText(String? text) {
    this.ExpandedInformationContentClipboardText = text;
    return this;
  }

  /// <summary>
  /// Sets the content template for expanded information.
  /// </summary>
  /// <param name="contentTemplate">The content template to set for expanded information.</param>
  public UserPromptBuilder WithExpandedInformationContentTemplate(IDataTemplate contentTemplate) {
    this.ExpandedInformationContentTemplate = contentTemplate;
    return this;
  }

  /// <summary>
  /// Sets the header text using a single string.
  /// </summary>
  /// <param name="headerText">The header text for both collapsed and expanded modes.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithExpandedInformationHeaderText(String? headerText) {
    this.ExpandedInformationCollapsedHeaderText = headerText;
    this.ExpandedInformationExpandedHeaderText = headerText;
    return this;
  }

  /// <summary>
  /// Sets the header text for using two strings.
  /// </summary>
  /// <param name="collapsedHeaderText">The header text for collapsed mode.</param>
  /// <param name="expandedHeaderText">The header text for expanded mode.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithExpandedInformationHeaderText(String? collapsedHeaderText, String? expandedHeaderText) {
    this.ExpandedInformationCollapsedHeaderText = collapsedHeaderText;
    this.ExpandedInformationExpandedHeaderText = expandedHeaderText;
    return this;
  }

  /// <summary>
  /// Requests the prompt behave as a dialog or overlay based on the availability of the host
  /// application.
  /// </summary>
  /// <param name="displayMode">
  /// A value that indicates the display mode to favor, or <c>null</c> to use default behavior.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithDisplayMode(UserPromptDisplayMode? displayMode) {
    this.RequestedDisplayMode = displayMode;
    return this;
  }

  /// <summary>
  /// Sets the custom <see cref="ControlTheme"/> to apply to the buttons.
  /// </summary>
  /// <param name="buttonTheme">The ControlTheme to apply.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithButtonTheme(ControlTheme buttonTheme) {
    this.ButtonTheme = buttonTheme;
    return this;
  }

  /// <summary>
  /// Sets the classes to assign to <see cref="UserPromptControl.DefaultButtonClasses"/>.
  /// </summary>
  /// <param name="classes">The classes to assign.</param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithDefaultButtonClasses(String classes) {
    this.DefaultButtonClasses = classes;
    return this;
  }

  /// <summary>
  /// Requests custom <see cref="ChromedDecorations"/> be applied to a user prompt dialog.
  /// </summary>
  /// <param name="chromedDecorations">
  /// A <see cref="ChromedDecorations"/> that represents the custom decorations requested; or <c>null</c> to use default
  /// behavior which is typically <see cref="DefaultDialogChromedDecorations"/>.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  /// <remarks><see cref="DefaultDialogChromedDecorations"/> defaults to <see cref="ChromedDecorations.TitleBarOnlyPreferred"/>.</remarks>
  public UserPromptBuilder WithDialogChromedDecorations(ChromedDecorations? chromedDecorations) {
    this.DialogChromedDecorations = chromedDecorations;
    return this;
  }

  /// <summary>
  /// Sets how the overlay title, if displayed, is presented.
  /// </summary>
  /// <param name="overlayTitleMode">
  /// A value that indicate how the overlay title is shown, or <c>null</c> to use default behavior.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithOverlayTitleMode(UserPromptOverlayTitleMode? overlayTitleMode) {
    this.OverlayTitleMode = overlayTitleMode;
    return this;
  }

  /// <summary>
  /// Sets the header background.
  /// </summary>
  /// <param name="brush">The header background.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHeaderBackground(IBrush? brush) {
    this.HeaderBackground = brush;
    return this;
  }

  /// <summary>
  /// Sets the header background using a color.
  /// </summary>
  /// <param name="color">The header background.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHeaderBackground(Color? color) {
    var brush = color is null ? null : new SolidColorBrush(color.Value);
    return this.WithHeaderBackground((IBrush?)brush);
  }

  /// <summary>
  /// Sets the header border brush.
  /// </summary>
  /// <param name="brush">The header border brush to use.</param>
  public UserPromptBuilder WithHeaderBorderBrush(IBrush? brush) {
    this.HeaderBorderBrush = brush;
    return this;
  }

  /// <summary>
  /// Sets the header border brush using a color.
  /// </summary>
  /// <param name="color">The header border brush to use.</param>
  public UserPromptBuilder WithHeaderBorderBrush(Color? color) {
    var brush = color is null ? null : new SolidColorBrush(color.Value);
    return this.WithHeaderBorderBrush((IBrush?)brush);
  }

  /// <summary>
  /// Sets the header border thickness.
  /// </summary>
  /// <param name="thickness">The header border thickness to use.</param>
  public UserPromptBuilder WithHeaderBorderThickness(Thickness? thickness) {
    this.HeaderBorderThickness = thickness;
    return this;
  }

  /// <summary>
  /// Sets the header text to display as clipboard text.
  /// </summary>
  /// <param name="text">A string that is shown in clipboard text.</param>
  public UserPromptBuilder WithHeaderClipboardText(String? text) {
    this.HeaderClipboardText = text;
    return this;
  }

  /// <summary>
  /// Sets the header content.
  /// </summary>
  /// <param name="content">The header content.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHeaderContent(Object? content) {
    this.headerContentFactory = c => content;
    return this;
  }

  /// <summary>
  /// Sets the header content using a factory method.
  /// </summary>
  public UserPromptBuilder WithHeaderContent(Func<Object?> contentFactory) {
    this.headerContentFactory = contentFactory is not null ? c => contentFactory() : null;
    return this;
  }

  /// <summary>
  /// Sets the header content using a factory method.
  /// </summary>
  public UserPromptBuilder WithHeaderContent(Func<UserPromptControl, Object?> contentFactory) {
    this.headerContentFactory = contentFactory;
    return this;
  }

  /// <summary>
  /// Sets the header font size.
  /// </summary>
  /// <param name="fontSize">The header font size.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHeaderFontSize(Double? fontSize) {
    this.HeaderFontSize = fontSize;
    return this;
  }

  /// <summary>
  /// Sets the header foreground.
  /// </summary>
  /// <param name="brush">The header text color.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHeaderForeground(IBrush? brush) {
    this.HeaderForeground = brush;
    return this;
  }

  /// <summary>
  /// Sets the header text color.
  /// </summary>
  /// <param name="color">The header text color.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHeaderForeground(Color? color) {
    var brush = color is null ? null : new SolidColorBrush(color.Value);
    return this.WithHeaderForeground((IBrush?)brush);
  }

  /// <summary>
  /// Sets the header content template.
  /// </summary>
  public UserPromptBuilder WithHeaderTemplate(IDataTemplate contentTemplate) {
    this.HeaderTemplate = contentTemplate;
    return this;
  }

  /// <summary>
  /// Invokes the specified action delegate when the Help button triggered.
  /// </summary>
  /// <param name="helpAction">
  /// An <see cref="Action"/> delegate that is invoked when the Help button is triggered or <c>
  /// null</c> to
  /// remove any previous registration.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithHelpCommand(Action? helpAction) {
    if (helpAction is null) {
      this.HelpCommand = null;
    }
    else {
      // This overload always clears any earlier command parameter.
      this.HelpCommand = new DelegateCommand<Object?>(c => helpAction());
    }
    this.HelpCommandParameter = null;
    return this;
  }

  /// <summary>
  /// Sets a Command to invoke when the Help button is triggered.
  /// </summary>
  /// <param name="helpCommand">
  /// An <see cref="ICommand"/> that is invoked when the Help button is triggered or
  /// <c>null</c> to remove any previous registration.
  /// </param>
  /// <param name="helpCommandParameter">The parameter to pass to the <see cref="HelpCommand"/>.</param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithHelpCommand(ICommand? helpCommand, Object? helpCommandParameter = null) {
    this.HelpCommand = helpCommand;
    this.HelpCommandParameter = helpCommandParameter;
    return this;
  }

  /// <summary>
  /// Sets the horizontal content alignment.
  /// </summary>
  /// <param name="alignment">The HorizontalAlignment.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithHorizontalContentAlignment(HorizontalAlignment? alignment) {
    this.HorizontalContentAlignment = alignment;
    return this;
  }

  /// <summary>
  /// Sets whether the check box is initially checked.
  /// </summary>
  /// <param name="isChecked">Whether the built instance has a check box that is checked or unchecked.</param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  public UserPromptBuilder WithIsChecked(Boolean? isChecked) {
    this.IsChecked = isChecked;
    return this;
  }

  /// <summary>
  /// Synchronizes the check box value of the built instance with the specified getter and setter.
  /// </summary>
  /// <param name="getter">A callback that returns whether check box is checked.</param>
  /// <param name="setter">A callback that accepts whether the built instance has a check box that is checked or unchecked when closed.</param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  /// <exception cref="ArgumentNullException"><paramref name="getter"/> or <paramref name="setter"/> is <c>null</c>.</exception>
  public UserPromptBuilder WithIsChecked(Func<Boolean> getter, Action<Boolean> setter) {
    if (getter is null)
      throw new ArgumentNullException(nameof(getter));
    if (setter is null)
      throw new ArgumentNullException(nameof(setter));

    // The getter runs at build time and the setter runs after the prompt closes, so the check box
    // state flows both ways.
    _ = this.AfterInitialize(c => this.Instance.IsChecked = getter());
    _ = this.AfterShow((c, e) => setter(this.Instance.IsChecked));

    return this;
  }

  /// <summary>
  /// Sets the value for <see cref="UserPromptControl.IsExpanded"/>.
  /// </summary>
  /// <param name="isExpanded">
  /// <c>true</c> to set the prompt to automatically expand; otherwise, <c>false</c> to always present
  /// the expander to the user; or <c>null</c> to use default behavior.
  /// </param>
  /// <returns>
  /// A <see cref="UserPromptBuilder"/> instance configured based on values in the fluent-syntax
  /// chain.
  /// </returns>
  /// <remarks>
  /// <para>This value is only referenced if the <see cref="UserPromptControl.ExpandedInformationContent"/>
  /// property is set.</para>
  /// </remarks>
  public UserPromptBuilder WithIsExpanded(Boolean? isExpanded) {
    this.IsExpanded = isExpanded;
    return this;
  }

  /// <summary>
  /// Sets the string that is shown in clipboard text for the footer content.
  /// </summary>
  /// <param name="text">A string that is shown in clipboard text.</param>
  public UserPromptBuilder WithFooterClipboardText(String? text) {
    this.FooterClipboardText = text;
    return this;
  }

  /// <summary>
  /// Sets the user prompt footer content.
  /// </summary>
  /// <param name="content">The content to set.</param>
  public UserPromptBuilder WithFooterContent(Object? content) {
    this.footerFactory = c => content;
    return this;
  }

  /// <summary>
  /// Sets the user prompt footer content using a factory method.
  /// </summary>
  public UserPromptBuilder WithFooterContent(Func<Object?> contentFactory) {
    this.footerFactory = contentFactory is not null ? c => contentFactory() : null;
    return this;
  }

  /// <summary>
  /// Sets the user prompt footer content using a factory method.
  /// </summary>
  public UserPromptBuilder WithFooterContent(Func<UserPromptControl, Object?> contentFactory) {
    this.footerFactory = contentFactory;
    return this;
  }

  /// <summary>
  /// Sets the footer icon.
  /// </summary>
  /// <param name="icon">The icon to assign to the footer.</param>
  /// <param name="template">The template to use to present the icon or <c>null</c> to use the default from <see cref="UserPromptControl.FooterIconTemplateProperty"/>.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithFooterIcon(Object? icon, IDataTemplate? template = null) {
    this.FooterIcon = icon;
    this.FooterIconTemplate = template;
    return this;
  }

  /// <summary>
  /// Sets the footer image.
  /// </summary>
  /// <param name="image">The image to display in the footer area.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  [Browsable(false)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Obsolete($"Use '{nameof(WithFooterIcon)}' instead.")]
  public UserPromptBuilder WithFooterImage(IImage? image) {
    this.FooterIcon = image;
    return this;
  }

  /// <summary>
  /// Sets the footer content template.
  /// </summary>
  public UserPromptBuilder WithFooterTemplate(IDataTemplate contentTemplate) {
    this.FooterTemplate = contentTemplate;
    return this;
  }

  /// <summary>
  /// Sets the owner.
  /// </summary>
  /// <param name="owner">The owner to use to display the modal window.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithOwner(TopLevel owner) {
    this.Owner = owner;
    return this;
  }

  /// <summary>
  /// Sets the horizontal and vertical scroll bar visibility.
  /// </summary>
  /// <param name="visibility">The scroll bar visibility.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? visibility) {
    this.HorizontalScrollBarVisibility = visibility;
    this.VerticalScrollBarVisibility = visibility;
    return this;
  }

  /// <summary>
  /// Sets the horizontal and vertical scroll bar visibility.
  /// </summary>
  /// <param name="horizontal">The horizontal scroll bar visibility.</param>
  /// <param name="vertical">The vertical scroll bar visibility.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithScrollBarVisibility(ScrollBarVisibility? horizontal, ScrollBarVisibility? vertical) {
    this.HorizontalScrollBarVisibility = horizontal;
    this.VerticalScrollBarVisibility = vertical;
    return this;
  }

  /// <summary>
  /// Sets standard buttons to display.
  /// </summary>
  /// <param name="standardButtons">One or more <see cref="MessageBoxButtons"/> values to display as buttons.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithStandardButtons(MessageBoxButtons? standardButtons) {
    this.StandardButtons = standardButtons;
    return this;
  }

  /// <summary>
  /// Sets the type of the status icon that can be presented to the user.
  /// </summary>
  /// <param name="icon">The type of the status icon that can be presented to the user.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithStatusIcon(MessageBoxImage? icon) {
    this.StandardStatusIcon = icon;
    return this;
  }

  /// <summary>
  /// Sets the status icon.
  /// </summary>
  /// <param name="icon">The icon to present as content.</param>
  /// <param name="template">The template to use to present the icon or <c>null</c> to use the default from <see cref="UserPromptControl.StatusIconTemplateProperty"/>.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithStatusIcon(Object? icon, IDataTemplate? template = null) {
    this.StatusIcon = icon;
    this.StatusIconTemplate = template;
    return this;
  }

  /// <summary>
  /// Sets the type of the status icon that can be presented to the user.
  /// </summary>
  /// <param name="image">The type of the status icon that can be presented to the user.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  [Browsable(false)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Obsolete($"Use '{nameof(WithStatusIcon)}' instead.")]
  public UserPromptBuilder WithStatusImage(MessageBoxImage? image) {
    this.StandardStatusIcon = image;
    return this;
  }

  /// <summary>
  /// Sets the status image.
  /// </summary>
  /// <param name="image">The image to present as content.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  [Browsable(false)]
  [EditorBrowsable(EditorBrowsableState.Never)]
  [Obsolete($"Use '{nameof(WithStatusIcon)}' instead.")]
  public UserPromptBuilder WithStatusImage(IImage? image) {
    this.StatusIcon = image;
    return this;
  }

  /// <summary>
  /// Sets the tag.
  /// </summary>
  /// <param name="tag">The optional tag to associate with the invocation that has no semantic impact.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithTag(Object? tag) {
    this.Tag = tag;
    return this;
  }

  /// <summary>
  /// Sets the title.
  /// </summary>
  /// <param name="title">The title.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithTitle(String? title) {
    this.Title = title;
    return this;
  }

  /// <summary>
  /// Sets the vertical content alignment.
  /// </summary>
  /// <param name="alignment">The VerticalAlignment.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithVerticalContentAlignment(VerticalAlignment? alignment) {
    this.VerticalContentAlignment = alignment;
    return this;
  }

  /// <summary>
  /// Sets the window startup location.
  /// </summary>
  /// <param name="startupLocation">The window startup location.</param>
  /// <returns>A <see cref="UserPromptBuilder" /> instance configured based on values in the fluent-syntax chain.</returns>
  public UserPromptBuilder WithWindowStartupLocation(WindowStartupLocation? startupLocation) {
    this.WindowStartupLocation = startupLocation;
    return this;
  }

  #endregion

  #region Methods

  #region Private

  /// <summary>
  /// Builds the instance.
  /// </summary>
  /// <exception cref="InvalidOperationException">
  /// The same builder cannot be used to create more than one instance.
  /// </exception>
  private void BuildCore() {
    // A builder produces exactly one control. Instance is set before any callback runs, so a
    // second build or show always throws.
    if (this.Instance is not null)
      throw new InvalidOperationException("The same builder cannot be used to create more than one instance, and an instance has already been built.");

    using var loggerScope = logger?.BeginScope();

    var c = this.Instance = new UserPromptControl();

    // AfterInitialize callbacks run before any builder values are copied, so builder settings
    // override whatever the callbacks set on the control.
    this.afterInitializeCallbacks(this);

    // Add whole-value settings
    if (this.ButtonItemsClipboardText is not null)
      c.ButtonItemsClipboardText = this.ButtonItemsClipboardText;
    if (this.ButtonItemsHorizontalAlignment is not null)
      c.ButtonItemsHorizontalAlignment = this.ButtonItemsHorizontalAlignment.Value;
    if (this.ContentClipboardText is not null)
      c.ContentClipboardText = this.ContentClipboardText;
    if (this.HorizontalContentAlignment is not null)
      c.HorizontalContentAlignment = this.HorizontalContentAlignment.Value;
    if (this.HorizontalScrollBarVisibility is not null)
      c.HorizontalScrollBarVisibility = this.HorizontalScrollBarVisibility.Value;
    if (this.StandardButtons is not null)
      c.StandardButtons = this.StandardButtons.Value;
    if (this.VerticalContentAlignment is not null)
      c.VerticalContentAlignment = this.VerticalContentAlignment.Value;
    if (this.VerticalScrollBarVisibility is not null)
      c.VerticalScrollBarVisibility = this.VerticalScrollBarVisibility.Value;
    if (this.ButtonTheme is not null)
      c.ButtonTheme = this.ButtonTheme;
    if (this.DefaultButtonClasses is not null)
      c.DefaultButtonClasses = this.DefaultButtonClasses;
    if (this.StandardStatusIcon is not null)
      c.StandardStatusIcon = this.StandardStatusIcon.Value;
    if (this.StatusIcon is not null)
      c.StatusIcon = this.StatusIcon;
    if (this.StatusIconTemplate is not null)
      c.StatusIconTemplate = this.StatusIconTemplate;
    if (this.HelpCommand is not null) {
      c.HelpCommand = this.HelpCommand;
      if (this.HelpCommandParameter is not null)
        c.HelpCommandParameter = this.HelpCommandParameter;
    }

    // Initialize content
    var autoSize = this.AutoSize;
    // Content set by an AfterInitialize callback takes precedence over the content factory. The
    // factory is only required when the content is still null.
    if (c.Content is null) {
      Object? content = this.contentFactory?.Invoke(c) ?? throw new InvalidOperationException("No content configured.");
      // Plain string content turns on auto-size unless AutoSize was set explicitly.
      if (content is String)
        autoSize ??= true;
      c.Content = content;
    }

    if (autoSize == true)
      c.AttachedToVisualTree += this.ControlOnAttachedToVisualTree;
    else if (this.WindowStartupLocation is not null)
      this.AfterInitializeWindow(this.InitializeWindow);

    // Initialize header content
    Object? headerContent = GetContentForValue(this.headerContentFactory?.Invoke(c));
    if (headerContent is not null)
      c.Header = headerContent;
    if (this.HeaderClipboardText is not null)
      c.HeaderClipboardText = this.HeaderClipboardText;
    if (this.HeaderBackground is not null)
      c.HeaderBackground = this.HeaderBackground;
    if (this.HeaderBorderBrush is not null)
      c.HeaderBorderBrush = this.HeaderBorderBrush;
    if (this.HeaderBorderThickness is not null)
      c.HeaderBorderThickness = this.HeaderBorderThickness.Value;
    if (this.HeaderFontSize is not null)
      c.HeaderFontSize = this.HeaderFontSize.Value;
    if (this.HeaderForeground is not null)
      c.HeaderForeground = this.HeaderForeground;
    if (this.HeaderTemplate is not null)
      c.HeaderTemplate = this.HeaderTemplate;

    // Initialize buttons
    var buttons = this.buttonFactories.Select(factory => factory?.Invoke()).OfType<Button>().ToList();
    // An explicit CloseResult overrides the IsCancel flags of every button. Otherwise the first
    // cancel button decides the close result.
    if (this.CloseResult is not null) {
      foreach (var item in buttons)
        item.IsCancel = UserPromptControl.GetButtonResult(item) == this.CloseResult.Value;
      c.CloseResult = this.CloseResult.Value;
    }
    else {
      var cancelButton = buttons.FirstOrDefault(button => button.IsCancel);
      if (cancelButton is not null)
        c.CloseResult = UserPromptControl.GetButtonResult(cancelButton);
    }

    // A button already marked IsDefault beats DefaultResult; only when no button is default are
    // the flags set from DefaultResult.
    var defaultButton = buttons.FirstOrDefault(button => button.IsDefault);
    if (defaultButton is not null)
      c.DefaultResult = UserPromptControl.GetButtonResult(defaultButton);
    else if (this.DefaultResult is not null) {
      foreach (var item in buttons)
        item.IsDefault = UserPromptControl.GetButtonResult(item) == this.DefaultResult.Value;
      c.DefaultResult = this.DefaultResult.Value;
    }

    //
    // Synthesize a help button when needed
    //

    if (this.HelpCommand is not null) {
      // The Help standard button is always requested. A custom Help button is added only when
      // other custom buttons exist and none of them returns Help.
      c.StandardButtons |= MessageBoxButtons.Help;
      var helpButton = buttons.FirstOrDefault(button => UserPromptControl.GetButtonResult(button) == MessageBoxResult.Help);
      if (helpButton is null && buttons.Any()) {
        helpButton = UserPromptButtonBuilder.Configure()
          .WithResult(MessageBoxResult.Help)
          .WithCommand(this.HelpCommand, this.HelpCommandParameter)
          .Build(this);
        buttons.Add(helpButton);
      }
    }

    // Copy buttons over to the control
    if (buttons.Any())
      c.ButtonItems = buttons;

    // Initialize check box
    Object? checkBoxContent = GetContentForValue(this.CheckBoxContentFactory?.Invoke(c), true);
    if (checkBoxContent is not null)
      c.CheckBoxContent = checkBoxContent;
    if (this.CheckBoxContentClipboardText is not null)
      c.CheckBoxContentClipboardText = this.CheckBoxContentClipboardText;
    if (this.CheckBoxContentTemplate is not null)
      c.CheckBoxContentTemplate = this.CheckBoxContentTemplate;
    if (this.IsChecked is not null)
      c.IsChecked = this.IsChecked.Value;

    // Initialize expanded information
    Object? expandedInformationContent = GetContentForValue(this.expandedInformationContentFactory?.Invoke(c));
    if (expandedInformationContent is not null)
      c.ExpandedInformationContent = expandedInformationContent;
    if (this.ExpandedInformationCollapsedHeaderText is not null)
      c.ExpandedInformationCollapsedHeaderText = this.ExpandedInformationCollapsedHeaderText;
    if (this.ExpandedInformationExpandedHeaderText is not null)
      c.ExpandedInformationExpandedHeaderText = this.ExpandedInformationExpandedHeaderText;
    if (this.ExpandedInformationContentClipboardText is not null)
      c.ExpandedInformationContentClipboardText = this.ExpandedInformationContentClipboardText;
    if (this.ExpandedInformationContentTemplate is not null)
      c.ExpandedInformationContentTemplate = this.ExpandedInformationContentTemplate;
    if (this.IsExpanded is not null)
      c.IsExpanded = this.IsExpanded.Value;

    //
    // Footer
    //

    Object? footer = GetContentForValue(this.footerFactory?.Invoke(c));
    if (footer is not null)
      c.Footer = footer;
    if (this.FooterClipboardText is not null)
      c.FooterClipboardText = this.FooterClipboardText;
    if (this.FooterTemplate is not null)
      c.FooterTemplate = this.FooterTemplate;
    if (this.FooterIcon is not null)
      c.FooterIcon = this.FooterIcon;
    if (this.FooterIconTemplate is not null)
      c.FooterIconTemplate = this.FooterIconTemplate;

    // Attach events
    if (this.triggerShowResponding)
      c.Responding += this.ControlOnResponding;

    this.afterBuildCallbacks(this);
  }

  /// <summary>
  /// Gets the best content object for a value.
  /// </summary>
  /// <param name="value">The value.</param>
  /// <returns>A content object.</returns>
  private static Object? GetContentForValue(Object? value, Boolean preferAccessText = false) {
    // Only the check box path converts strings; every other value, including null, passes through
    // unchanged.
    return value switch {
      null => value,
      String s when preferAccessText => new AccessText() { Text = s },
      String => value,
      _ => value,
    };
  }

  /// <summary>
  /// Gets the string representation of the enumerated value.
  /// </summary>
  /// <param name="messageBoxImage">The <see cref="MessageBoxImage"/> to convert.</param>
  /// <returns>The string representation of the enumerated value.</returns>
  private static String? GetEnglishServerImageName(MessageBoxImage? messageBoxImage) {
    if (messageBoxImage is null)
      return null;

    // Any value outside the listed cases falls back to the None name. An empty localized string
    // yields null so that title resolution can move on.
    var result = messageBoxImage switch {
      MessageBoxImage.Error => SR.GetString(SRName.UserPromptControl_ServerImageName_Error),
      MessageBoxImage.Information => SR.GetString(SRName.UserPromptControl_ServerImageName_Information),
      MessageBoxImage.None => SR.GetString(SRName.UserPromptControl_ServerImageName_None),
      MessageBoxImage.Question => SR.GetString(SRName.UserPromptControl_ServerImageName_Question),
      MessageBoxImage.Warning => SR.GetString(SRName.UserPromptControl_ServerImageName_Warning),
      _ => SR.GetString(SRName.UserPromptControl_ServerImageName_None),
    };
    if (!String.IsNullOrEmpty(result))
      return result;
    return null;
  }

  #endregion

  #region Internal

  /// <summary>
  /// Resolves the title.
  /// </summary>
  /// <param name="explicitTitle">The explicit title to use.</param>
  /// <param name="standardImage">The standard status image used to find a title.</param>
  /// <returns></returns>
  internal static String? ResolveTitle(String? explicitTitle, MessageBoxImage? standardImage) {
    // The title is the first non-empty of: the explicit title, the status icon name,
    // FallbackTitle, then the entry assembly's title metadata.
    var title = explicitTitle;
    if (String.IsNullOrEmpty(title))
      title = UserPromptBuilder.GetEnglishServerImageName(standardImage);
    if (String.IsNullOrEmpty(title))
      title = FallbackTitle;
    if (String.IsNullOrEmpty(title))
      title = System.Reflection.Assembly.GetEntryAssembly()?.GetTitleMetadata();
    return title;
  }

  #endregion

  #region Private

  /// <summary>
  /// Gets the factory method for creating the check box content.
  /// </summary>
  private Func<UserPromptControl, Object?>? CheckBoxContentFactory => this.checkBoxContentFactory;

  /// <summary>
  /// Gets the owner <see cref="TopLevel"/>, falling back to the one resolved from the application lifetime.
  /// </summary>
  /// <returns>The owner <see cref="TopLevel"/>, or <c>null</c> if none can be resolved.</returns>
  private TopLevel? GetOwner() {
    var topLevel = this.Owner;
    if (topLevel is null) {
      var lifetime = global::Avalonia.Application.Current?.ApplicationLifetime;
      if (lifetime is IClassicDesktopStyleApplicationLifetime)
        topLevel = UserPromptWindow.GetDefaultOwner(null);
      else if (lifetime is ISingleViewApplicationLifetime singleViewLifetime)
        topLevel = TopLevel.GetTopLevel(singleViewLifetime.MainView);
    }
    return topLevel;
  }

  /// <summary>
  /// Runs once the control is in the visual tree, so its TopLevel or WindowControl host can be
  /// found and sized.
  /// </summary>
  private void ControlOnAttachedToVisualTree(Object? sender, VisualTreeAttachmentEventArgs e) {
    // An overlay is always centered in its owner, so auto-size is restricted to the owner pass.
    var startupLocation = this.ActualDisplayMode == UserPromptDisplayMode.Overlay
      ? global::Avalonia.Controls.WindowStartupLocation.CenterOwner
      : this.WindowStartupLocation;

    UserPromptWindow? window = null;
    var width = this.ApplyAutoSize(this.Instance, startupLocation, out var autoWindowStartupLocation);

    // Apply startup location and size to the window
    var effectiveStartupLocation = autoWindowStartupLocation ?? startupLocation;
    if (width is not null || effectiveStartupLocation is not null) {
      window = TopLevel.GetTopLevel(this.Instance) as UserPromptWindow;
      if (effectiveStartupLocation is not null && window is not null)
        window.WindowStartupLocation = effectiveStartupLocation.Value;
    }

    if (width is not null) {
      if (window is { CanResize: true }) {
        // The resize is posted to the UI thread queue, so it runs after the current attach and
        // layout work has finished.
        Dispatcher.UIThread.Post(() => {
          switch (window.WindowStartupLocation) {
            case global::Avalonia.Controls.WindowStartupLocation.CenterScreen:
            case global::Avalonia.Controls.WindowStartupLocation.CenterOwner:
              // Keep window centered
              var deltaX = window.Width - width.Value;
              var position = window.Position;
              position = position.WithX(position.X + (Int32)(deltaX / 2).Round(RoundMode.Normal));
              window.Position = position;
              break;
          }
          window.Width = width.Value;
          // Width is now fixed, so SizeToContent drops to height only; otherwise the window could
          // size its width back to the content.
          if (window.SizeToContent == SizeToContent.WidthAndHeight)
            window.SizeToContent = SizeToContent.Height;
        });
        return;
      }

      // An overlay has a WindowControl instead of a window; a non-resizable host falls back to
      // setting the control's own width.
      var windowControl = this.Instance.FindAncestorOfType<WindowControl>();
      if (windowControl is { CanResize: true }) {
        windowControl.Width = width.Value;
        return;
      }
      this.Instance.Width = width.Value;
    }
  }

  /// <summary>
  /// Applies auto size to the instance.
  /// </summary>
  /// <param name="c">The instance.</param>
  /// <param name="e">The window startup location.</param>
  /// <param name="autoWindowStartupLocations">The window startup location resolved by auto size.</param>
  /// <returns>The width to apply.</returns>
  private Double? ApplyAutoSize(UserPromptControl c, WindowStartupLocation? e, out WindowStartupLocation? autoWindowStartupLocations) {
    autoWindowStartupLocations = null;

    // A null location lets both passes run. CenterOwner allows only the owner pass. Any other
    // location allows only the screen pass.
    var isAutoHorizontal = e is null || e == global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
    var isAutoCenterInArea = e is null || e != global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
    if (c is not Layoutable instance || !isAutoHorizontal && !isAutoCenterInArea)
      return null;

    var host = this.GetOwner();
    var window = host as Window;
    // An explicit owner that is not a loaded Window cannot report its screen, so the window
    // actually hosting the control is used instead.
    if (window is null || !window.IsLoaded)
      window = c.FindAncestorOfType<Window>();
    var availableSize = GetScreenWorkingArea(window, out var scale);
    if (availableSize is not null)
      availableSize = new(availableSize.Value.Width / scale.X, availableSize.Value.Height / scale.Y);
    else {
      // Without a known screen, only the owner pass remains possible, and it is forced on whatever
      // startup location was requested.
      isAutoCenterInArea = false;
      isAutoHorizontal = true;
    }

    // Two passes: the first fits the prompt inside the owner's client area and centers it on the
    // owner; the second falls back to the screen working area and centers on screen. A pass is
    // skipped when its area is unknown or the requested startup location rules it out.
    foreach (var autoSizeHorizontalPass in new[] {false, true}) {
      if (autoSizeHorizontalPass == false && (host is null || !isAutoHorizontal))
        continue;
      if (autoSizeHorizontalPass == true && !isAutoCenterInArea)
        continue;

      // The null-forgiving operators rely on the skip conditions above: pass one only runs with a
      // non-null host, and pass two only runs when a working area was found.
      var evaluatedSize = autoSizeHorizontalPass == false ? host!.ClientSize : availableSize!.Value;
      // The minimum never exceeds the area itself; with AutoSizeMinimumWidth 500 and a 400-wide
      // host, the search starts at 400.
      var minimumWidth = Math.Min(this.AutoSizeMinimumWidth, evaluatedSize.Width);
      // The goal is a height of at most 70% of the area; with an 800-high area, the target height
      // is 560.
      var targetSize = evaluatedSize.Height * 0.70;
      var endWidth = evaluatedSize.Width;

      // Candidate widths grow from the minimum through 50%, 62.5%, 75% and 87.5% of the area
      // width. For a 1200-wide area with minimum 500, the widths are 500, 600, 750, 900 and 1050;
      // 50% of 800 (400) would be dropped because it is below a minimum of 500.
      var widthsToEvaluate = new List<Double>(5) { minimumWidth };
      foreach (var partialWidth in new[] { 0.5, 0.625, 0.75, 0.875 }) {
        var testWidth = endWidth * partialWidth;
        if (testWidth <= minimumWidth || testWidth >= evaluatedSize.Width)
          continue;
        widthsToEvaluate.Add(testWidth);
      }

      var intendedWidth = minimumWidth;
      // The first width whose measured height fits the target wins. If none fits, the last and
      // widest candidate is kept.
      foreach (var width in widthsToEvaluate) {
        intendedWidth = width;
        instance.Measure(new Size(width, Double.PositiveInfinity));
        // An unbounded measured height cannot shrink at a greater width, so the search stops here.
        if (Double.IsPositiveInfinity(instance.DesiredSize.Height))
          break;
        if (instance.DesiredSize.Height <= targetSize)
          break;
      }

      // The owner pass returns only when the final measurement fits inside the owner in both
      // directions; otherwise control falls through to the screen pass.
      if (!autoSizeHorizontalPass && instance.DesiredSize.Width <= evaluatedSize.Width && instance.DesiredSize.Height <= evaluatedSize.Height) {
        autoWindowStartupLocations = global::Avalonia.Controls.WindowStartupLocation.CenterOwner;
        return intendedWidth;
      }

      // The screen pass always returns its width, even when the content still does not fit the
      // target height.
      if (autoSizeHorizontalPass) {
        autoWindowStartupLocations = global::Avalonia.Controls.WindowStartupLocation.CenterScreen;
        return intendedWidth;
      }
    }

    return null;
  }

  /// <summary>
  /// Triggers the builder's configured responding callbacks.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="UserPromptResponseEventArgs"/> instance containing the event data.</param>
  private void ControlOnResponding(Object? sender, UserPromptResponseEventArgs e) {
    this.respondingCallbacks(this, e);
  }

  /// <summary>
  /// Initializes the window.
  /// </summary>
  /// <param name="window">The window.</param>
  private void InitializeWindow(UserPromptWindow window) {
    window.WindowStartupLocation = this.WindowStartupLocation!.Value;
  }

  /// <summary>
  /// Shows the built <see cref="UserPromptControl"/> instance in a dialog.
  /// </summary>
  /// <returns>A <see cref="MessageBoxResult"/> value indicating the prompt closure result.</returns>
  /// <exception cref="InvalidOperationException">
  /// No instance has been built.
  /// </exception>
  private async Task<MessageBoxResult> ShowDialogAsync() {
    var c = this.Instance;
    if (c is null)
      throw new InvalidOperationException();

    var options = new UserPromptWindowOptions {
      Title = this.Title,
      Owner = this.Owner as Window,
      InitializeAction = this.afterInitializeWindowCallbacks,
      CanResize = this.CanResize,
      ChromedDecorations = this.DialogChromedDecorations
    };

    return await UserPromptWindow.ShowDialog(c, options);
  }

  /// <summary>
  /// Shows the built <see cref="UserPromptControl"/> instance in an overlay.
  /// </summary>
  /// <returns>A <see cref="MessageBoxResult"/> value indicating the prompt closure result.</returns>
  /// <exception cref="InvalidOperationException">
  /// No instance has been built, or the owner cannot be resolved.
  /// </exception>
  private async Task<MessageBoxResult> ShowOverlayAsync() {
    var c = this.Instance;
    if (c is null)
      throw new InvalidOperationException();

    var topLevel = this
                     .GetOwner()
                   ?? throw new InvalidOperationException("Overlay cannot be shown when TopLevel cannot be resolved.");

    String? title = null;
    var overlayTitleMode = this.OverlayTitleMode ?? defaultOverlayTitleMode;
    switch (overlayTitleMode) {
      case UserPromptOverlayTitleMode.ShowWhenNoHeader:
        title = c.HasHeader ? null : ResolveTitle(this.Title, c.StandardStatusIcon);
        break;
      case UserPromptOverlayTitleMode.AlwaysHide:
        title = null;
        break;
      case UserPromptOverlayTitleMode.AlwaysShow:
        title = ResolveTitle(this.Title, c.StandardStatusIcon);
        if (title is null) {
          // A single space keeps a title area visible in AlwaysShow mode even when no title can be
          // resolved.
          title = " ";
        }
        break;
    }

    var overlayHost = new UserPromptOverlayHost(c, title);

    // The overlay's WindowControl may only exist after its template is applied; if it is not ready
    // yet, the resize setting is applied later.
    if (this.CanResize is not null && !ApplyCanResize())
      overlayHost.TemplateApplied += (s, e) => ApplyCanResize();

    MessageBoxResult? result = null;

    c.Responding += (s, e) => {
      // A cancelled response leaves the overlay open and the result unset.
      if (e.Cancel)
        return;
      // A response that does not parse as a MessageBoxResult becomes the default value, which
      // still ends the wait.
      result = Enum.TryParse<MessageBoxResult>(e.Response?.ToString(), out var response) ? response : default;
      WindowOverlayManager.Hide(topLevel, overlayHost);
    };

    WindowOverlayManager.Show(topLevel, overlayHost);
    // The result is polled every 250 ms on the thread pool until the Responding handler sets it.
    await Task.Run(async () => {
      do {
        await Task.Delay(250);
      } while (result is null);
    });

    // This returns the awaited result. The None fallback only matters if the result were still
    // null here.
    return result ?? MessageBoxResult.None;

    Boolean ApplyCanResize() {
      var windowControl = overlayHost.WindowControlInternal;
      if (windowControl is null)
        return false;
      windowControl.CanResize = this.CanResize!.Value;
      return true;
    }
  }

  #endregion

  #region Win32Helpers

  /// <summary>
  /// Gets the size of the working area for a screen.
  /// </summary>
  /// <param name="window">The window to get the screen for or <c>null</c></param>
  /// <param name="scale">The scale for the screen.</param>
  /// <returns>The screen size or <c>null</c> if the size cannot be determined.</returns>
  private static Size? GetScreenWorkingArea(Window? window, out Point scale) {
    try {
      // A disposed window throws ObjectDisposedException; it is then treated as having no known
      // screen, with a scale of 1.
      var screen = window?.Screens.ScreenFromWindow(window);
      if (screen is not null) {
        var s = screen.Scaling;
        scale = new(s, s);
        return new(screen.WorkingArea.Width, screen.WorkingArea.Height);
      }
    }
    catch (ObjectDisposedException) {
      // Do nothing, no screen size is available
    }

    scale = new(1, 1);
    return null;
  }

  #endregion

  #endregion

  #region Builder Properties

  /// <summary>
  /// Gets a value that indicates how to handle the display mode.
  /// </summary>
  /// <value>
  /// A <see cref="UserPromptDisplayMode"/> that indicates how to handle the display
  /// mode.
  /// </value>
  /// <remarks>
  /// Use <see cref="DefaultDisplayMode"/> to control the default display mode.
  /// The default is <see cref="UserPromptDisplayMode.DialogPreferred"/>.
  /// </remarks>
  public UserPromptDisplayMode? RequestedDisplayMode { get; private set; }

  /// <summary>
  /// Gets a value that indicates how the overlay title, if displayed, is presented.
  /// </summary>
  /// <value>
  /// A <see cref="UserPromptOverlayTitleMode"/> that indicates how the overlay title is shown,
  /// or <c>null</c> to use default behavior.
  /// </value>
  public UserPromptOverlayTitleMode? OverlayTitleMode { get; private set; }

  #endregion

  #region Builder Static Properties

  /// <summary>
  /// Gets and sets the custom decorations to request when a prompt is displayed as a dialog.
  /// </summary>
  /// <value>
  /// A <see cref="ChromedDecorations"/> that represents the custom decorations requested.
  /// </value>
  /// <remarks>The effective default is <see cref="ChromedDecorations.TitleBarOnlyPreferred"/>.</remarks>
  public static ChromedDecorations DefaultDialogChromedDecorations { get => defaultDialogChromedDecorations; set => defaultDialogChromedDecorations = value; }

  /// <summary>
  /// Gets or sets the default display mode.
  /// </summary>
  /// <value>
  /// A <see cref="UserPromptDisplayMode"/> that indicates the default display mode.
  /// </value>
  /// <remarks>The effective default is <see cref="UserPromptDisplayMode.DialogPreferred"/>.</remarks>
  public static UserPromptDisplayMode DefaultDisplayMode { get => defaultDisplayMode; set => defaultDisplayMode = value; }

  /// <summary>
  /// Gets or sets the default indicating how the overlay title, if displayed, is presented.
  /// </summary>
  /// <value>
  /// A <see cref="UserPromptOverlayTitleMode"/> that indicates the default way the overlay title is shown.
  /// The effective default is <see cref="UserPromptOverlayTitleMode.ShowWhenNoHeader"/>.
  /// </value>
  public static UserPromptOverlayTitleMode DefaultOverlayTitleMode { get => defaultOverlayTitleMode; set => defaultOverlayTitleMode = value; }

  #endregion

  #region Static Methods

  /// <summary>
  /// Registers the specified action to call immediately after the builder is initially configured.
  /// </summary>
  /// <param name="callback">The call back.</param>
  /// <returns></returns>
  public static void RegisterGlobalConfigureCallback(Action<UserPromptBuilder> callback) {
    // This static callback list is shared by every builder created afterwards.
    globalConfigureCallbacks += callback;
  }

  #endregion

  #region Constructors and Factory Methods

  /// <summary>
  /// Initializes a new instance of the <see cref="UserPromptBuilder"/> class.
  /// </summary>
  private UserPromptBuilder() {
  }

  /// <summary>
  /// Configures a new <see cref="UserPromptBuilder"/> instance.
  /// </summary>
  /// <returns>A <see cref="UserPromptBuilder"/> instance.</returns>
  public static UserPromptBuilder Configure() {
    var builder = new UserPromptBuilder();
    // Global callbacks run on every new builder before the caller's chain, so the caller's
    // settings override them.
    globalConfigureCallbacks(builder);
    return builder;
  }

  #endregion

  #region Shows

  /// <summary>
  /// Builds and shows the prompt using a <see cref="UserPromptControl"/>-specific dialog,
  /// based on the current values of the fluent-syntax chain.
  /// </summary>
  /// <returns>A <see cref="MessageBoxResult"/> value indicating the prompt closure result.</returns>
  /// <exception cref="InvalidOperationException">
  /// The same builder cannot be used to create more than one instance.
  /// </exception>
  public async Task<MessageBoxResult> Show() {
    this.BuildCore();

    var isClassicDesktop = global::Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime;
    // Dialog demands a classic desktop lifetime and otherwise throws. Overlay always uses an
    // overlay. Any other mode uses a dialog exactly when running on a classic desktop.
    var displayMode = this.RequestedDisplayMode ?? UserPromptBuilder.DefaultDisplayMode;

    Boolean isDialog;
    if (displayMode == UserPromptDisplayMode.Dialog) {
      if (!isClassicDesktop)
        throw new PlatformNotSupportedException("Dialogs are not supported on this platform. Use DialogPreferred to fallback to overlays when dialogs are not supported.");
      isDialog = true;
    }
    else if (displayMode == UserPromptDisplayMode.Overlay)
      isDialog = false;
    else
      isDialog = isClassicDesktop;

    var topLevel = this.GetOwner();
    if (isDialog) {
      // Stay in overlay mode when a prompt overlay is already displayed
      if (WindowOverlayManager.TryFind(topLevel, out var overlayManager)
        && overlayManager.Overlays.Any(x => x is UserPromptOverlayHost))
        isDialog = false;
    }
    else if (topLevel is UserPromptWindow) {
      isDialog = isClassicDesktop;
    }

    // ActualDisplayMode is set before the BeforeShow callbacks and before the control attaches,
    // because the attach handler reads it.
    this.ActualDisplayMode = isDialog ? UserPromptDisplayMode.Dialog : UserPromptDisplayMode.Overlay;

    this.beforeShowCallbacks(this);

    MessageBoxResult result;
    if (isDialog)
      result = await this.ShowDialogAsync();
    else
      result = await this.ShowOverlayAsync();

    this.afterShowCallbacks(this, result);
    return result;
  }

  #endregion

  // Provides proper clipboard handling (i.e. __ is converted to _)
  private const String EscapedUnderscore = "<<ESCAPED>>";
}
