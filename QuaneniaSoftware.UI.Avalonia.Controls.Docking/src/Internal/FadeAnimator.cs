using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Controls;
using Avalonia.Styling;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Runs animations built from setter sets, cancelling any animation that is still running.
/// </summary>
internal class FadeAnimator {
	private CancellationTokenSource? cancellationTokenSource;

	/// <summary>
	/// Asynchronously runs an animation on a specified object with two setter sets.
	/// </summary>
	/// <param name="animationTarget">The object to animate.</param>
	/// <param name="fromSetters">The first setter set.</param>
	/// <param name="toSetters">The second setter set.</param>
	/// <param name="duration">The duration.</param>
	/// <param name="easing">The easing to use.</param>
	/// <param name="delay">The delay before animation.</param>
	public async Task AnimateSetters(Animatable animationTarget, IEnumerable<Setter>? fromSetters, IEnumerable<Setter>? toSetters, TimeSpan? duration = null, Easing? easing = null, TimeSpan? delay = null) {
		// Create the animation
		var animation = new Animation() {
			FillMode = FillMode.Forward,
		};
		// Targets that aren't Controls always animate. For a Control with animation turned off,
		// Duration and Easing keep their Animation defaults.
		if (animationTarget is not Control control || ThemeProperties.GetIsAnimationEnabled(control)) {
			animation.Duration = duration ?? AnimationSettings.Instance.ValueChangeDuration;
			animation.Easing = easing ?? AnimationSettings.Instance.ValueChangeEasing!;
		}

		// Add keyframes
		if (fromSetters is not null) {
			// Either setter set may be null, so the animation can have only a start or only an end
			// keyframe. FillMode.Forward keeps the end values after it finishes.
			var keyFrame = new KeyFrame() { Cue = new Cue(0) };
			keyFrame.Setters.AddRange(fromSetters);
			animation.Children.Add(keyFrame);
		}
		if (toSetters is not null) {
			var keyFrame = new KeyFrame() { Cue = new Cue(1) };
			keyFrame.Setters.AddRange(toSetters);
			animation.Children.Add(keyFrame);
		}

		// Cancel existing task
		this.cancellationTokenSource?.Cancel();
		// Cancels the previous run first, so one animator has at most one animation in flight.
		this.cancellationTokenSource = new CancellationTokenSource();
		var cancellationToken = this.cancellationTokenSource.Token;

		// Delay if necessary
		if (delay.HasValue) {
			// A newer call cancels this token, and Task.Delay then ends with a
			// TaskCanceledException.
			try {
				await Task.Delay(delay.Value, cancellationToken);
			} catch (TaskCanceledException) {
				return;
			}
			// Covers a cancel that lands just as the delay completes.
			if (cancellationToken.IsCancellationRequested)
				return;
		}

		// Run the animation
		await animation.RunAsync(animationTarget, cancellationToken);
	}
}
