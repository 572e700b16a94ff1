using Avalonia;
using Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Arranges and overflows toolbar items horizontally in a single row in a <see cref="StandaloneToolBarControl" />.
	/// </summary>
	public class StandaloneToolBarPanel : OverflowingItemsControlPanel
	{
		/// <summary>
		/// Applies the variant size to the specified child element based on the variant size settings of the template.
		/// </summary>
		/// <param name="childElement">The child element to apply the variant size to.</param>
		protected override void ApplyVariantSize(Control childElement)
		{
			// Get the variant size item interface
			if (childElement is IVariantSizeItem eVariantSizeItem)
			{
				// Get the variant size container interface
				if (this.ItemsControl is IVariantSizeItemContainer eContainer)
				{
					// Overflowed toolbar items never use the large size: an item gets Medium when
					// the container supports it, and Small otherwise.
					if (eVariantSizeItem.IsVariantSizeSupported(eContainer, VariantSize.Medium))
						eVariantSizeItem.VariantSize = VariantSize.Medium;
					else
						eVariantSizeItem.VariantSize = VariantSize.Small;
				}
			}
		}
	}
}
