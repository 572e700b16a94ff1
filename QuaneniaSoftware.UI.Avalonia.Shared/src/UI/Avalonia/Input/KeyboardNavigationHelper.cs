using Avalonia;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// Provides keyboard navigation restricted to the visual subtree of a root.
/// </summary>
public static class KeyboardNavigationHelper {

	/// <summary>
	/// Returns the element that keyboard focus moves to from an element, searching only the visual subtree of a root.
	/// </summary>
	/// <param name="element">The element focus moves from.</param>
	/// <param name="direction">
	/// The direction: <see cref="NavigationDirection.Next"/>, <see cref="NavigationDirection.Previous"/>, <see cref="NavigationDirection.First"/>
	/// and <see cref="NavigationDirection.Last"/> follow the visual tree order; the arrow directions pick the nearest element on that side.
	/// </param>
	/// <param name="root">The root whose descendants can receive focus.</param>
	/// <returns>The next element, or <see langword="null"/> when there is none (the search does not wrap).</returns>
	public static IInputElement? GetNext(IInputElement element, NavigationDirection direction, Visual root) {
		if (root is null)
			return null;

		// The visuals of the subtree in tree order; the start element keeps its place even when it cannot take focus.
		var elementVisual = element as Visual;
		var ordered = new List<Visual>();
		var elementIndex = -1;
		foreach (var visual in root.GetVisualDescendants()) {
			if (ReferenceEquals(visual, elementVisual)) {
				elementIndex = ordered.Count;
				ordered.Add(visual);
			}
			else if (IsCandidate(visual)) {
				ordered.Add(visual);
			}
		}

		switch (direction) {
			case NavigationDirection.First:
				return ordered.Where(v => !ReferenceEquals(v, elementVisual) || IsCandidate(v)).FirstOrDefault() as IInputElement;
			case NavigationDirection.Last:
				return ordered.Where(v => !ReferenceEquals(v, elementVisual) || IsCandidate(v)).LastOrDefault() as IInputElement;
			case NavigationDirection.Next:
				return elementIndex < 0 ? ordered.FirstOrDefault() as IInputElement : ordered.Skip(elementIndex + 1).FirstOrDefault() as IInputElement;
			case NavigationDirection.Previous:
				return elementIndex < 0 ? null : ordered.Take(elementIndex).LastOrDefault() as IInputElement;
			case NavigationDirection.Left:
			case NavigationDirection.Right:
			case NavigationDirection.Up:
			case NavigationDirection.Down:
				return elementVisual is null ? null : GetNearestInDirection(elementVisual, direction, root, ordered);
			default:
				return null;
		}
	}

	private static IInputElement? GetNearestInDirection(Visual element, NavigationDirection direction, Visual root, List<Visual> candidates) {
		if (GetBoundsIn(element, root) is not { } elementBounds)
			return null;

		var from = ToRightward(elementBounds, direction);
		IInputElement? best = null;
		var bestScore = double.MaxValue;
		foreach (var candidate in candidates) {
			if (ReferenceEquals(candidate, element) || candidate.IsVisualAncestorOf(element) || element.IsVisualAncestorOf(candidate))
				continue;
			if (GetBoundsIn(candidate, root) is not { } candidateBounds)
				continue;

			// The candidate's center must lie beyond the element's edge on the side of the direction.
			var to = ToRightward(candidateBounds, direction);
			if (to.Center.X <= from.Right)
				continue;

			// Elements in line with the start (no cross gap) win over nearer ones that are off to the side.
			var gap = Math.Max(0, to.Left - from.Right);
			var crossGap = Math.Max(0, Math.Max(to.Top - from.Bottom, from.Top - to.Bottom));
			var score = gap + crossGap * 4 + Math.Abs(to.Center.Y - from.Center.Y) / 1000;
			if (score < bestScore) {
				bestScore = score;
				best = candidate as IInputElement;
			}
		}
		return best;
	}

	private static Rect? GetBoundsIn(Visual visual, Visual root) {
		var transform = visual.TransformToVisual(root);
		return transform is { } matrix ? new Rect(visual.Bounds.Size).TransformToAABB(matrix) : null;
	}

	/// <summary>
	/// Mirrors and turns a rectangle so that the specified direction points right.
	/// </summary>
	private static Rect ToRightward(Rect rect, NavigationDirection direction) => direction switch {
		NavigationDirection.Left => new Rect(-rect.Right, rect.Top, rect.Width, rect.Height),
		NavigationDirection.Up => new Rect(-rect.Bottom, rect.Left, rect.Height, rect.Width),
		NavigationDirection.Down => new Rect(rect.Top, rect.Left, rect.Height, rect.Width),
		_ => rect,
	};

	private static bool IsCandidate(Visual visual)
		=> visual is InputElement { Focusable: true, IsEffectivelyEnabled: true, IsEffectivelyVisible: true };

}
