using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Media.Transformation;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using System;
using System.Diagnostics.CodeAnalysis;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents an element that supports the right-click context menu infrastructure.
	/// </summary>
	public class BarMenuFlyoutPresenter : MenuFlyoutPresenter
	{
		/// <summary>
		/// Identifies the <see cref="ItemContainerTemplateSelector"/> styled property.
		/// </summary>
		public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
			BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMenuFlyoutPresenter>();

		/// <summary>
		/// Default panel is a BarMenuPanel; a value set on the instance or by a style still
		/// replaces it.
		/// </summary>
		static BarMenuFlyoutPresenter()
		{
			// Set the IsMenuItemHost property
			BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarMenuFlyoutPresenter>(true);

			// Don't allow context menus within the presenter
			BarControlService.AllowContextMenuProperty.OverrideDefaultValue<BarMenuFlyoutPresenter>(false);

			// Provide a BarMenuPanel as the default
			ItemsPanelProperty.OverrideDefaultValue(typeof(BarMenuFlyoutPresenter), new FuncTemplate<Panel>(() => new BarMenuPanel()));
		}

		/// <inheritdoc />
		protected override void ClearContainerForItemOverride(Control container)
		{
			if (container is not null)
			{
				// Remove common property set
				BarsHelper.ClearCommonParentElementPropertyBindings(container, Array.Empty<AvaloniaProperty>());
			}

			// Bindings are cleared before the base cleanup, undoing the preparation steps in
			// reverse order.
			base.ClearContainerForItemOverride(container);
		}

		/// <inheritdoc />
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		{
			// Use the ItemContainerTemplateSelector, if provided
			var itemContainerTemplateSelector = this.ItemContainerTemplateSelector;
			// With no selector, or a selector that yields no control, the container stays null and
			// the item-based fallback below decides.
			var container = (itemContainerTemplateSelector is not null) ? BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) : null;

			// Wrap any control that is wrappable
			container = BarMenuControlWrapper.WrapContainer(container);
			// A selector result is only kept if non-null after wrapping; otherwise the item itself
			// is checked, and a plain BarMenuItem is the final default.
			if (container is not null)
				return container;

			// Look for wrappable items or fallback to base behavior
			return BarMenuControlWrapper.WrapItem(item) ?? new BarMenuItem();
		}

		/// <summary>
		/// Gets or sets an <see cref="ItemContainerTemplateSelector"/> to be set on child controls when they are added to the <see cref="MenuFlyoutPresenter"/>.
		/// </summary>
		/// <value>
		/// An <see cref="ItemContainerTemplateSelector"/> to be set on child items when they are added. The default value is <see langword="null" />.
		/// </value>
		public IItemContainerTemplateSelector? ItemContainerTemplateSelector
		{
			get => GetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty);
			set => SetValue<IItemContainerTemplateSelector?>(ItemContainerTemplateSelectorProperty, value);
		}

		/// <inheritdoc />
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// Items that are themselves menu controls, or that need no container, get a null
			// recycle key and are never pooled; reusing one could hand out a control that already
			// has a visual parent elsewhere.
			if (!base.NeedsContainerOverride(item, index, out _) || (item is AvaloniaObject obj && BarControlService.GetIsMenuControl(obj)))
			{
				// A Control that is directly in the ItemContainerDependent item list should not be considered
				// for re-use.  Otherwise we cause possible issues if the user moves those controls around
				// by adding it to other controls because we will reuse them from our pool and there will
				// already be a visual parent set.
				recycleKey = null;
				return false;
			}
			else
			{
				// All other containers share the default key, so any pooled container may be
				// reused for any item.
				recycleKey = ItemsControl.DefaultRecycleKey;
				return true;
			}
		}

		/// <inheritdoc />
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			// Validation runs before the bindings and the base preparation, so an unsuitable
			// container is rejected before anything is attached to it.
			BarsHelper.ValidateContainerForMenuContext(container);

			// Set common property bindings that are inherited
			BarsHelper.BindToCommonPropertiesFromParentElement(container, this, Array.Empty<AvaloniaProperty>());

			base.PrepareContainerForItemOverride(container, item, index);
		}

		/// <inheritdoc />
		protected override Type StyleKeyOverride => typeof(MenuFlyoutPresenter);
	}
}
