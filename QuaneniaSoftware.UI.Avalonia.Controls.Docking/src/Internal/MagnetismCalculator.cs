using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Snaps the bounds of a floating window to the edges of the other floating windows.
/// </summary>
/// <remarks>
/// An edge snaps when it comes within the snap distance of an edge of another window: either to the same edge (aligned)
/// or to the facing edge, leaving the gap distance between the two windows.
/// </remarks>
internal static class MagnetismCalculator {

	/// <summary>
	/// Snaps the bounds of a moved floating window control.
	/// </summary>
	/// <param name="gap">The gap kept between facing edges.</param>
	/// <param name="snap">The snap distance.</param>
	/// <param name="windows">The floating windows of the dock site.</param>
	/// <param name="self">The window that moves.</param>
	/// <param name="bounds">The proposed bounds.</param>
	/// <returns>The snapped bounds.</returns>
	public static Rect Apply(double gap, double snap, IEnumerable<FloatingWindowControl>? windows, FloatingWindowControl self, Rect bounds)
		=> Move(gap, snap, GetOtherBounds(windows?.Cast<ISnapTarget>(), self), bounds);

	/// <summary>
	/// Snaps the bounds of a moved native floating window.
	/// </summary>
	/// <param name="gap">The gap kept between facing edges.</param>
	/// <param name="snap">The snap distance.</param>
	/// <param name="items">The other windows.</param>
	/// <param name="self">The window that moves.</param>
	/// <param name="bounds">The proposed bounds.</param>
	/// <returns>The snapped bounds.</returns>
	public static Rect GetDragRegionMagnetBounds(double gap, double snap, List<ISnapTarget>? items, ISnapTarget self, Rect bounds)
		=> Move(gap, snap, GetOtherBounds(items, self), bounds);

	/// <summary>
	/// Snaps one edge of a resized native floating window.
	/// </summary>
	/// <param name="gap">The gap kept between facing edges.</param>
	/// <param name="snap">The snap distance.</param>
	/// <param name="items">The other windows.</param>
	/// <param name="self">The window that is resized.</param>
	/// <param name="bounds">The proposed bounds.</param>
	/// <param name="value">The proposed coordinate of the edge.</param>
	/// <param name="side">The edge that moves.</param>
	/// <returns>The snapped coordinate, or <paramref name="value"/> when nothing is in reach.</returns>
	public static double GetDragRegionCoordinate(double gap, double snap, List<ISnapTarget>? items, ISnapTarget self, Rect bounds, double value, Dock side)
		=> SnapEdge(gap, snap, GetOtherBounds(items, self), bounds, value, side) ?? value;

	/// <summary>
	/// Snaps one edge of a resized floating window control.
	/// </summary>
	/// <param name="gap">The gap kept between facing edges.</param>
	/// <param name="snap">The snap distance.</param>
	/// <param name="windows">The floating windows of the dock site.</param>
	/// <param name="self">The window that is resized.</param>
	/// <param name="bounds">The proposed bounds.</param>
	/// <param name="value">The proposed coordinate of the edge.</param>
	/// <param name="side">The edge that moves.</param>
	/// <returns>The snapped coordinate, or <see langword="null"/> when nothing is in reach.</returns>
	public static double? GetSnapValue(double gap, double snap, IEnumerable<FloatingWindowControl>? windows, FloatingWindowControl self, Rect bounds, double value, Dock side)
		=> SnapEdge(gap, snap, GetOtherBounds(windows?.Cast<ISnapTarget>(), self), bounds, value, side);

	/// <summary>
	/// Returns the bounds of the windows other than the specified one.
	/// </summary>
	private static List<Rect> GetOtherBounds(IEnumerable<ISnapTarget>? items, ISnapTarget self)
		=> (items is null) ? new List<Rect>() : items.Where(x => (x is not null) && !ReferenceEquals(x, self)).Select(x => x.Bounds).ToList();

	/// <summary>
	/// Moves the bounds so that its nearest edges in reach snap, one axis at a time.
	/// </summary>
	private static Rect Move(double gap, double snap, List<Rect> others, Rect bounds) {
		if ((snap <= 0) || (others.Count == 0))
			return bounds;

		double? deltaX = null;
		double? deltaY = null;
		foreach (var other in others) {
			// Facing edges only snap when the windows overlap across the axis, while aligned edges snap too
			if (Overlaps(bounds.Top, bounds.Bottom, other.Top, other.Bottom, snap)) {
				deltaX = Nearest(deltaX, other.Right + gap - bounds.Left, snap);
				deltaX = Nearest(deltaX, other.Left - gap - bounds.Right, snap);
				deltaX = Nearest(deltaX, other.Left - bounds.Left, snap);
				deltaX = Nearest(deltaX, other.Right - bounds.Right, snap);
			}
			if (Overlaps(bounds.Left, bounds.Right, other.Left, other.Right, snap)) {
				deltaY = Nearest(deltaY, other.Bottom + gap - bounds.Top, snap);
				deltaY = Nearest(deltaY, other.Top - gap - bounds.Bottom, snap);
				deltaY = Nearest(deltaY, other.Top - bounds.Top, snap);
				deltaY = Nearest(deltaY, other.Bottom - bounds.Bottom, snap);
			}
		}

		return bounds.Translate(new Vector(deltaX ?? 0, deltaY ?? 0));
	}

	/// <summary>
	/// Returns the snapped coordinate of one moving edge, if any edge of another window is in reach.
	/// </summary>
	private static double? SnapEdge(double gap, double snap, List<Rect> others, Rect bounds, double value, Dock side) {
		if ((snap <= 0) || (others.Count == 0))
			return null;

		double? delta = null;
		var isHorizontal = (side == Dock.Left) || (side == Dock.Right);
		foreach (var other in others) {
			if (isHorizontal) {
				if (!Overlaps(bounds.Top, bounds.Bottom, other.Top, other.Bottom, snap))
					continue;
				delta = Nearest(delta, (side == Dock.Left ? other.Right + gap : other.Left - gap) - value, snap);
				delta = Nearest(delta, (side == Dock.Left ? other.Left : other.Right) - value, snap);
			}
			else {
				if (!Overlaps(bounds.Left, bounds.Right, other.Left, other.Right, snap))
					continue;
				delta = Nearest(delta, (side == Dock.Top ? other.Bottom + gap : other.Top - gap) - value, snap);
				delta = Nearest(delta, (side == Dock.Top ? other.Top : other.Bottom) - value, snap);
			}
		}

		return delta.HasValue ? value + delta.Value : null;
	}

	/// <summary>
	/// Returns whether two ranges overlap, or come within the snap distance of each other.
	/// </summary>
	private static bool Overlaps(double start, double end, double otherStart, double otherEnd, double snap)
		=> (start <= otherEnd + snap) && (end >= otherStart - snap);

	/// <summary>
	/// Returns the smaller of two deltas, when the candidate is in reach.
	/// </summary>
	private static double? Nearest(double? current, double candidate, double snap) {
		if (Math.Abs(candidate) > snap)
			return current;
		return (!current.HasValue || (Math.Abs(candidate) < Math.Abs(current.Value))) ? candidate : current;
	}

}
