using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.UI.Avalonia;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
    /// <summary>
    /// Hosts a <see cref="UserPromptControl"/> within a modal window.
    /// </summary>
    [ToolboxItem(false)]
    public class UserPromptWindow : Window
    {
        private static readonly Logger logger;

        private bool isOwningResult;
        private UserPromptControl? userPromptControl;


#pragma warning disable CS8618 // Non-nullable field is uninitialized.

        /// <summary>
        /// Initializes the <see cref="UserPromptWindow"/> class.
        /// </summary>
        static UserPromptWindow()
        {
            logger = LoggerFactory.DefaultInstance.CreateLogger<UserPromptWindow>();
        }

#pragma warning restore CS8618

        /// <summary>
        /// Initializes a new instance of the <see cref="UserPromptWindow"/> class.
        /// </summary>
        /// <param name="userPromptControl">The <see cref="UserPromptControl"/> to host.</param>
        /// <param name="options">The dialog options.</param>
		internal UserPromptWindow(UserPromptControl userPromptControl, UserPromptWindowOptions? options = null)
        {
            // A null argument is rejected here, which is why the getter may use the null-forgiving
            // operator.
            this.UserPromptControl = userPromptControl ?? throw new ArgumentNullException(nameof(userPromptControl));

			options ??= new UserPromptWindowOptions();

            this.SizeToContent = SizeToContent.WidthAndHeight;
            this.UseLayoutRounding = true;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'Window.CanResize' is unsupported on: 'browser'
            if (options.CanResize.HasValue)
				this.CanResize = options.CanResize.Value;
            else
                SetCurrentValue(Window.CanResizeProperty, false);
#pragma warning restore CA1416

            // The dialog stays off the Windows taskbar; other platforms keep the framework
            // default.
            if (OperatingSystem.IsWindows())
                this.ShowInTaskbar = false;

			this.Title = UserPromptBuilder.ResolveTitle(options.Title, userPromptControl.StandardStatusIcon);

			this.WindowStartupLocation = WindowStartupLocation.CenterScreen;

            ConfigureFromOptions(options);
        }

        /// <summary>
        /// Gets or sets the hosted <see cref="UserPromptControl"/>.
        /// </summary>
        private UserPromptControl UserPromptControl
        {
            get => userPromptControl!;
            set => userPromptControl = value;
        }

        /// <summary>
        /// Copies the prompt, along with the window title, to the clipboard.
        /// </summary>
        private void CopyMessageToClipboard()
        {
            UserPromptControl.CopyToClipboard(this.Title);
        }

        /// <summary>
        /// Removes ownership of events that bubble up to this <see cref="UserPromptWindow"/>.
        /// </summary>
        private void DisownControlCommandsOnRequestClose()
        {
            OwnControlCommandsOnRequestClose(this.UserPromptControl, false);
            // With the flag cleared, a handler call that still arrives after closing does nothing
            // instead of calling Close again.
            isOwningResult = false;
        }

        /// <summary>
        /// Takes ownership of events that bubble up to this <see cref="UserPromptWindow"/>.
        /// </summary>
        private void OwnControlCommandsOnRequestClose()
        {
            OwnControlCommandsOnRequestClose(this.UserPromptControl, true);
            isOwningResult = true;
        }

        /// <summary>
        /// Creates and shows the window as a modal.
        /// </summary>
        /// <param name="userPromptControl">The <see cref="UserPromptControl"/> that serves as the dialog contents.</param>
		/// <param name="options">The dialog options to use.</param>
		/// <returns>
        /// A task whose result will be the <see cref="MessageBoxResult"/>.
        /// </returns>
		private static async Task<MessageBoxResult> ShowDialogCore(UserPromptControl userPromptControl, UserPromptWindowOptions? options = null)
        {
			options ??= new UserPromptWindowOptions();

			var window = new UserPromptWindow(userPromptControl, options);

			Window? owner = options.Owner;
            owner ??= UserPromptWindow.GetDefaultOwner(window);
            if (owner == null)
                throw new ArgumentException("A default owner could not be determined, so owner must be defined.");

            // Result is cleared before showing so that a value left on a reused control can
            // neither be read as this dialog's answer nor fail to raise a change when the same
            // button is picked again.
            userPromptControl.Result = null;

            // The window starts at the owner's screen top-left so that CenterScreen centers it on
            // the owner's monitor rather than on a different one. If the screen cannot be found,
            // the owner's own position is used.
            if (window.WindowStartupLocation != WindowStartupLocation.Manual)
            {
                var screen = owner.Screens.ScreenFromVisual(owner);
                var screenPosition = screen?.Bounds.TopLeft ?? owner.Position;
                window.Position = screenPosition;
            }

            // This runs after all built-in setup and positioning, so the caller's action can
            // override any of it, including the startup location.
            options.InitializeAction?.Invoke(window);

            // ShowDialog<bool> yields true only when Close(true) ran, which happens once a
            // non-null Result arrives while the window owns the control's events. Any other close,
            // such as Esc or the title bar button, yields false and falls back to the control's
            // CloseResult, or the default MessageBoxResult when that is null.
            if (await window.ShowDialog<bool>(owner))
                return window.UserPromptResult ?? MessageBoxResult.None;

            return userPromptControl.CloseResult.GetValueOrDefault();
        }

		/// <summary>
		/// Gets the result of the user prompt.
		/// </summary>
		/// <value>The <see cref="MessageBoxResult"/> of the user prompt.</value>
		/// <remarks>
		/// <para>If the user has not yet interacted, this value will be <see langword="null"/>.</para>
		/// </remarks>
		internal MessageBoxResult? UserPromptResult => UserPromptControl.ResultResolved;

        /// <summary>
        /// Returns class-specific instances of
        /// <see cref="T:Avalonia.Automation.Peers.AutomationPeer"/> subclasses.
        /// </summary>
        /// <returns>
        /// A class-specific instance of <see cref="AutomationPeer"/> subclasses.
        /// </returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new UserPromptWindowAutomationPeer(this);
        }

        /// <summary>
        /// Configures the window from the options provided.
        /// </summary>
        /// <param name="options">The <see cref="UserPromptWindowOptions"/> to configure from.</param>
		private void ConfigureFromOptions(UserPromptWindowOptions options)
		{
			ChromedDecorations decorations = options.ChromedDecorations ?? UserPromptBuilder.DefaultDialogChromedDecorations;
			// TitleBarOnlyPreferred becomes Full on Linux, where the window is drawn without
			// system chrome inside a WindowControl, and TitleBarOnly everywhere else.
			if (decorations == ChromedDecorations.TitleBarOnlyPreferred)
				decorations = OperatingSystem.IsLinux() ? ChromedDecorations.Full : ChromedDecorations.TitleBarOnly;

			Control content = this.UserPromptControl;

			if (decorations == ChromedDecorations.TitleBarOnly ||
				decorations == ChromedDecorations.Full)
			{
				// Add custom title bar
				var titleBarContainer = new WindowTitleBar()
				{
					IsMaximizeButtonAllowed = false,
					IsMinimizeButtonAllowed = false,
					IsRestoreButtonAllowed = false,
					IsCloseButtonAllowed = this.UserPromptControl.IsCloseAllowed,
					ZIndex = 100,
				};
				titleBarContainer.BindToProperty(TemplatedControl.BackgroundProperty, this.UserPromptControl, TemplatedControl.BackgroundProperty, BindingMode.OneWay);

#pragma warning disable CA1416 // This call site is reachable on all platforms. 'AvaloniaProperty.DockProperty' is unsupported on: 'ios', 'android', 'browser'
				titleBarContainer.SetValue(DockPanel.DockProperty, Dock.Top);
#pragma warning restore CA1416

				// Wrap in a panel
				var panel = new DockPanel();
				panel.Children.Add(titleBarContainer);
				// The title bar is added first with Dock.Top, so the prompt control, added last,
				// fills the remaining space.
				panel.Children.Add(this.UserPromptControl);
				content = panel;

				if (decorations == ChromedDecorations.Full)
				{
					// Disable the system titlebar
					this.SystemDecorations = SystemDecorations.None;
					// With system decorations off there is no client area to extend, so the title
					// bar must not try to reconfigure it.
					titleBarContainer.CanConfigureWindowClientArea = false;

					// Use a WindowControl to get shadow and resizing
					var windowControl = new WindowControl()
					{
						Margin = new Thickness(4, 4, 4, 12),
						Content = content,
						HasTitleBar = false,
						IsShadowEnabled = true,
					};
					// The drawn frame's resize handles follow the window's CanResize, which the
					// constructor has already set.
					windowControl.BindToProperty(WindowControl.CanResizeProperty, this, Window.CanResizeProperty, BindingMode.OneWay);
					content = windowControl;

					// The window is transparent so that the WindowControl margin, 4 on three sides
					// and 12 at the bottom, shows the drawn shadow instead of an opaque band.
					this.Background = Brushes.Transparent;
					this.TransparencyLevelHint = new[] { WindowTransparencyLevel.Transparent };
				}
				else
				{
					// Match the window background to the user prompt background
					this.BindToProperty(TemplatedControl.BackgroundProperty, this.UserPromptControl, TemplatedControl.BackgroundProperty, BindingMode.OneWay);
				}
			}

			// Disable borders, corners, and shadow on the user prompt
			this.UserPromptControl.BorderThickness = new Thickness(0);
			this.UserPromptControl.CornerRadius = new CornerRadius(0);
			this.UserPromptControl.IsShadowEnabled = false;

			this.Content = content;
		}

		/// <summary>
		/// Gets the default owner window, such as the most recently active window within the current app.
		/// </summary>
		/// <param name="target">The target window, which will be checked to make sure it is not the candidate for default owner.</param>
		/// <returns>The default owner window, or <see langword="null"/> if one cannot be determined.</returns>
		internal static Window? GetDefaultOwner(Window target)
		{
			Window? owner = null;
			try
			{
				if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime classicLifetime)
				{
					// The active visible window other than the dialog itself is preferred, with
					// the main window as the fallback. Only a classic desktop lifetime is
					// searched, so other lifetimes yield null and the caller must supply an owner.
					owner = classicLifetime.Windows.FirstOrDefault(w => w.IsActive && (w != target) && w.IsEffectivelyVisible)
						?? classicLifetime.MainWindow;
				}
			}
			catch (Exception ex)
			{
				// Lookup failures are logged and swallowed so that the caller reports the missing
				// owner as an ArgumentException instead.
				logger?.LogError(ex, "Exception getting default owner window.");
			}

			// The main window fallback can itself be the target, and a window cannot own itself.
			if (owner == target)
				owner = null;

			return owner;
		}

        /// <summary>
        /// Handles the UserPromptControl.PropertyChanged event.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
		private void UserPromptControl_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
			// Only a real new value closes the window; clearing Result to null or unsetting it
			// must not, or resetting the control would dismiss the dialog.
			if (this.isOwningResult && (e.Property == UserPromptControl.ResultProperty) && (e.NewValue != null) && (e.NewValue != AvaloniaProperty.UnsetValue))
				this.Close(true);
		}

        /// <summary>
        /// Attaches or detaches handling of control commands that bubble up to this <see cref="UserPromptWindow"/>.
        /// </summary>
        /// <param name="control">The target control.</param>
        /// <param name="attach">Whether to attach handling.</param>
        private void OwnControlCommandsOnRequestClose(UserPromptControl? control, bool attach)
        {
            if (control != null)
            {
                if (attach)
                    control.PropertyChanged += this.UserPromptControl_PropertyChanged;
                else
                    control.PropertyChanged -= this.UserPromptControl_PropertyChanged;
            }
        }

        /// <summary>
        /// Called when the window has closed.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnClosed(EventArgs e)
        {
            this.DisownControlCommandsOnRequestClose();

            base.OnClosed(e);
        }

        /// <summary>
        /// Called before the KeyDown event occurs.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Keys this window handles are marked handled and do not reach the base handler; all
            // other keys go to the base.
            bool handled = false;

            // Copy hotkey
            if (Application.Current?.PlatformSettings?.HotkeyConfiguration is PlatformHotkeyConfiguration hotkeys &&
                hotkeys.Copy is { } gestures &&
                gestures.Any(g => g.Matches(e)))
            {
                CopyMessageToClipboard();
                handled = true;
            }
            // F1
            else if (e.Key == Key.F1)
            {
                if (UserPromptControl?.HelpCommand is { } helpCommand)
                    helpCommand.Execute(this.UserPromptControl?.HelpCommandParameter);

                // F1 is consumed even when there is no help command, so it does not bubble
                // further.
                handled = true;
            }
            // Esc
            else if (e.Key == Key.Escape)
            {
                // When closing is not allowed, Esc is still consumed but leaves the dialog open.
                if (this.UserPromptControl?.IsCloseAllowed ?? false)
                    this.Close(false);

                handled = true;
            }

            if (handled)
                e.Handled = true;
            else
                base.OnKeyDown(e);
        }

        /// <summary>
        /// Called when the window is opened.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected override void OnOpened(EventArgs e)
        {
            // The handler is attached only once the window is open and removed in OnClosed, so
            // Result changes made before showing, including the reset in ShowDialogCore, never
            // close the window, and a closed window stops reacting to a control that outlives it.
            OwnControlCommandsOnRequestClose();

            this.UserPromptControl?.DetectAndFocusDefaultButton();

            base.OnOpened(e);
        }

		/// <summary>
		/// Displays the <see cref="UserPromptWindow"/> as a modal dialog with the specified
		/// user prompt control.
		/// </summary>
		/// <param name="userPromptControl">An instance of the <see cref="UserPromptControl"/> class.</param>
		/// <returns>
		/// The result of the operation as a <see cref="MessageBoxResult"/>.
		/// </returns>
		public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl)
		{
			return UserPromptWindow.ShowDialogCore(userPromptControl, null);
		}

		/// <summary>
		/// Displays the <see cref="UserPromptWindow"/> as a modal dialog with the specified
		/// user prompt control and title.
		/// </summary>
		/// <param name="userPromptControl">An instance of the <see cref="UserPromptControl"/> class.</param>
		/// <param name="title">The title for the user prompt dialog.</param>
		/// <returns>
		/// The result of the operation as a <see cref="MessageBoxResult"/>.
		/// </returns>
		public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title)
		{
			return UserPromptWindow.ShowDialogCore(userPromptControl, new UserPromptWindowOptions() { Title = title });
		}

		/// <summary>
		/// Displays the <see cref="UserPromptWindow"/> as a modal dialog with the specified
		/// user prompt control, title, and owner window.
		/// </summary>
		/// <param name="userPromptControl">An instance of the <see cref="UserPromptControl"/> class.</param>
		/// <param name="title">The title for the user prompt dialog.</param>
		/// <param name="owner">The target window owner.</param>
		/// <returns>
		/// The result of the operation as a <see cref="MessageBoxResult"/>.
		/// </returns>
		public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window? owner)
		{
			return UserPromptWindow.ShowDialogCore(userPromptControl, new UserPromptWindowOptions() { Title = title, Owner = owner });
		}

		/// <summary>
		/// Displays the <see cref="UserPromptWindow"/> as a modal dialog with the specified
		/// user prompt control, title, owner window, and initialization action.
		/// </summary>
		/// <param name="userPromptControl">An instance of the <see cref="UserPromptControl"/> class.</param>
		/// <param name="title">The title for the user prompt dialog.</param>
		/// <param name="owner">The target window owner.</param>
		/// <param name="initializeAction">Initialization actions to perform when creating the <see cref="UserPromptWindow"/>.</param>
		/// <returns>
		/// The result of the operation as a <see cref="MessageBoxResult"/>.
		/// </returns>
		public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, string? title, Window? owner, Action<UserPromptWindow>? initializeAction)
		{
			return UserPromptWindow.ShowDialogCore(userPromptControl, new UserPromptWindowOptions() { Title = title, Owner = owner, InitializeAction = initializeAction });
		}

		/// <summary>
		/// Displays the <see cref="UserPromptWindow"/> as a modal dialog with the specified
		/// user prompt control and user prompt window options.
		/// </summary>
		/// <param name="userPromptControl">An instance of the <see cref="UserPromptControl"/> class.</param>
		/// <param name="options">The <see cref="UserPromptWindowOptions"/> to configure the dialog.</param>
		/// <returns>
		/// The result of the operation as a <see cref="MessageBoxResult"/>.
		/// </returns>
		public static Task<MessageBoxResult> ShowDialog(UserPromptControl userPromptControl, UserPromptWindowOptions? options)
		{
			return UserPromptWindow.ShowDialogCore(userPromptControl, options);
		}
	}
}
