using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a custom menu flyout that is used as a context menu for menu bars.
/// </summary>
public class BarMenuFlyout : MenuFlyout {

	/// <summary>
	/// Backing store for the <see cref="ItemContainerTemplateSelector"/> property.
	/// </summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
		BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<BarMenuFlyout>();

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuFlyout"/> class.
	/// </summary>
	public BarMenuFlyout() {
		// Applied only when the theme resource exists and holds a Boolean; otherwise the base
		// default stays.
		if (Application.Current?.TryFindResource(ThemeResourceKind.BarMenuFlyoutOverlayDismissEventPassThrough.ToResourceKey(), out object? resource) == true &&
			resource is Boolean passThrough)
			SetValue(PopupFlyoutBase.OverlayDismissEventPassThroughProperty, passThrough, BindingPriority.Style);
	}

	/// <inheritdoc />
	protected override Control CreatePresenter() {
		// Bindings keep the presenter in step with later changes on the flyout instead of copying
		// values once.
		return new BarMenuFlyoutPresenter() {
			[!BarMenuFlyoutPresenter.ItemContainerTemplateSelectorProperty] = this[!ItemContainerTemplateSelectorProperty],
			[!ItemContainerThemeProperty] = this[!ItemContainerThemeProperty],
			[!ItemTemplateProperty] = this[!ItemTemplateProperty],
			[!BarControlService.RootBarControlProperty] = this[!BarControlService.RootBarControlProperty],
			ItemsSource = (System.Collections.IEnumerable?)Items,
		};
	}

	/// <summary>
	/// Gets or sets the item container template selector.
	/// </summary>
	public IItemContainerTemplateSelector? ItemContainerTemplateSelector {
		get { return (IItemContainerTemplateSelector?)GetValue(ItemContainerTemplateSelectorProperty); }
		set { SetValue(ItemContainerTemplateSelectorProperty, value); }
	}
}
