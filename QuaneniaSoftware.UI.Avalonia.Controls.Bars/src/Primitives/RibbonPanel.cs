using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using System;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a panel for display <see cref="Ribbon"/> items.
/// </summary>
[ToolboxItem(false)]
public class RibbonPanel : Panel
{
	/// <summary>
	/// Gets the templated parent.
	/// </summary>
	private Ribbon Ribbon => this.TemplatedParent as Ribbon;

	/// <inheritdoc />
	protected override Size MeasureOverride(Size availableSize)
	{
		// Get the base panel measurement
		var result = base.MeasureOverride(availableSize);
		
		// The height is raised to at least ItemsPresenterMinHeight, so a measurement of 40 against
		// a minimum of 92 reports 92, while the width is left as measured.
		var ribbon = this.Ribbon;
		// Outside a Ribbon template the panel reports only the base measurement.
		if (ribbon != null)
			result = result.WithHeight(Math.Max(result.Height, ribbon.ItemsPresenterMinHeight));

		return result;
	}
}
