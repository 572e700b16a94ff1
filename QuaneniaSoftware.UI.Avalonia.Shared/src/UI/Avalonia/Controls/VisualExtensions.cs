using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides focus and layout helper methods for <see cref="Visual"/> objects.
/// </summary>
public static class VisualExtensions {

	/// <summary>
	/// Returns the first visual descendant, in depth-first order, that can take keyboard focus.
	/// </summary>
	/// <param name="visual">The visual whose descendants are searched.</param>
	/// <returns>The first focusable <see cref="InputElement"/>, or <c>null</c> if there is none.</returns>
	public static InputElement? GetFirstFocusableVisualDescendant(this Visual visual)
		=> FindFirstDescendant(visual, e => e.Focusable);

	/// <summary>
	/// Returns the first visual descendant, in depth-first order, that can take keyboard focus and is a tab stop.
	/// </summary>
	/// <param name="visual">The visual whose descendants are searched.</param>
	/// <returns>The first focusable tab stop <see cref="InputElement"/>, or <c>null</c> if there is none.</returns>
	public static InputElement? GetFirstTabStopVisualDescendant(this Visual visual)
		=> FindFirstDescendant(visual, e => e.Focusable && KeyboardNavigation.GetIsTabStop(e));

	/// <summary>
	/// Invalidates the measure of every visual created by the template of the specified visual, and of the visual itself.
	/// </summary>
	/// <param name="visual">The visual whose template is walked.</param>
	public static void InvalidateMeasureForAllVisualsInSameTemplate(this Visual visual) {
		(visual as Layoutable)?.InvalidateMeasure();
		foreach (var descendant in visual.GetVisualDescendants())
			if ((descendant is Layoutable layoutable) && (layoutable.TemplatedParent == visual))
				layoutable.InvalidateMeasure();
	}

	/// <summary>
	/// Invalidates the measure of the specified visual and of each visual ancestor up to the first ancestor of type
	/// <typeparamref name="TAncestor"/>.
	/// </summary>
	/// <typeparam name="TAncestor">The type (class or interface) of the ancestor that ends the path.</typeparam>
	/// <param name="visual">The visual that starts the path.</param>
	/// <param name="includeAncestor">Whether the ancestor that ends the path is invalidated too.</param>
	public static void InvalidateMeasureForVisualAncestorPath<TAncestor>(this Visual visual, bool includeAncestor = false) where TAncestor : class {
		for (Visual? current = visual; current is not null; current = current.GetVisualParent()) {
			if (current is TAncestor) {
				if (includeAncestor)
					(current as Layoutable)?.InvalidateMeasure();
				break;
			}
			(current as Layoutable)?.InvalidateMeasure();
		}
	}

	/// <summary>
	/// Gets whether the keyboard focus is on the specified visual or within it, including within popups that it owns.
	/// </summary>
	/// <param name="visual">The visual to examine.</param>
	/// <returns><c>true</c> if the focus is within the visual; otherwise <c>false</c>.</returns>
	public static bool IsFocusWithin(this Visual visual) {
		var focusedElement = TopLevel.GetTopLevel(visual)?.FocusManager?.GetFocusedElement();
		if (focusedElement is not Visual focusedVisual)
			return false;

		// Focus inside a popup is not a visual descendant, so the logical tree is checked as well
		return (focusedVisual == visual)
			|| visual.IsVisualAncestorOf(focusedVisual)
			|| ((visual is ILogical logical) && (focusedVisual is ILogical focusedLogical) && logical.IsLogicalAncestorOf(focusedLogical));
	}

	private static InputElement? FindFirstDescendant(Visual visual, Func<InputElement, bool> predicate) {
		foreach (var child in visual.GetVisualChildren()) {
			if (!child.IsVisible)
				continue;
			if ((child is InputElement element) && element.IsEffectivelyEnabled && predicate(element))
				return element;
			if (FindFirstDescendant(child, predicate) is { } result)
				return result;
		}
		return null;
	}

}
