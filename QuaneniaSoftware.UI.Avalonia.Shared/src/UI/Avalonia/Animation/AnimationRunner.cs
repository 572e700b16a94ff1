#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Animation.Easings;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Animation {
    /// <summary>
    /// Runs an <see cref="global::Avalonia.Animation.Animation"/> on an <see cref="Animatable"/> object.
    /// </summary>
    internal class AnimationRunner {

        /// <summary>
        /// Holds the source for the run started last, so the next call can cancel it before
        /// starting its own.
        /// </summary>
        private CancellationTokenSource? _cancellationTokenSource;

        /// <summary>
        /// Runs an animation for the specified target.
        /// </summary>
        /// <param name="animationTarget">An <see cref="Animatable"/> object.</param>
        /// <param name="fromSetters">The setters applied at the start of the animation.</param>
        /// <param name="toSetters">The setters applied at the end of the animation.</param>
        /// <param name="duration">The duration of the animation, or <c>null</c> for the default duration.</param>
        /// <param name="easing">The easing of the animation, or <c>null</c> for the default easing.</param>
        public async Task RunAsync(Animatable animationTarget, IEnumerable<Setter> fromSetters, IEnumerable<Setter> toSetters, TimeSpan? duration = null, Easing? easing = null) {
            var animation = new global::Avalonia.Animation.Animation() {
                FillMode = FillMode.Forward  // Use Forward so that it remains in its endpoint position after finishing
            };
            // When animation is off, Duration and Easing keep their defaults, so the end values
            // apply without visible timing.
            if (ThemeProperties.GetIsAnimationEnabled(animationTarget)) {
                animation.Duration = duration ?? AnimationSettings.Instance.ValueChangeDuration;
                animation.Easing = easing ?? AnimationSettings.Instance.ValueChangeEasing;
            }

            // A null setter list adds no key frame for that end; with only the end frame, the run
            // starts from the current value.
            if (fromSetters is not null) {
                var keyFrame = new KeyFrame { Cue = new Cue(0) };
                keyFrame.Setters.AddRange(fromSetters);
                animation.Children.Add(keyFrame);
            }

            if (toSetters is not null) {
                var keyFrame = new KeyFrame { Cue = new Cue(1) };
                keyFrame.Setters.AddRange(toSetters);
                animation.Children.Add(keyFrame);
            }

            // Cancel the earlier run first so two runs never drive the same properties at once.
            var cancellationTokenSource = _cancellationTokenSource;
            if (cancellationTokenSource is not null) {
                cancellationTokenSource.Cancel();
            }

            // The source is replaced and never disposed; only the newest run stays cancellable
            // here.
            _cancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = _cancellationTokenSource.Token;
            // Completes when the run ends or is cancelled by a later call.
            await animation.RunAsync(animationTarget, cancellationToken);
        }
    }
}
