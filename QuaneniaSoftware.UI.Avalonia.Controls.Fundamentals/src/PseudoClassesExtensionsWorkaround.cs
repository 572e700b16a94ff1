using Avalonia.Controls;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// A private-use class that provides workarounds related to pseudo-class usage.
/// </summary>
internal static class PseudoClassesExtensionsWorkaround
{
	public static void SetWorkaround(this IPseudoClasses classes, string name, bool value)
	{
		// An extension method can be called on a null receiver, so the check is explicit. A value
		// of true adds the class and false removes it.
		if (classes == null)
			throw new ArgumentNullException(nameof(classes));
		if (value)
			classes.Add(name);
		else
			classes.Remove(name);
	}
}
