using System.Collections.Specialized;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Styling;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// Represents the base class of a panel that arranges its children at their target rectangles and, while animation is
/// enabled, slides each child from where it was shown to its new position.
/// </summary>
/// <remarks>
/// The slide is a <see cref="TranslateTransform"/> on the child, so the child's layout bounds are always the target
/// rectangle; a child that has its own render transform is not animated.
/// </remarks>
public abstract class AnimatedPanelBase : Panel {

	/// <summary>
	/// The children arranged since the last reset, which are the ones whose move can be animated.
	/// </summary>
	private readonly HashSet<Control> arrangedChildren = new();

	/// <summary>
	/// The running slide of each child.
	/// </summary>
	private readonly Dictionary<Control, AnimationRunner> runners = new();

	/// <summary>
	/// Arranges a child at the specified rectangle, sliding it there from its current position when animated.
	/// </summary>
	/// <param name="child">The child to arrange.</param>
	/// <param name="rect">The target rectangle.</param>
	/// <param name="animate">Whether a change of position is animated (when animation is enabled).</param>
	protected void ArrangeChildWithAnimation(Control child, Rect rect, bool animate = true) {
		var wasArranged = !this.arrangedChildren.Add(child);
		var previousBounds = child.Bounds;
		var transform = child.RenderTransform as TranslateTransform;
		child.Arrange(rect);

		// A child with a render transform of its own is not animated
		if (!this.runners.ContainsKey(child) && (child.RenderTransform is not null))
			return;
		if (!animate) {
			if (this.runners.ContainsKey(child))
				this.StopAnimation(child);
			return;
		}
		if (!wasArranged || (previousBounds.Position == child.Bounds.Position) || !ThemeProperties.GetIsAnimationEnabled(this) || !this.IsEffectivelyVisible)
			return;

		// The slide starts where the child shows now, which includes the offset of a slide still running
		var offset = previousBounds.Position - child.Bounds.Position + new Vector(transform?.X ?? 0, transform?.Y ?? 0);
		if (!this.runners.TryGetValue(child, out var runner))
			this.runners[child] = runner = new AnimationRunner();

		var newTransform = new TranslateTransform(offset.X, offset.Y);
		child.RenderTransform = newTransform;
		_ = runner.RunAsync(child,
			[new Setter(TranslateTransform.XProperty, offset.X), new Setter(TranslateTransform.YProperty, offset.Y)],
			[new Setter(TranslateTransform.XProperty, 0d), new Setter(TranslateTransform.YProperty, 0d)],
			AnimationSettings.Instance.StandardMoveDuration,
			AnimationSettings.Instance.StandardMoveEasing);
	}

	/// <inheritdoc/>
	protected override void ChildrenChanged(object? sender, NotifyCollectionChangedEventArgs e) {
		base.ChildrenChanged(sender, e);

		if (e.OldItems is not null)
			foreach (Control child in e.OldItems) {
				this.arrangedChildren.Remove(child);
				if (this.runners.ContainsKey(child))
					this.StopAnimation(child);
			}
	}

	/// <summary>
	/// Gets the rectangle at which a child is arranged, ignoring any slide that is still running.
	/// </summary>
	/// <param name="child">The child.</param>
	/// <returns>The child's target rectangle, relative to its parent.</returns>
	public static Rect GetArrangeBounds(Control child) => child.Bounds;

	/// <summary>
	/// Ends all running slides and forgets where the children were shown, so that the next arrangement places them
	/// without animation.
	/// </summary>
	public void ResetAnimationState() {
		foreach (var child in this.runners.Keys.ToArray())
			this.StopAnimation(child);
		this.arrangedChildren.Clear();
	}

	private void StopAnimation(Control child) {
		// Without its transform the child shows at its place at once; the slide left running moves nothing visible
		this.runners.Remove(child);
		child.RenderTransform = null;
	}

}
