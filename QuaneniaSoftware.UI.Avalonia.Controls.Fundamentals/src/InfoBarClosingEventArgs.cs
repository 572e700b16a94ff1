namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides data for the <see cref="InfoBar.Closing">InfoBar.Closing</see> routed event.
/// </summary>
public class InfoBarClosingEventArgs : global::Avalonia.Interactivity.CancelRoutedEventArgs
{
	/// <summary>
	/// Set once at construction, so every handler of the same routed event sees the same reason,
	/// even after an earlier handler cancels.
	/// </summary>
	private readonly InfoBarCloseReason reason;

	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBarClosingEventArgs"/> class.
	/// </summary>
	/// <param name="reason">An <see cref="InfoBarCloseReason"/> that identifies the reason the closing is occurring.</param>
	public InfoBarClosingEventArgs(InfoBarCloseReason reason)
	{
		this.reason = reason;
	}

	/// <summary>
	/// Gets the <see cref="InfoBarCloseReason"/> that identifies the reason the closing is occurring.
	/// </summary>
	/// <value>An <see cref="InfoBarCloseReason"/> that identifies the reason the closing is occurring.</value>
	public InfoBarCloseReason Reason => reason;
}
