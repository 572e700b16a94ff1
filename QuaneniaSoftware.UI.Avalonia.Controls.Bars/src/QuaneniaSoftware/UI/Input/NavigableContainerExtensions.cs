using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Input {

static class NavigableContainerExtensions {
	private static IInputElement? GetControlInDirectionForOrientedPanel(this INavigableContainer container, NavigationDirection direction, Control? from, Orientation orientation, Predicate<Control>? childPredicate) {
		// Only Panel containers are searched; any other container yields null, as do directions
		// not handled here (such as PageUp and PageDown).
		if (container is Panel panel) {
			bool horz = orientation == Orientation.Horizontal;
			// A null or non-child from gives -1, so Next and Right start at the first child and
			// Previous and Up find nothing.
			int index = (from == null) ? -1 : panel.Children.IndexOf(from);

			childPredicate ??= _ => true;
			switch (direction) {
				case NavigationDirection.First:
					return panel.Children.Where(c => childPredicate(c)).FirstOrDefault();
				case NavigationDirection.Last:
					return panel.Children.Where(c => childPredicate(c)).LastOrDefault();
				case NavigationDirection.Next:
					// Skip(index + 1) starts just after from; with index -1 this scans from the
					// first child.
					return panel.Children.Skip(index + 1).Where(c => childPredicate(c)).FirstOrDefault();
				case NavigationDirection.Previous:
					// Take(index) keeps only children before from; with index -1 or 0 it is empty
					// and the result is null.
					return panel.Children.Take(index).Where(c => childPredicate(c)).LastOrDefault();
				case NavigationDirection.Left:
					// Left and Right only move along a horizontal panel; on a vertical one they
					// return null and the caller handles it.
					return horz ? panel.Children.Take(index).Where(c => childPredicate(c)).LastOrDefault() : null;
				case NavigationDirection.Right:
					return horz ? panel.Children.Skip(index + 1).Where(c => childPredicate(c)).FirstOrDefault() : null;
				case NavigationDirection.Up:
					// Up and Down only move along a vertical panel; on a horizontal one they
					// return null.
					return !horz ? panel.Children.Take(index).Where(c => childPredicate(c)).LastOrDefault() : null;
				case NavigationDirection.Down:
					return !horz ? panel.Children.Skip(index + 1).Where(c => childPredicate(c)).FirstOrDefault() : null;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the <see cref="IInputElement"/> found in a specified direction.
	/// </summary>
	/// <param name="container">An <see cref="INavigableContainer"/> to search through.</param>
	/// <param name="direction">The <see cref="NavigationDirection"/> to search.</param>
	/// <param name="from">
	/// An <see cref="IInputElement"/> relative to which input is searched for. May be <see langword="null"/>.
	/// </param>
	/// <param name="wrap">
	/// <see langword="true"/> to return the first element in the specified direction if an element isn't found; otherwise, <see langword="false"/>.
	/// </param>
	/// <param name="childPredicate">The available children for stepping.  If <see langword="null"/>, all children are choices for input.</param>
	/// <returns>
	/// The first <see cref="IInputElement"/> with a given input in the specified direction.
	/// Return is <see langword="null"/> if there is no element in the specified direction.
	/// </returns>
	public static IInputElement? GetControlInDirectionForOrientedPanel(this INavigableContainer container, NavigationDirection direction, IInputElement? from, bool wrap, Predicate<Control>? childPredicate = null) {
		// Containers that do not expose an orientation are treated as vertical, so only Up, Down,
		// Previous and Next move within them.
		Orientation orientation = (container as IOrientedElement)?.Orientation ?? Orientation.Vertical;
		return GetControlInDirectionForPanel(container, direction, from, wrap, orientation, childPredicate);
	}

	/// <summary>
	/// Returns the <see cref="IInputElement"/> found for a provided <paramref name="orientation"/> of elements in a specified direction.
	/// </summary>
	/// <param name="container">An <see cref="INavigableContainer"/> to search through.</param>
	/// <param name="direction">The <see cref="NavigationDirection"/> to search.</param>
	/// <param name="from">
	/// An <see cref="IInputElement"/> relative to which input is searched for. May be <see langword="null"/>.
	/// </param>
	/// <param name="wrap">
	/// <see langword="true"/> to return the first element in the specified direction if an element isn't found; otherwise, <see langword="false"/>.
	/// </param>
	/// <param name="orientation">
	/// The <see cref="Orientation"/> to use.
	/// </param>
	/// <param name="childPredicate">The available children for stepping.  If <see langword="null"/>, all children are choices for input.</param>
	/// <returns>
	/// The first <see cref="IInputElement"/> with a given input in the specified direction.
	/// Return is <see langword="null"/> if there is no element in the specified direction.
	/// </returns>
	public static IInputElement? GetControlInDirectionForPanel(this INavigableContainer container, NavigationDirection direction, IInputElement? from, bool wrap, Orientation orientation, Predicate<Control>? childPredicate = null) {
		// The first search follows the panel order from the current child; wrapping is tried only
		// when it finds nothing.
		IInputElement? retVal = GetControlInDirectionForOrientedPanel(container, direction, from as Control, orientation, childPredicate);
		// Wrapping jumps to the opposite end: moving back wraps to the last allowed child, moving
		// forward wraps to the first.
		if ((retVal == null) && wrap) {
			bool horz = orientation == Orientation.Horizontal;
			switch (direction) {
				case NavigationDirection.Left:
					// Cross-axis directions do not wrap, which keeps a vertical panel from jumping
					// ends on Left or Right.
					if (horz)
						retVal = GetControlInDirectionForOrientedPanel(container, NavigationDirection.Last, null, orientation, childPredicate);
					break;
				case NavigationDirection.Right:
					if (horz)
						retVal = GetControlInDirectionForOrientedPanel(container, NavigationDirection.First, null, orientation, childPredicate);
					break;
				case NavigationDirection.Previous:
				// PageUp never matches in the first search, so with wrap set it always gives the
				// last child; without wrap it gives null.
				case NavigationDirection.PageUp:
					retVal = GetControlInDirectionForOrientedPanel(container, NavigationDirection.Last, null, orientation, childPredicate);
					break;
				case NavigationDirection.Up:
					if (!horz)
						retVal = GetControlInDirectionForOrientedPanel(container, NavigationDirection.Last, null, orientation, childPredicate);
					break;
				case NavigationDirection.Next:
				// PageDown never matches in the first search, so with wrap set it always gives the
				// first child; without wrap it gives null.
				case NavigationDirection.PageDown:
					retVal = GetControlInDirectionForOrientedPanel(container, NavigationDirection.First, null, orientation, childPredicate);
					break;
				case NavigationDirection.Down:
					if (!horz)
						retVal = GetControlInDirectionForOrientedPanel(container, NavigationDirection.First, null, orientation, childPredicate);
					break;
			}
		}
		return retVal;
	}
}

}
