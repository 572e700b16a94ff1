using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Provides animation support for <see cref="Control" /> objects.
/// </summary>
internal class AnimationRunner
{
	/// <summary>
	/// Holds the token source of the most recent run so a new run can cancel it.
	/// </summary>
	private CancellationTokenSource? cancellationTokenSource;

	/// <summary>
	/// Starts the specified animation from the specified setters to the specified setters.
	/// </summary>
	/// <param name="animationTarget">The animation target.</param>
	/// <param name="fromSetters">The setters to start with.</param>
	/// <param name="toSetters">The setters to end with.</param>
	/// <param name="duration">
	/// An optional <see cref="TimeSpan" /> duration override.
	/// If not supplied uses the value from <see cref="AnimationSettings.ValueChangeDuration" />.
	/// </param>
	/// <param name="easing">
	/// An optional easing function override.
	/// If not supplied uses the value from <see cref="AnimationSettings.ValueChangeEasing" />.
	/// </param>
	public async Task RunAsync(
		global::Avalonia.Controls.Control animationTarget,
		IEnumerable<Setter>? fromSetters,
		IEnumerable<Setter>? toSetters,
		TimeSpan? duration = null,
		Easing? easing = null)
	{
		var animation = new global::Avalonia.Animation.Animation();
		// Forward fill keeps the end values applied after the animation completes.
		animation.FillMode = FillMode.Forward;

		// With animation disabled, Duration stays at its default, so the animation jumps straight
		// to the final setters.
		if (ThemeProperties.GetIsAnimationEnabled(animationTarget))
		{
			animation.Duration = duration ?? AnimationSettings.Instance.ValueChangeDuration;
			animation.Easing = easing ?? AnimationSettings.Instance.ValueChangeEasing;
		}

		// Cancels the previous run first so two animations never drive the same properties at
		// once; the old source is replaced, not disposed.
		if (this.cancellationTokenSource is not null)
			this.cancellationTokenSource.Cancel();

		this.cancellationTokenSource = new CancellationTokenSource();
		var cancellationToken = this.cancellationTokenSource.Token;

		// Without from setters the animation starts from the current property values.
		if (fromSetters is not null)
		{
			var keyFrame = new KeyFrame { Cue = new Cue(0f) };
			keyFrame.Setters.AddRange(fromSetters);

			animation.Children.Add(keyFrame);
		}

		// Without to setters only the starting key frame is added; with both null the animation
		// has no key frames.
		if (toSetters is not null)
		{
			var keyFrame = new KeyFrame { Cue = new Cue(1f) };
			keyFrame.Setters.AddRange(toSetters);

			animation.Children.Add(keyFrame);
		}

		await animation.RunAsync(animationTarget, cancellationToken);
	}
}
