using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a button that copies a text to the clipboard when it is clicked.
/// </summary>
[PseudoClasses(":copied")]
public class CopyButton : Button {

	/// <summary>
	/// Identifies the <see cref="CopyText"/> property.
	/// </summary>
	public static readonly StyledProperty<string?> CopyTextProperty =
		AvaloniaProperty.Register<CopyButton, string?>(nameof(CopyText));

	/// <summary>
	/// Identifies the <see cref="FeedbackKind"/> property.
	/// </summary>
	public static readonly StyledProperty<CopyButtonFeedbackKind> FeedbackKindProperty =
		AvaloniaProperty.Register<CopyButton, CopyButtonFeedbackKind>(nameof(FeedbackKind));

	/// <summary>
	/// Gets or sets the text copied to the clipboard.
	/// </summary>
	public string? CopyText {
		get => GetValue(CopyTextProperty);
		set => SetValue(CopyTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the feedback given after the text has been copied.
	/// </summary>
	/// <value>The feedback kind. The default is <see cref="CopyButtonFeedbackKind.None"/>.</value>
	public CopyButtonFeedbackKind FeedbackKind {
		get => GetValue(FeedbackKindProperty);
		set => SetValue(FeedbackKindProperty, value);
	}

	/// <summary>
	/// Gets the key of the style this button uses, which is that of <see cref="Button"/>.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(Button);

	/// <summary>
	/// Copies <see cref="CopyText"/> to the clipboard, gives the feedback and then raises the click.
	/// </summary>
	protected override void OnClick() {
		var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
		if (clipboard is not null && CopyText is not null) {
			_ = clipboard.SetTextAsync(CopyText);

			// The :copied state lasts two seconds, long enough for the user to see it.
			if (FeedbackKind == CopyButtonFeedbackKind.Function) {
				PseudoClasses.Set(":copied", true);
				DispatcherTimer.RunOnce(() => PseudoClasses.Set(":copied", false), TimeSpan.FromSeconds(2));
			}
		}
		base.OnClick();
	}
}
