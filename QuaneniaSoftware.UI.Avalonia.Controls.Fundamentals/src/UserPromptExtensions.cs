using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Layout;
using Avalonia.Media;
using QuaneniaSoftware.Properties.Fundamentals;
using SharedSR = QuaneniaSoftware.Properties.Shared.SR;
using SharedSRName = QuaneniaSoftware.Properties.Shared.SRName;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides extensions for the <see cref="UserPromptBuilder"/> class and related types.
/// </summary>
public static class UserPromptExtensions
{
	/// <summary>
	/// Parses the specified <see cref="MessageBoxButtons"/> to a <see cref="MessageBoxResult"/> for each button in the argument.
	/// </summary>
	/// <returns>
	/// An <see cref="IEnumerable{T}"/> of <see cref="MessageBoxResult"/> items corresponding to each individual button found in the argument.
	/// </returns>
	internal static IEnumerable<MessageBoxResult> ToResults(this MessageBoxButtons buttons)
	{
		// The order of this array fixes the order of the yielded results, so OK comes before Yes
		// and Cancel comes after Close; a flags set with no listed button yields nothing.
		MessageBoxButtons[] values = new MessageBoxButtons[] {
			MessageBoxButtons.OK,
			MessageBoxButtons.Yes,
			MessageBoxButtons.No,
			MessageBoxButtons.Abort,
			MessageBoxButtons.Retry,
			MessageBoxButtons.Ignore,
			MessageBoxButtons.Close,
			MessageBoxButtons.Cancel,
			MessageBoxButtons.Help,
		};
		foreach (MessageBoxButtons individualButton in values)
		{
			// HasFlag matches any button whose bits are all set, so combined values in the enum
			// would also be reported through their individual buttons.
			if (buttons.HasFlag(individualButton))
				yield return MapResult(individualButton);
		}
	}

	/// <summary>
	/// Configures the prompt's disclosure button and content control to display full details about an <see cref="Exception"/> once its expanded.
	/// </summary>
	/// <param name="builder">The <see cref="UserPromptBuilder"/> being configured.</param>
	/// <param name="ex">The <see cref="Exception"/> being displayed.</param>
	/// <param name="header">The exception header text.  If <see langword="null"/>, the exception's type name will be displayed.</param>
	/// <param name="maxDetailLines">The maximum number of lines displayed in the details text box.  If <c>0</c>, a reasonable default will be used instead.</param>
	/// <returns>A <see cref="UserPromptBuilder"/>.</returns>
	public static UserPromptBuilder ForException(
		this UserPromptBuilder builder,
		Exception ex,
		string? header = null,
		int maxDetailLines = 7)
	{
		if (builder is null)
			throw new ArgumentNullException(nameof(builder));
		if (ex is null)
			throw new ArgumentNullException(nameof(ex));

		// The exception text is built once and shared by the clipboard text, the copy button and
		// the details box, so all three always show the same string.
		string exceptionDetailsString = ex.ToString();
		return builder
			.WithCanResize(true)
			.WithHeaderContent(header ?? ex.GetType().Name)
			.WithContent(ex.Message)
			.WithStandardButtons(MessageBoxButtons.OK)
			.WithStatusIcon(MessageBoxImage.Error)
			.WithExpandedInformationHeaderText(
				SR.GetString(SRName.UIExceptionPromptToggleDetailsCollapsedText),
				SR.GetString(SRName.UIExceptionPromptToggleDetailsExpandedText))
			.WithExpandedInformationContentClipboardText(exceptionDetailsString)
			.WithExpandedInformationContent(userPromptControl =>
			{
				// A zero or negative line count falls back to seven lines, the same as the
				// parameter default.
				TextBox detailsTextBox = new TextBox()
				{
					IsReadOnly = true,
					MaxLines = maxDetailLines > 0 ? maxDetailLines : 7,
					Text = exceptionDetailsString,
					[ScrollViewer.HorizontalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
					[ScrollViewer.VerticalScrollBarVisibilityProperty] = ScrollBarVisibility.Auto,
					[!TemplatedControl.BackgroundProperty] = userPromptControl[!UserPromptControl.TrayBackgroundProperty],
				};

				// The label row sits above the details box; the copy button docks right, so the
				// label fills the remaining width.
				return new StackPanel()
				{
					Children =
					{
						new DockPanel()
						{
							// The copy button is added before the label because a DockPanel docks
							// children in order and lets the last child fill what is left.
							Children =
							{
								new CopyButton()
								{
									// The content template replaces the default content with
									// underlined text so the button reads as a link.
									Classes = { "theme-link", "accent" },
									ContentTemplate = new FuncDataTemplate<object>((_, _) => new TextBlock()
									{
										Text = SR.GetString(SRName.UIExceptionPromptCopyButtonText),
										TextDecorations = TextDecorations.Underline,
									}),
									CopyText = exceptionDetailsString,
									FeedbackKind = CopyButtonFeedbackKind.Function,
									Padding = new Thickness(),
									[DockPanel.DockProperty] = Dock.Right,
								},
								new Label()
								{
									Content = SR.GetString(SRName.UIExceptionPromptDetailsLabelText),
									FontWeight = FontWeight.SemiBold,
									HorizontalAlignment = HorizontalAlignment.Left,
									Padding = new Thickness(),
									Target = detailsTextBox,
								},
							},
							Margin = new Thickness(3),
						},
						detailsTextBox,
					},
				};
			});
	}

	/// <summary>
	/// Gets the localized button text to display for the result.
	/// </summary>
	/// <param name="result">The result.</param>
	/// <returns>The localized button text to display for the result.</returns>
	public static string? ToUIButtonText(this MessageBoxResult result) => result switch
	{
		MessageBoxResult.Abort => SharedSR.GetString(SharedSRName.DialogAbortButtonText)!,
		MessageBoxResult.Cancel => SharedSR.GetString(SharedSRName.DialogCancelButtonText)!,
		MessageBoxResult.Close => SharedSR.GetString(SharedSRName.DialogCloseButtonText)!,
		MessageBoxResult.CustomButton => null,
		MessageBoxResult.Help => SharedSR.GetString(SharedSRName.DialogHelpButtonText)!,
		MessageBoxResult.Ignore => SharedSR.GetString(SharedSRName.DialogIgnoreButtonText)!,
		MessageBoxResult.No => SharedSR.GetString(SharedSRName.DialogNoButtonText)!,
		MessageBoxResult.OK => SharedSR.GetString(SharedSRName.DialogOKButtonText)!,
		MessageBoxResult.Retry => SharedSR.GetString(SharedSRName.DialogRetryButtonText)!,
		MessageBoxResult.Yes => SharedSR.GetString(SharedSRName.DialogYesButtonText)!,
		_ => null,
	};

	/// <summary>
	/// Maps the specified <see cref="MessageBoxButtons"/> to the appropriate <see cref="MessageBoxResult"/>.
	/// </summary>
	/// <param name="individualButton">An individual button (rather than a composite flags set).</param>
	/// <returns>The mapped <see cref="MessageBoxResult"/>.</returns>
	[SuppressMessage("Style", "IDE0066:Convert switch statement to expression", Justification = "Keep same style")]
	[SuppressMessage("Style", "IDE0072:Add missing cases", Justification = "Switching over flags enum")]
	internal static MessageBoxResult MapResult(MessageBoxButtons individualButton)
	{
		// Only single buttons map to a result; a composite flags value or an unlisted button falls
		// to None.
		switch (individualButton)
		{
			case MessageBoxButtons.Abort:
				return MessageBoxResult.Abort;
			case MessageBoxButtons.Cancel:
				return MessageBoxResult.Cancel;
			case MessageBoxButtons.Close:
				return MessageBoxResult.Close;
			case MessageBoxButtons.Help:
				return MessageBoxResult.Help;
			case MessageBoxButtons.Ignore:
				return MessageBoxResult.Ignore;
			case MessageBoxButtons.No:
				return MessageBoxResult.No;
			case MessageBoxButtons.OK:
				return MessageBoxResult.OK;
			case MessageBoxButtons.Retry:
				return MessageBoxResult.Retry;
			case MessageBoxButtons.Yes:
				return MessageBoxResult.Yes;
			// None is not a button result, so callers that map it to text get null from
			// ToUIButtonText.
			default:
				return MessageBoxResult.None;
		}
	}
}
