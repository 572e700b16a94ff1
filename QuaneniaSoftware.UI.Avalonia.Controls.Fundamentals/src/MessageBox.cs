using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using System;
using System.Threading.Tasks;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides a modal dialog that displays a message to the user and which can be used to receive user responses via buttons.
/// </summary>
public abstract class MessageBox
{
	/// <summary>
	/// Gets or sets the builder configure callbacks that apply globally to all message boxes.
	/// </summary>
	private static Action<UserPromptBuilder> RegisteredBuilderConfigureCallbacks { get; set; } = builder => { };

	/// <summary>
	/// Creates a content control from a string of text.
	/// </summary>
	/// <param name="content">A <see cref="string"/> for which to create the content control.</param>
	/// <returns>An object of the content control that was created.  This is always a <see cref="TextBlock"/>.</returns>
	private static object? CreateContentFromString(string content)
	{
		// Returned as object so it can go straight into the builder's content slot. Wrapping lets
		// long text break into lines, and the right margin keeps it off the prompt's edge.
		return new TextBlock()
		{
			Text = content,
			TextWrapping = TextWrapping.Wrap,
			Margin = new Thickness(0, 0, 10, 0)
		};
	}

	/// <summary>
	/// Registers the specified builder configure callback that will apply globally to all message boxes, before any local configure callbacks are invoked.
	/// </summary>
	/// <param name="callback">An <see cref="Action{UserPromptBuilder}"/> that defines a method to be applied when a prompt is initializing.</param>
	/// <remarks>This can be useful, for example, to apply easier text localization or naming to the prompt buttons.</remarks>
	public static void RegisterGlobalBuilderConfigureCallback(Action<UserPromptBuilder> callback)
	{
		// Delegate combination appends, so global callbacks run in registration order. Registering
		// the same callback twice runs it twice. The property starts as a no-op lambda, so it is
		// never null when invoked.
		RegisteredBuilderConfigureCallbacks += callback;
	}

	/// <summary>
	/// Shows a message box with simple initialization.
	/// </summary>
	/// <param name="messageBoxText">The message box text.</param>
	/// <param name="caption">The message box caption.</param>
	/// <param name="button">An enumeration value that indicates the buttons shown on the message box.</param>
	/// <param name="image">An enumeration value that indicates the status image.</param>
	/// <param name="defaultResult">An enumeration value that specifies the default result of the message box.</param>
	/// <param name="configure">A <see cref="Action{UserPromptBuilder}"/> that defines a method to be applied when a prompt is initializing.</param>
	/// <returns>A <see cref="Task{TResult}"/> whose result is the <see cref="MessageBoxResult"/>.</returns>
	public static Task<MessageBoxResult> Show(
		string messageBoxText,
		string? caption = default,
		MessageBoxButtons button = MessageBoxButtons.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None,
		Action<UserPromptBuilder>? configure = default)
		=> ShowCoreAsync(default, messageBoxText, caption, button, image, defaultResult, configure);

	/// <summary>
	/// Shows a message box with simple initialization.
	/// </summary>
	/// <param name="owner">The <see cref="TopLevel"/> owner if the prompt is to be shown in a separate owned top-level window.</param>
	/// <param name="messageBoxText">The message box text.</param>
	/// <param name="caption">The message box caption.</param>
	/// <param name="button">An enumeration value that indicates the buttons shown on the message box.</param>
	/// <param name="image">An enumeration value that indicates the status image.</param>
	/// <param name="defaultResult">An enumeration value that specifies the default result of the message box.</param>
	/// <param name="configure">A <see cref="Action{UserPromptBuilder}"/> that defines a method to be applied when a prompt is initializing.</param>
	/// <returns>A <see cref="Task{TResult}"/> whose result is the <see cref="MessageBoxResult"/>.</returns>
	public static Task<MessageBoxResult> Show(
		TopLevel owner,
		string messageBoxText,
		string? caption = default,
		MessageBoxButtons button = MessageBoxButtons.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None,
		Action<UserPromptBuilder>? configure = default)
		=> ShowCoreAsync(owner, messageBoxText, caption, button, image, defaultResult, configure);

	/// <summary>
	/// Performs the core work of showing a message box.
	/// </summary>
	/// <param name="owner">The <see cref="TopLevel"/> owner if the prompt is to be shown in a separate owned top-level window.</param>
	/// <param name="messageBoxText">The message box text.</param>
	/// <param name="caption">The message box caption.</param>
	/// <param name="button">An enumeration value that indicates the buttons shown on the message box.</param>
	/// <param name="image">An enumeration value that indicates the status image.</param>
	/// <param name="defaultResult">An enumeration value that specifies the default result of the message box.</param>
	/// <param name="configure">A <see cref="Action{UserPromptBuilder}"/> that defines a method to be applied when a prompt is initializing.</param>
	/// <returns>A <see cref="Task{TResult}"/> whose result is the <see cref="MessageBoxResult"/>.</returns>
	private static async Task<MessageBoxResult> ShowCoreAsync(
		TopLevel? owner,
		string messageBoxText,
		string? caption = default,
		MessageBoxButtons button = MessageBoxButtons.OK,
		MessageBoxImage image = MessageBoxImage.None,
		MessageBoxResult defaultResult = MessageBoxResult.None,
		Action<UserPromptBuilder>? configure = default)
	{
		// Global callbacks are applied to the fresh builder first, ahead of every setting chained
		// below. The local configure callback is not invoked here; it is handed to AfterInitialize
		// instead.
		var builder = UserPromptBuilder.Configure();
		RegisteredBuilderConfigureCallbacks.Invoke(builder);

		// The owner is null when the overload without an owner is used.
		return await builder
			.AfterInitialize(configure)
			.WithOwner(owner)
			.WithTitle(caption)
			.WithStatusIcon(image)
			.WithContent(CreateContentFromString(messageBoxText))
			.WithStandardButtons(button)
			.WithDefaultResult(defaultResult)
			.WithAutoSize(true, 400)
			.Show();
	}
}
