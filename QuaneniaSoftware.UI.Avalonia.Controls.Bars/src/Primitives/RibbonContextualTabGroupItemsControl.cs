using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>Represents a container for <see cref="IRibbonContextualTabGroup"/> objects.</summary>
	public class RibbonContextualTabGroupItemsControl : ItemsControl
	{
		
		/// <summary>Clears the specified container of the content.</summary>
		protected override void ClearContainerForItemOverride(global::Avalonia.Controls.Control container)
		{
			base.ClearContainerForItemOverride(container);
			// Undoes the LayoutMode binding made in PrepareContainerForItemOverride before the
			// container is reused.
			BarsHelper.ClearCommonParentElementPropertyBindings(container, new global::Avalonia.AvaloniaProperty[]
			{
				Ribbon.LayoutModeProperty,
			});
		}
		
		/// <summary>Creates a container for the specified item.</summary>
		protected override global::Avalonia.Controls.Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		{
			var selector = BarControlService.GetItemContainerTemplateSelector(this);
			// A null selector or a null result from it falls back to a plain
			// RibbonContextualTabGroup.
			return (selector != null ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null) ?? new RibbonContextualTabGroup();
		}
		
		/// <summary>Gets whether control is its own container.</summary>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// Items that are already visuals serve as their own containers; all other items share
			// one default recycle key.
			if (item is not global::Avalonia.Visual)
			{
				recycleKey = DefaultRecycleKey;
				return true;
			}
			recycleKey = null;
			return false;
		}
		
		/// <summary>Invoked when an unhandled <see cref="P:Avalonia.Input.InputElement.AttachedToVisualTree" /> routed event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.</summary>
		protected override void OnAttachedToVisualTree(global::Avalonia.VisualTreeAttachmentEventArgs e)
		{
			base.OnAttachedToVisualTree(e);
			// Only a Ribbon root is asked to refresh its contextual groups; other roots are
			// ignored.
			if (this.Ribbon is Ribbon ribbon)
				ribbon.RequestUpdateContextualTabGroups();
		}
		
		/// <summary>Prepares the specified element to display the specified item.</summary>
		protected override void PrepareContainerForItemOverride(global::Avalonia.Controls.Control container, object? item, int index)
		{
			// Binding comes before the base call so the container already has the ribbon's
			// LayoutMode when the item is applied.
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, new global::Avalonia.AvaloniaProperty[]
			{
				Ribbon.LayoutModeProperty,
			});
			base.PrepareContainerForItemOverride(container, item, index);
		}
		
		/// <summary>Gets the parent Ribbon.</summary>
		private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;
	}
}
