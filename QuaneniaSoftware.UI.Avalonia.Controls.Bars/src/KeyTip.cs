namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using QuaneniaSoftware.UI.Avalonia.Animation;
using global::Avalonia;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Threading;
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Represents the <see cref="KeyTip"/> control.
/// </summary>
[PseudoClasses(":alert")]
[ToolboxItem(false)]
public class KeyTip : TemplatedControl
{
    /// <summary>
    /// Holds the source for the most recent alert only; each new alert swaps in its own source and
    /// cancels the previous one.
    /// </summary>
    private CancellationTokenSource? cancellationTokenSource;

    /// <summary>
    /// Identifies the <see cref="Text"/> property.
    /// </summary>
    public static readonly StyledProperty<string> TextProperty;

    /// <summary>
    /// Shows alert feedback in the UI by temporarily applying the <c>:alert</c> pseudo class.
    /// </summary>
    /// <remarks>
    /// Nothing is shown when the emphasized enter animation duration is not positive.  The <c>:alert</c>
    /// pseudo class is removed once the duration has elapsed.  A subsequent call cancels the pending
    /// removal of a prior call so the last one executed is the one that removes the <c>:alert</c> pseudo class.
    /// </remarks>
    internal async void ShowAlertFeedback()
    {
        // Read once so the check and the delay use the same duration even if the setting changes
        // meanwhile.
        var emphasizedEnterDuration = AnimationSettings.Instance.EmphasizedEnterDuration;
        if (emphasizedEnterDuration > TimeSpan.Zero)
        {
            // The pseudo class is applied before the old source is cancelled, so a rapid second
            // call keeps the badge in its alert state without a gap.
            PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", true);

			var newCancellationTokenSource = new CancellationTokenSource();
			// Exchange makes the new source current in one step, so exactly one pending delay
			// remains responsible for removing the alert.
			var oldCancellationTokenSource = Interlocked.Exchange(ref cancellationTokenSource, newCancellationTokenSource);
			if (oldCancellationTokenSource != null)
				oldCancellationTokenSource.Cancel();

			// Delay and then remove the alert unless a newer alert was shown
			if (emphasizedEnterDuration <= TimeSpan.MaxValue)
			{
				// The token is captured before awaiting because the field may point at a newer
				// source by the time the delay finishes.
				var cancellationToken = newCancellationTokenSource.Token;
				// The delay is not cancelled early; a superseded call still waits the full
				// duration and then skips the removal.
				await Task.Delay(emphasizedEnterDuration);
				// Posting to the UI thread keeps the pseudo class change on the dispatcher
				// regardless of where the continuation resumes.
				if (!cancellationToken.IsCancellationRequested)
					Dispatcher.UIThread.Post(RemoveAlertFeedback);
			}
        }
    }

    /// <summary>
    /// Removes the alert feedback by cancelling any pending alert and removing the <c>:alert</c> pseudo class from <see cref="PseudoClasses"/>.
    /// </summary>
    private void RemoveAlertFeedback()
    {
        // Cancels whatever source is current, so any other delay still pending will not run its
        // removal a second time.
        cancellationTokenSource?.Cancel();

        PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":alert", false);
    }

    /// <summary>
    /// Gets or sets the text that is displayed to the user.
    /// </summary>
    public string Text
    {
        get { return GetValue(TextProperty); }
        set { SetValue(TextProperty, value); }
    }

    /// <summary>
    /// Returns a <see cref="string"/> representation of the instance.
    /// </summary>
    /// <returns>A <see cref="string"/> starting with the type name followed by certain property values that helps identify the instance.</returns>
    /// <remarks>
    /// Inheritors should override this member and append inheritor-specific property values to the return value of the base class.
    /// </remarks>
    public override string ToString()
    {
        return GetType().FullName + "[" +
            "Text='" + this.Text + "'" +
            "]";
    }

    /// <summary>
    /// Performs shared (static) constructor initialization for the <see cref="KeyTip"/> class.
    /// </summary>
    static KeyTip()
    {
        // The default of an empty string means Text is never null unless a caller sets it so;
        // ToString then shows Text='' for a new instance.
        TextProperty = AvaloniaProperty.Register<KeyTip, string>(nameof(Text), defaultValue: string.Empty, defaultBindingMode: global::Avalonia.Data.BindingMode.OneWay);
    }
}
