/*
 * Adds the given pseudo-class name to the set when the flag is true, and removes it when the flag
 * is false.
 */
using System;
using Avalonia.Controls;
using Avalonia.Reactive;
using Avalonia.Styling;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

internal static class PseudoClassesExtensionsWorkaround {

	public static void SetWorkaround(this IPseudoClasses classes, string name, bool value)
	{

		// A null set is rejected with ArgumentNullException before any change is made.
		if (classes == null)
			throw new ArgumentNullException(nameof(classes));
		if (value) {
			classes.Add(name);
		}
		else {
			classes.Remove(name);
		}
	}
}
