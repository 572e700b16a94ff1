using System.Runtime.CompilerServices;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Provides shared functionality for bars controls.
/// </summary>
internal static class BarsHelper {
	/// <summary>
	/// The common properties that are bound from a parent element to a child object.
	/// </summary>
	private static readonly AvaloniaProperty[] commonProperties = new AvaloniaProperty[] {
		BarControlService.ItemContainerTemplateSelectorProperty,
		BarControlService.RootBarControlProperty,
		ThemeProperties.IsAnimationEnabledProperty
	};

	/// <summary>
	/// Binds the specified child object to common properties from the specified parent element.
	/// </summary>
	/// <param name="childObj">The child object.</param>
	/// <param name="parentElement">The parent element.</param>
	/// <param name="additionalProperties">An array of additional properties to bind from the parent element.</param>
	public static void BindToCommonPropertiesFromParentElement(this AvaloniaObject childObj, Visual? parentElement, params AvaloniaProperty[]? additionalProperties) {
		if (parentElement is null) return;
		if (childObj is null) return;
		var properties = additionalProperties is null 
			? commonProperties 
			: commonProperties.Union(additionalProperties);

		BindToPropertiesFromParentElement(childObj, parentElement, properties.ToArray());
	}

	/// <summary>
	/// Binds the specified child object to the specified properties from the specified parent element.
	/// </summary>
	/// <param name="childObj">The child object.</param>
	/// <param name="parentElement">The parent element.</param>
	/// <param name="properties">An array of properties to bind from the parent element.</param>
	public static void BindToPropertiesFromParentElement(this AvaloniaObject childObj, Visual? parentElement, params AvaloniaProperty[]? properties) {
		if (parentElement is null) return;
		if (childObj == null) return;

		if (properties is null) return;
		foreach (var property in properties) {
			if (property != null) {
				if (childObj is Visual childVisual)
					childVisual.BindToProperty(property, parentElement, property, BindingMode.OneWay);
				else
					childObj.SetValue(property, parentElement.GetValue(property));
			}
		}
	}

	/// <summary>
	/// Clears the bindings for the common parent element properties from the specified child object.
	/// </summary>
	/// <param name="childObj">The child object.</param>
	/// <param name="additionalProperties">An array of additional properties to bind from the parent element.</param>
	public static void ClearCommonParentElementPropertyBindings(this AvaloniaObject childObj, params AvaloniaProperty[]? additionalProperties) {
		if (childObj is null) return;
		var properties = additionalProperties is null 
			? commonProperties 
			: commonProperties.Union(additionalProperties);

		ClearParentElementPropertyBindings(childObj, properties.ToArray());
	}

	/// <summary>
	/// Clears the bindings for the specified properties from the specified child object.
	/// </summary>
	/// <param name="childObj">The child object.</param>
	/// <param name="properties">An array of properties to bind from the parent element.</param>
	public static void ClearParentElementPropertyBindings(this AvaloniaObject childObj, params AvaloniaProperty[]? properties) {
		if (childObj is null) return;
		if (properties is null) return;
		foreach (var property in properties) {
			if (property != null)
				childObj.ClearValue(property);
		}
	}

	/// <summary>
	/// Creates an control from the item that is suitable for use in an items control.
	/// </summary>
	/// <param name="templateSelector">The <see cref="IItemContainerTemplateSelector"/> to use for creating the control.</param>
	/// <param name="parentItemsControl">The parent items control for which the containers are being generated.</param>
	/// <param name="item">The item for which to create the container.</param>
	/// <returns>An instance of a container control to use for the item.</returns>
	public static Control? CreateItemsControlContainer(this IItemContainerTemplateSelector templateSelector, ItemsControl parentItemsControl, object item) {
		var itemTemplate = templateSelector?.SelectTemplate(item, parentItemsControl);
		if (itemTemplate is null) {
			if (item is Control itemControl) return itemControl;
		}

		if (itemTemplate is not null)
			return itemTemplate.Build(item);
		return null;
	}

	/// <summary>
	/// Executes the specified action on each of the items in the items control children.
	/// </summary>
	/// <typeparam name="T">The type of control being processed.</typeparam>
	/// <param name="itemsControl">The items control.</param>
	/// <param name="action">The action to execute on each control.</param>
	public static void ExecuteOnItemsControlChildren<T>(ItemsControl? itemsControl, Action<T> action) where T : Control {
		if (itemsControl is not null && action is not null) {
			for (var i = 0; i < itemsControl.Items.Count; i++) {
				// Handle when item itself is of type
				if (itemsControl.Items[i] is T itemAsT) {
					action(itemAsT);

				// Handle when item is not container
				} else {
					var childControl = itemsControl.ContainerFromIndex(i) as T;
					if (childControl is not null)
						action(childControl);
				}
			}
		}
	}

	/// <summary>
	/// Gets the root bar control visual ancestor.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <returns><see langword="null"/> if there is no ancestor.</returns>
	public static IRootBarControl? GetRootBarControlVisualAncestor(this Visual? element) {
		if (element is null) return null;

		foreach (var ascendantElement in element.GetVisualAncestors()) {
			if (ascendantElement is IRootBarControl barControl)
				return barControl;

			// See if within the overflow panel of a quick access toolbar
			if (ascendantElement is RibbonQuickAccessToolBarOverflowPanel ribbonOverflowPanel) {
				if (ribbonOverflowPanel.TemplatedParent is RibbonQuickAccessToolBar qat)
					return qat.Ribbon;

			// See if within the items presenter of a ribbon
			} else if (ascendantElement is ItemsPresenter { TemplatedParent: Ribbon ribbon })
				return ribbon;

			// See if within the overflow panel of a standalone toolbar
			else if (ascendantElement is StandaloneToolBarOverflowPanel { TemplatedParent: StandaloneToolBar toolBar })
				return toolBar;
		}

		return null;
	}

	/// <summary>
	/// Gets the view model for the specified item or item container.
	/// </summary>
	/// <param name="itemOrControl">The item or control containing the item.</param>
	/// <returns>The view model.</returns>
	public static object? GetViewModel(object? itemOrControl) {
		if (itemOrControl is Control control) {
			var itemsControl = ItemsControl.ItemsControlFromItemContainer(control);
			if (itemsControl is not null) {
				var value = itemsControl.ItemFromContainer(control);
				if ((value == AvaloniaProperty.UnsetValue) || (value == control))
					return null;
				return value;
			}
			return null;
		} else
			return itemOrControl;
	}

	/// <summary>
	/// Gets the spacer extent around the child.
	/// </summary>
	/// <param name="childElement">The child element.</param>
	/// <param name="beforeSpacerExtent">An output extent of the spacer that appears before the element.</param>
	/// <param name="afterSpacerExtent">An output extent of the spacer that appears after the element.</param>
	public static void GetSpacerExtentAroundChild(Control? childElement, out double beforeSpacerExtent, out double afterSpacerExtent) {
		beforeSpacerExtent = 0;
		afterSpacerExtent = 0;

		if (childElement is null) return;

		if (LayoutSettings.Instance.UserInterfaceDensity == UserInterfaceDensity.Spacious) {
			var panelSpacingSuggestion = BarControlService.GetPanelSpacingSuggestion(childElement);
			if (panelSpacingSuggestion.HasFlag(PanelSpacingSuggestion.Before))
				beforeSpacerExtent = 8;
			if (panelSpacingSuggestion.HasFlag(PanelSpacingSuggestion.After))
				afterSpacerExtent = 8;
		}
	}

	/// <summary>
	/// Transfers the value of a specified property to a child object.
	/// </summary>
	/// <typeparam name="T">The type of control being parsed.</typeparam>
	/// <param name="childObj">The child object.</param>
	/// <param name="property">The property.</param>
	/// <param name="value">The value.</param>
	public static void TransferPropertyValueToControlChild<T>(Control? childObj, AvaloniaProperty? property, object? value) where T : Control {
		if (childObj is T && property != null)
			childObj.SetValue(property, value);
	}

	/// <summary>
	/// Transfers the value of a specified property to all direct child containers of the items control.
	/// </summary>
	/// <typeparam name="T">The type of control being processed.</typeparam>
	/// <param name="itemsControl">The items control.</param>
	/// <param name="property">The property.</param>
	/// <param name="elementValueFunc">A function that returns the property value for an element.</param>
	public static void TransferPropertyValueToItemsControlChildren<T>(ItemsControl? itemsControl, AvaloniaProperty? property, Func<T, object?> elementValueFunc) where T : Control {
		if (itemsControl is not null) {
			// Iterate in reverse order to account for removed items
			for (var i = itemsControl.Items.Count - 1; i >= 0; i--) {
				if (itemsControl.ContainerFromIndex(i) is T childControl)
					childControl.SetValue(property!, elementValueFunc(childControl));
			}
		}
	}

	/// <summary>
	/// Validates the specified bar container.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	/// <exception cref="ArgumentException">The specified container is not valid.</exception>
	public static void ValidateContainerForDefaultContext(Control? container) {
		Type? replacementContainerType = container switch {
			BarMenuControlWrapper => null,

			BarMenuGallery => (container is RibbonGroup) ? typeof(RibbonGallery) : typeof(BarComboBox),

			BarMenuHeading => null,
			BarSplitMenuItem splitMenuItem => splitMenuItem.IsCheckable ? typeof(BarSplitToggleButton) : typeof(BarSplitButton),
			BarMenuItem menuItem => menuItem.HasSubMenu ? typeof(BarPopupButton) : (menuItem.IsCheckable ? typeof(BarToggleButton) : typeof(BarButton)),

			_ => null
		};

		if (replacementContainerType is not null)
			throw new ArgumentException($"The control '{container}' (type '{container!.GetType().Name}') cannot be used within a bar or ribbon context.  Please use the '{replacementContainerType.Name}' control instead.");
	}

	/// <summary>
	/// Validates the specified menu container.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	/// <exception cref="ArgumentException">The specified container is not valid.</exception>
	public static void ValidateContainerForMenuContext(Control? container) {
		if ((container is MenuItem menuItem) && (menuItem.Header is not null) && (menuItem.DataContext is Control menuItemControl))
			container = menuItemControl;

		Type? replacementContainerType = container switch {
			BarSplitToggleButton => typeof(BarSplitMenuItem),
			BarSplitButton => typeof(BarSplitMenuItem),

			BarCheckBox => typeof(BarMenuItem),
			BarToggleButton => typeof(BarMenuItem),
			BarButton => typeof(BarMenuItem),
			BarPopupButton => typeof(BarMenuItem),

			BarComboBox => typeof(BarMenuGallery),
			RibbonGallery => typeof(BarMenuGallery),

			_ => null
		};

		if (replacementContainerType is not null)
			throw new ArgumentException($"The control '{container}' (type '{container!.GetType().Name}') cannot be used within a menu context.  Please use the '{replacementContainerType.Name}' control instead.");
	}

	/// <summary>
	/// Validates the specified toolbar container.
	/// </summary>
	/// <param name="container">The container to validate.</param>
	/// <exception cref="ArgumentException">The specified container is not valid.</exception>
	public static void ValidateContainerForToolBarContext(Control? container) {
		if (container is RibbonTabItem or RibbonGroup or RibbonControlGroup or RibbonMultiRowControlGroup)
			throw new ArgumentException($"The control '{container}' (type '{container.GetType().Name}') cannot be used within a toolbar context.  Please place its contained controls directly within the toolbar instead.");
		else
			ValidateContainerForDefaultContext(container);
	}
}
