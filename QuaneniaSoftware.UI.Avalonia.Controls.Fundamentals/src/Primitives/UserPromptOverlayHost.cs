/*
 * Hosts a UserPromptControl inside the window provided by its base overlay host and connects the
 * window to the prompt. When the template is applied, the prompt's own corner radius, border and
 * shadow are stripped. Attaching to the visual tree focuses the prompt's default button. Key
 * handling covers copy, Escape and F1, and a press on the prompt's header can drag the window.
 * Closing, by Escape or by the window's Closed event, writes the prompt's CloseResult into its
 * Result, but only while IsCloseAllowed is true.
 */
using Avalonia;
using Avalonia.Automation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Linq;
using static QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// The overlay control that hosts a <see cref="UserPromptControl"/>.
/// </summary>
public class UserPromptOverlayHost : WindowControlOverlayHost {
	/// <summary>
	/// The HasTitleBar dependency property.
	/// </summary>
	public static readonly StyledProperty<bool?> HasTitleBarProperty;

	/// <summary>
	/// The Title dependency property.
	/// </summary>
	public static readonly StyledProperty<string?> TitleProperty;

	/// <summary>
	/// The UserPromptControl dependency property.
	/// </summary>
	public static readonly DirectProperty<UserPromptOverlayHost, UserPromptControl> UserPromptControlProperty;

	/// <summary>
	/// Assigned once in the constructor and never null, because a null argument throws.
	/// </summary>
	private readonly global::QuaneniaSoftware.UI.Avalonia.Controls.UserPromptControl userPromptControl;

    static UserPromptOverlayHost() {
		HasTitleBarProperty = AvaloniaProperty.Register<UserPromptOverlayHost, bool?>(
			nameof(HasTitleBar),
			coerce: CoerceHasTitleBar
		);

        TitleProperty = AvaloniaProperty.Register<UserPromptOverlayHost, string?>(
			nameof(Title)
		);

		UserPromptControlProperty = AvaloniaProperty.RegisterDirect<UserPromptOverlayHost, UserPromptControl>(
			nameof(UserPromptControl),
            getter: x => x.UserPromptControl
        );

		// Re-coerce HasTitleBar whenever Title changes, so that a null HasTitleBar keeps following
		// whether a title exists.
		AvaloniaObjectExtensions.AddClassHandler<UserPromptOverlayHost>(
                TitleProperty.Changed,
				delegate (UserPromptOverlayHost x, AvaloniaPropertyChangedEventArgs c) {
					x.CoerceValue(HasTitleBarProperty);
				}
		);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="UserPromptOverlayHost" /> class.
	/// </summary>
	public UserPromptOverlayHost(UserPromptControl userPromptControl, string? title = null) {
		this.userPromptControl = userPromptControl ?? throw new ArgumentNullException(nameof(userPromptControl));
		this.Title = title;
        // Forced explicitly because assigning a null title to the default null raises no Changed
        // event, so the class handler would not run.
        this.CoerceValue(HasTitleBarProperty);
	}

	/// <summary>
	/// After closing, this makes sure everything that should happen on closing is done.
	/// </summary>
	private void OnCloseInternal() {
		// GetValueOrDefault turns a null CloseResult into the enum's default value.
		UserPromptControl.Result = UserPromptControl.CloseResult.GetValueOrDefault();
	}

	/// <summary>
	/// Coerces the <see cref="HasTitleBarProperty"/> property.
	/// </summary>
	private static bool? CoerceHasTitleBar(AvaloniaObject obj, bool? value) {
		// Only a null value is replaced. A Title of "Save?" gives true, and a null or empty Title
		// gives false. An explicit true or false is kept.
		return obj is UserPromptOverlayHost overlayHost && value == null
			? !string.IsNullOrEmpty(overlayHost.Title)
			: value;
	}

	/// <summary>
	/// Event that is called when the window closes.
	/// </summary>
	private void WindowControl_Closed(object? sender, RoutedEventArgs e) {
        // Closed notifications are ignored while the prompt disallows closing, which leaves Result
        // unchanged.
        if (!UserPromptControl.IsCloseAllowed) {
            return;
        }
        OnCloseInternal();
	}

    internal WindowControl WindowControlInternal => WindowControl;

	/// <summary>
	/// Gets or sets whether the host displays a title bar.
	/// </summary>
	public bool? HasTitleBar {
		get { return GetValue(HasTitleBarProperty); }
		set { SetValue(HasTitleBarProperty, value); }
	}

    /// <inheritdoc />
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
        base.OnApplyTemplate(e);
		var control = UserPromptControl;
        control.CornerRadius = new global::Avalonia.CornerRadius(0);
        control.BorderThickness = new global::Avalonia.Thickness(0);
		control.IsShadowEnabled = false;
	}

    /// <inheritdoc />
    protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
        base.OnAttachedToVisualTree(e);
		UserPromptControl.DetectAndFocusDefaultButton();
	}

	/// <inheritdoc />
	protected override void OnKeyDown(KeyEventArgs e) {
		var handled = false;
		var hotkeys = Application.Current?.PlatformSettings?.HotkeyConfiguration;
		// The copy gesture passes Title along to the prompt's clipboard copy. Marking it handled
		// does not skip the Escape and F1 checks below.
		if (MatchesKeyGesture(hotkeys?.Copy)) {
			UserPromptControl.CopyToClipboard(Title);
			handled = true;
		}

		switch (e.Key) {
			case Key.Escape:
				if (UserPromptControl.IsCloseAllowed) {
					OnCloseInternal();
                }
                // Escape is consumed even when closing is not allowed, so it never reaches base
                // key handling.
                handled = true;
				break;

			case Key.F1:
                var helpCommand = UserPromptControl.HelpCommand;
                if (helpCommand != null) {
					helpCommand.Execute(UserPromptControl.HelpCommandParameter);
				}
				// F1 counts as handled even when no help command is set.
				handled = true;
				break;

			default:
				break;
		}
		if (handled) {
			e.Handled = true;
			return;
		}
		base.OnKeyDown(e);

		bool MatchesKeyGesture(List<KeyGesture>? gestures) {
			return gestures != null && gestures.Any(g => g.Matches(e));
		}
	}

	/// <inheritdoc />
	protected override void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e) {
		base.OnPreviewPointerPressed(sender, e);
		if (e.Handled) {
			return;
		}
		// Header dragging applies only when HasTitleBar is explicitly false. Null or true return
		// here.
		if (HasTitleBar != false) {
			return;
		}
		if (WindowControl is not {} windowControl) {
			return;
		}
		if (UserPromptControl is not {} userPrompt) {
			return;
        }
		if (!global::QuaneniaSoftware.UI.Avalonia.Input.InputExtensions.IsPointerOver(e, userPrompt)) {
			return;
		}

		// A window drag starts only for a press over a descendant whose automation id is
		// HeaderArea or StatusImage. Presses elsewhere in the prompt stay unhandled.
		string[] automationIds = ["HeaderArea", "StatusImage"];
		if (userPrompt.GetVisualDescendants().Any(x => automationIds.Contains(AutomationProperties.GetAutomationId(x)) && global::QuaneniaSoftware.UI.Avalonia.Input.InputExtensions.IsPointerOver(e, x))) {
			e.Handled = true;
			windowControl.DragMove(e);
		}
	}

    /// <inheritdoc />
    protected override void OnWindowControlChanged(WindowControl? oldValue, WindowControl? newValue) {
        base.OnWindowControlChanged(oldValue, newValue);

        // Unsubscribe from the previous window first, so that a replaced window no longer writes
        // Result.
        if (oldValue != null) {
			oldValue.Closed -= WindowControl_Closed;
		}

		if (newValue != null) {
			newValue.Closed += WindowControl_Closed;
		}
    }

	/// <summary>
	/// Gets or sets the title of the prompt.
	/// </summary>
	public string? Title {
		get { return GetValue(TitleProperty); }
		set { SetValue(TitleProperty, value); }
	}

	/// <summary>
	/// Gets the hosted <see cref="UserPromptControl"/>.
	/// </summary>
	public UserPromptControl UserPromptControl => userPromptControl;
}
