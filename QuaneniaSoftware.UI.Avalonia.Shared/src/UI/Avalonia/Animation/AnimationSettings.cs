using Avalonia.Animation.Easings;

namespace QuaneniaSoftware.UI.Avalonia.Animation;

/// <summary>
/// Provides the motion settings (durations and easings) shared by all animated controls.
/// </summary>
public sealed class AnimationSettings {

	private AnimationSettings() {
	}

	/// <summary>
	/// Gets the single instance of this class.
	/// </summary>
	public static AnimationSettings Instance { get; } = new AnimationSettings();

	/// <summary>
	/// Gets the duration of an emphasized entrance, such as key tips appearing.
	/// </summary>
	public TimeSpan EmphasizedEnterDuration { get; } = TimeSpan.FromMilliseconds(300);

	/// <summary>
	/// Gets the duration used when a change must appear at once, with no visible timing.
	/// </summary>
	public TimeSpan InstantDuration { get; } = TimeSpan.FromMilliseconds(1);

	/// <summary>
	/// Gets the duration of a standard entrance.
	/// </summary>
	public TimeSpan StandardEnterDuration { get; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets the easing of a standard entrance (decelerating).
	/// </summary>
	public Easing? StandardEnterEasing { get; } = new SplineEasing(0.1, 0.9, 0.2, 1.0);

	/// <summary>
	/// Gets the duration of a standard exit.
	/// </summary>
	public TimeSpan StandardExitDuration { get; } = TimeSpan.FromMilliseconds(150);

	/// <summary>
	/// Gets the easing of a standard exit (accelerating).
	/// </summary>
	public Easing? StandardExitEasing { get; } = new SplineEasing(0.7, 0.0, 1.0, 0.5);

	/// <summary>
	/// Gets the duration of a standard move from one place to another.
	/// </summary>
	public TimeSpan StandardMoveDuration { get; } = TimeSpan.FromMilliseconds(250);

	/// <summary>
	/// Gets the easing of a standard move (accelerating, then decelerating).
	/// </summary>
	public Easing? StandardMoveEasing { get; } = new SplineEasing(0.55, 0.55, 0.0, 1.0);

	/// <summary>
	/// Gets the duration of a value change, such as a progress or size change.
	/// </summary>
	public TimeSpan ValueChangeDuration { get; } = TimeSpan.FromMilliseconds(200);

	/// <summary>
	/// Gets the easing of a value change.
	/// </summary>
	public Easing? ValueChangeEasing { get; } = new SplineEasing(0.1, 0.9, 0.2, 1.0);

}
