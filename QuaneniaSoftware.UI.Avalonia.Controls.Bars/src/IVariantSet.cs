using System.Collections.Generic;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a variant made of several <see cref="ISizeVariant"/> instances that apply together, in one step.
/// </summary>
public interface IVariantSet : IVariant {
	/// <summary>
	/// Gets the size variants of the set.
	/// </summary>
	IEnumerable<ISizeVariant> SizeVariants { get; }
}
