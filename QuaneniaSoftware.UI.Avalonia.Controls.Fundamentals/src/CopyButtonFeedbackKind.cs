namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Specifies the feedback a <see cref="CopyButton"/> gives after it has copied its text.
/// </summary>
public enum CopyButtonFeedbackKind {
	/// <summary>No feedback.</summary>
	None = 0,
	/// <summary>The button itself shows that it has copied, through its <c>:copied</c> pseudo-class.</summary>
	Function,
}
