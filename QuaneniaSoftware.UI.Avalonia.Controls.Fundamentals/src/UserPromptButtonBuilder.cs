namespace QuaneniaSoftware.UI.Avalonia.Controls;

using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Data;
using global::Avalonia.Styling;
using QuaneniaSoftware.Logging;
using System;
using System.Windows.Input;

/// <summary>
/// Defines options used to create a user prompt button.
/// </summary>
public sealed class UserPromptButtonBuilder {
	// Fields
	private static readonly Logger logger = LoggerFactory.DefaultInstance?.CreateLogger<UserPromptButtonBuilder>();

	private Func<Button> buttonFactory;
	private Func<Button, object> contentFactory;
	private string classes;
	private ICommand command;
	private object commandParameter;
	private string contentClipboardText;
	private bool? isCancel;
	private bool? isDefault;
	private Button instance;
	private MessageBoxResult result;
	private ControlTheme theme;
	private Action<UserPromptButtonBuilder> afterBuildCallback = null;
	private Action<UserPromptButtonBuilder> afterInitializeCallback = null;

	// Prevent instantiation
	private UserPromptButtonBuilder() {
	}

	/// <summary>
	/// Provides initial configuration for a user prompt button.
	/// </summary>
	/// <returns>A <see cref="UserPromptButtonBuilder"/>.</returns>
	public static UserPromptButtonBuilder Configure() => Configure<Button>();

	/// <summary>
	/// Provides initial configuration for a user prompt button.
	/// </summary>
	/// <typeparam name="TButton">The type of button to configure.</typeparam>
	/// <returns>A <see cref="UserPromptButtonBuilder"/>.</returns>
	public static UserPromptButtonBuilder Configure<TButton>() where TButton : Button, new()
		=> new UserPromptButtonBuilder() { buttonFactory = () => new TButton() };

	/// <summary>
	/// Provides initial configuration for a user prompt button.
	/// </summary>
	/// <typeparam name="TButton">The type of button to configure.</typeparam>
	/// <param name="buttonFactory">A factory to create the button.</param>
	/// <returns>A <see cref="UserPromptButtonBuilder"/>.</returns>
	public static UserPromptButtonBuilder Configure<TButton>(Func<TButton> buttonFactory) where TButton : Button
		=> new UserPromptButtonBuilder() { buttonFactory = buttonFactory ?? throw new ArgumentNullException(nameof(buttonFactory)) };

	private Action<UserPromptButtonBuilder> AfterBuildCallback {
		get => this.afterBuildCallback;
		set => this.afterBuildCallback = value;
	}

	private Action<UserPromptButtonBuilder> AfterInitializeCallback {
		get => this.afterInitializeCallback;
		set => this.afterInitializeCallback = value;
	}

	/// <summary>
	/// Gets the classes to apply to the user prompt button.
	/// </summary>
	/// <value>A space-delimited collection of classes.</value>
	public string Classes {
		get => this.classes;
		private set => this.classes = value;
	}

	/// <summary>
	/// Gets the command assigned to the user prompt button.
	/// </summary>
	/// <value>The command for the user prompt button.</value>
	public ICommand Command {
		get => this.command;
		private set => this.command = value;
	}

	/// <summary>
	/// Gets the command parameter to use with the <see cref="Command"/>.
	/// </summary>
	/// <value>A command parameter.</value>
	public object CommandParameter {
		get => this.commandParameter;
		private set => this.commandParameter = value;
	}

	/// <summary>
	/// Gets the text that is copied to the clipboard when the copy-content-to-clipboard button is invoked.
	/// </summary>
	/// <value>The text that is copied to the clipboard for the content.</value>
	/// <remarks>
	/// <para>
	/// By default, this is the same text as is set for user prompt button's content.
	/// </para>
	/// <para>
	/// Consider setting this if the text should be customized to be more friendly.  For example, copying multi-line text
	/// that includes trailing spaces may be easier to paste to simple text editor if the text is clean.
	/// </para>
	/// </remarks>
	public string ContentClipboardText {
		get => this.contentClipboardText;
		private set => this.contentClipboardText = value;
	}

	/// <summary>
	/// Gets a value indicating if the button is a cancel button, meaning that 'Esc' is
	/// equivalent to pressing this button.
	/// </summary>
	/// <value>
	/// Use <see langword="false"/> to explicitly disable this button as a cancel button;
	/// otherwise <see langword="null"/> to use automatically generated values and; otherwise
	/// <see langword="true"/> to make the button an explicit cancel button.
	/// </value>
	public bool? IsCancel {
		get => this.isCancel;
		private set => this.isCancel = value;
	}

	/// <summary>
	/// Gets a value indicating if the button is the default button, meaning that 'Enter' is
	/// equivalent to pressing this button.
	/// </summary>
	/// <value>
	/// Use <see langword="false"/> to explicitly disable this button as a default button;
	/// otherwise <see langword="null"/> to use automatically generated values and; otherwise
	/// <see langword="true"/> to make the button an explicit default button.
	/// </value>
	public bool? IsDefault {
		get => this.isDefault;
		private set => this.isDefault = value;
	}

	/// <summary>
	/// Gets the user prompt button instance.
	/// </summary>
	/// <value>The created user prompt button.</value>
	public Button Instance {
		get => this.instance;
		private set => this.instance = value;
	}

	/// <summary>
	/// Gets the button result.
	/// </summary>
	/// <value>A customized <see cref="MessageBoxResult"/> value.</value>
	public MessageBoxResult Result {
		get => this.result;
		private set => this.result = value;
	}

	/// <summary>
	/// Gets the theme to apply to the user prompt button.
	/// </summary>
	/// <value>The theme for the user prompt button.</value>
	public ControlTheme Theme {
		get => this.theme;
		private set => this.theme = value;
	}

	/// <summary>
	/// Adds a callback that is invoked after the customized button is generated.
	/// </summary>
	/// <param name="callback">A method that is called after the button build, may be <see langword="null"/>.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	/// <remarks>Any values customized in the callback are ignored.</remarks>
	public UserPromptButtonBuilder AfterBuild(Action<UserPromptButtonBuilder> callback) {
		// Delegate.Combine appends to any earlier callbacks, so repeated calls run every callback
		// in order; a null callback leaves the list unchanged.
		this.AfterBuildCallback = (Action<UserPromptButtonBuilder>)Delegate.Combine(this.AfterBuildCallback, callback);
		return this;
	}

	/// <summary>
	/// Adds a callback that is invoked after the button is created but before the configuration
	/// is assigned to the button.
	/// </summary>
	/// <param name="callback">The method that is called after the button is created.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	/// <remarks>Any values customized in the callback are still utilized.</remarks>
	public UserPromptButtonBuilder AfterInitialize(Action<UserPromptButtonBuilder> callback) {
		// Callbacks accumulate the same way; they run before the settings are applied, so builder
		// values they rely on are read afterwards.
		this.AfterInitializeCallback = (Action<UserPromptButtonBuilder>)Delegate.Combine(this.AfterInitializeCallback, callback);
		return this;
	}

	/// <summary>
	/// Creates a user prompt button with the configured options.
	/// </summary>
	/// <param name="parent">The user prompt builder that owns the button.</param>
	/// <returns>The created user prompt button.</returns>
	/// <exception cref="System.ArgumentNullException"><paramref name="parent"/> is <see langword="null"/>.</exception>
	public Button Build(UserPromptBuilder parent) {
		// The logger may be null when no default logger factory exists, so the scope is optional.
		using (var methodLogger = logger?.BeginScope()) {
			if (parent == null)
				throw new ArgumentNullException(nameof(parent));

			// A new button is created on every call and replaces Instance, so building twice
			// yields two separate buttons from the same settings.
			this.Instance = buttonFactory();

			// Invoke the initialization callback before the configuration is applied
			this.AfterInitializeCallback?.Invoke(this);

			// This runs after AfterInitialize, so the factory receives the button with any changes
			// the callback made.
			var content = this.contentFactory?.Invoke(this.Instance);
			var clipboardText = this.ContentClipboardText;
			var useTemplatePriority = false;
			var isClipboardTextGenerated = false;

			// Use the default text for the result when no content is defined
			if (content == null && this.Instance.Content == null) {
				useTemplatePriority = true;
				content = UserPromptExtensions.ToUIButtonText(this.Result);
			}

			// String content is wrapped in AccessText so an underscore marks the access key, which
			// is why the clipboard text below has its underscores removed.
			if (content is string s) {
				content = new AccessText() { Text = s };

				// A null ContentClipboardText means the text is derived from the string content;
				// any explicit value, including an empty string, is kept as given.
				if (clipboardText == null) {
					isClipboardTextGenerated = true;

					// A double underscore is an escaped literal underscore in access-key text, so
					// it is parked under a marker first; otherwise the next Replace would strip
					// both characters. For example, "Save__As _Now" becomes "Save_As Now".
					var generatedText = s.Replace("__", "<<ESCAPED>>")
						// Remove unescaped underscores
						.Replace("_", string.Empty)
						// Restore intentionally escaped underscores
						.Replace("<<ESCAPED>>", "_");
					clipboardText = generatedText;
				}
			}

			if (content != null) {
				// Generated default text is set at Style priority so a style or template can still
				// replace it, while content the caller supplied is set locally and wins over
				// styles.
				if (useTemplatePriority)
					SetValue(ContentControl.ContentProperty, content);
				else
					this.Instance.Content = content;
			}

			if (clipboardText != null) {
				// Only clipboard text derived from a string is set at Style priority; text passed
				// to WithContentClipboardText is attached directly so styles cannot override it.
				if (isClipboardTextGenerated)
					SetValue(UserPromptControl.ButtonClipboardTextProperty, clipboardText);
				else
					UserPromptControl.SetButtonClipboardText(Instance, clipboardText);
			}

			// Null leaves the button's own IsCancel value alone; only an explicit true or false is
			// assigned.
			if (this.IsCancel != null)
				Instance.IsCancel = this.IsCancel.Value;

			if (this.IsDefault != null)
				Instance.IsDefault = this.IsDefault.Value;

			if (Command != null) {
				this.Instance.Command = Command;
				// A null parameter is never assigned, so a parameter already on the button is kept
				// rather than cleared.
				if (CommandParameter != null)
					this.Instance.CommandParameter = CommandParameter;
			}

			// A class derived from the result is always added, for example "buttonresult-yes" for
			// Yes, so styles can target each result regardless of the caller's classes.
			this.Instance.Classes.Add("buttonresult-" + Result.ToString().ToLowerInvariant());

			// Repeated spaces yield empty entries, which are dropped; a null or blank string adds
			// no classes.
			if (!string.IsNullOrWhiteSpace(Classes)) {
				// Add user-requested classes
				Instance.Classes.AddRange(Classes.Split(' ', StringSplitOptions.RemoveEmptyEntries));
			}
			if (Theme != null)
				this.Instance.Theme = Theme;

			// The result is attached last among the settings so the AfterBuild callback sees a
			// fully configured button.
			UserPromptControl.SetButtonResult(Instance, Result);

			// AfterBuild runs after every setting is applied, so changes it makes to this
			// builder's values do not affect the returned button.
			this.AfterBuildCallback?.Invoke(this);

			return this.Instance;
		}

		void SetValue(AvaloniaProperty property, object value) =>
			this.Instance.SetValue(property, value, BindingPriority.Style);
	}

	/// <summary>
	/// Assigns a user prompt button as a cancel button so that 'Esc' is equivalent to
	/// pressing this button.
	/// </summary>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder UseAsCloseResult() {
		// Only IsCancel is set; the result is unchanged and must be set separately with
		// WithResult.
		this.IsCancel = true;

		return this;
	}

	/// <summary>
	/// Assigns a user prompt button as the default button so that 'Enter' is equivalent to
	/// pressing this button.
	/// </summary>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder UseAsDefaultResult() {
		this.IsDefault = true;

		return this;
	}

	/// <summary>
	/// Assigns classes that should be applied to the user prompt button.
	/// </summary>
	/// <param name="classes">A space-delimited collection of classes that should be applied to the button.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithClasses(string classes) {
		// This replaces rather than appends to classes given by an earlier call.
		this.Classes = classes;
		return this;
	}

	/// <summary>
	/// Assigns a command for the user prompt button.
	/// </summary>
	/// <param name="command">The button command.</param>
	/// <param name="commandParameter">The button command parameter.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithCommand(ICommand command, object commandParameter = null) {
		// The parameter is overwritten on each call, so calling without one resets it to null.
		this.Command = command;
		this.CommandParameter = commandParameter;

		return this;
	}

	/// <summary>
	/// Assigns display content for the user prompt button.
	/// </summary>
	/// <param name="content">The content to assign to the button.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithContent(object content) {
		// A null content clears any earlier factory, so the default result text is used instead.
		this.contentFactory = content == null ? null : (button => content);
		return this;
	}

	/// <summary>
	/// Assigns display content for the user prompt button.
	/// </summary>
	/// <param name="contentFactory">A factory method to create the content.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithContent(Func<object> contentFactory) {
		// The parameterless factory is wrapped to ignore the button; a null factory clears the
		// content the same way.
		this.contentFactory = contentFactory == null ? null : (button => contentFactory());
		return this;
	}

	/// <summary>
	/// Assigns display content for the user prompt button.
	/// </summary>
	/// <param name="contentFactory">A factory method to create the content.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithContent(Func<Button, object> contentFactory) {
		this.contentFactory = contentFactory;
		return this;
	}

	/// <summary>
	/// Assigns the text that is copied to the clipboard when the copy-content-to-clipboard
	/// button is pressed.
	/// </summary>
	/// <param name="text">The text to copy to the clipboard.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithContentClipboardText(string text) {
		this.ContentClipboardText = text;
		return this;
	}

	/// <summary>
	/// Assigns a result for the custom button.
	/// </summary>
	/// <param name="result">A <see cref="MessageBoxResult"/> value to assign to the user prompt button.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithResult(MessageBoxResult result) {
		this.Result = result;

		return this;
	}

	/// <summary>
	/// Assigns a theme for the custom button.
	/// </summary>
	/// <param name="theme">A theme for the user prompt button.</param>
	/// <returns>The current <see cref="UserPromptButtonBuilder"/> instance for use in a fluent interface.</returns>
	public UserPromptButtonBuilder WithTheme(ControlTheme theme) {
		this.Theme = theme;

		return this;
	}
}
