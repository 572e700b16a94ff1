using Avalonia;
using Avalonia.Controls.Presenters;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Media;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Provides cloning services for bars objects.
	/// </summary>
	public class BarsCloneService : CloneServiceBase
	{
		/// <summary>
		/// When overridden in a derived class, provides customized cloning for the specified object.
		/// </summary>
		/// <param name="original">The original object.</param>
		/// <param name="options">The <see cref="CloneOptions"/>.</param>
		/// <param name="defaultType">The default type to create when cloning may cause infinite recursion.</param>
		/// <returns>The cloned instance or <see langword="null"/> if the object could not be cloned.</returns>
		[global::System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected override object CreateCloneCore(object original, CloneOptions options, [global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMembers(global::System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type defaultType)
		{
			// A null options argument becomes a fresh default instance, so the code below can read
			// and write CloneType without null checks.
			if (options == null)
				options = new CloneOptions();

			var cloneObj = base.CreateCloneCore(original, options, defaultType);

			// Specialized handling for menu gallery hosts
			var sourceHeaderedControl = original as BarMenuGalleryHostBase;
			var targetParentControl = cloneObj as BarMenuItem;
			if ((sourceHeaderedControl != null) && (targetParentControl != null))
			{
				// The menu item shows the gallery and the surrounding items as its own children,
				// so any items source or template carried over by the base clone is cleared first.
				targetParentControl.ItemsSource = null;
				targetParentControl.ItemTemplate = null;

				// Create the gallery
				Type cloneType = options.CloneType;
				// Asking for a clone of the host itself with CloneType forced to BarMenuGallery
				// gives the gallery that sits inside the menu item.
				options.CloneType = typeof(BarMenuGallery);
				var galleryControl = base.CreateCloneCore(original, options, null) as BarMenuGallery;
				// The caller's CloneType is put back right away, because the same options object
				// is passed to the clones of the above and below items and to later calls.
				options.CloneType = cloneType;

				if (galleryControl != null)
				{
					var propertyList = new AvaloniaProperty[] { BarMenuGalleryHostBase.MaxMenuColumnCountProperty };
					foreach (var sourceProperty in propertyList)
					{
						// Transfer values that were not explicitly assigned
						if (!this.IsPropertyExplicitlyAssigned(sourceHeaderedControl, sourceProperty))
						{
							var targetProperty = this.ResolveTargetAvaloniaProperty(sourceHeaderedControl, galleryControl, sourceProperty);
							if (targetProperty != null)
							{
								// Copied as a local value so it takes precedence over style values
								// on the gallery.
								galleryControl.SetValue(targetProperty, ((AvaloniaObject)sourceHeaderedControl).GetValue(sourceProperty), BindingPriority.LocalValue);
							}
						}
					}
				}

				// Check if above
				if (sourceHeaderedControl.AboveMenuItems != null)
				{
					// Only visual items are cloned; plain data entries in these collections are
					// skipped. Items whose clone comes back null are dropped.
					foreach (var item in sourceHeaderedControl.AboveMenuItems.OfType<Visual>())
					{
						object clonedItem = base.CreateCloneCore(item, options, null);
						if (clonedItem != null)
						{
							((ItemsControl)targetParentControl).Items.Add(clonedItem);
						}
					}
				}

				// Child order is fixed: above items, then the gallery, then below items. If the
				// gallery clone failed, the above and below items still appear.
				if (galleryControl != null)
					((ItemsControl)targetParentControl).Items.Add(galleryControl);

				// Check if below
				if (sourceHeaderedControl.BelowMenuItems != null)
				{
					foreach (var item in sourceHeaderedControl.BelowMenuItems.OfType<Visual>())
					{
						object clonedItem = base.CreateCloneCore(item, options, null);
						if (clonedItem != null)
						{
							((ItemsControl)targetParentControl).Items.Add(clonedItem);
						}
					}
				}

				// Returns early, so a gallery host never gets the checkbox toggle type below.
				return cloneObj;
			}

			// Toggle buttons become checkable menu items
			if ((original is BarToggleButton) || (original is ToggleButton))
			{
				// Only clones that are MenuItem instances get the checkbox behavior; other clone
				// types of a toggle button are left as they are.
				if (cloneObj is MenuItem menuItem)
					menuItem.ToggleType = MenuItemToggleType.CheckBox;
			}

			return cloneObj;
		}

		/// <summary>
		/// When overridden in a derived class, gets whether the specified property should not be transferred to the clone.
		/// </summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target object.</param>
		/// <param name="property">The property.</param>
		/// <returns><c>true</c> if the specified property should not be transferred; otherwise, <c>false</c>.</returns>
		protected override bool IsTransferableProperty(object source, object target, AvaloniaProperty property)
		{
			// Check for generally read-only properties
			if (property == BarControlService.HasLabelProperty ||
				property == BarControlService.RootBarControlProperty ||
				property == BarControlService.VariantSizeProperty ||
				property == ExternalHeaderPresenter.ExternalHeaderPresenterProperty ||
				property == ExternalHeaderPresenter.SourceElementProperty ||
				property == Ribbon.LayoutModeProperty ||
				(property.Name == "AnimationRunner") ||
				(property.Name == "CurrentAnimatedBounds") ||
				(property.Name == "TargetBounds"))
				return false;

			// Call base
			return base.IsTransferableProperty(source, target, property);
		}

		/// <summary>
		/// When overridden in a derived class, resolves the targeted <see cref="AvaloniaProperty"/> for the specified object.
		/// </summary>
		/// <returns>The targeted <see cref="AvaloniaProperty"/>.</returns>
		/// <remarks>
		/// Targeted properties support property mixins, allowing a property value to be set on a property other than the one it was cloned from.
		/// </remarks>
		protected override AvaloniaProperty ResolveTargetAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty)
		{
			// Bar buttons, popup buttons and bar menu items store their text and icon in the
			// BarControlService attached properties. Other menu items use Header and Icon instead.
			bool IsTransformableRibbonControl(object item)
			{
				return (item is BarButton) || (item is BarPopupButton) || (item is BarMenuItem);
			}

			var isSourceTransformable = IsTransformableRibbonControl(source);
			var isTargetTransformable = IsTransformableRibbonControl(target);

			// Mapping only applies when exactly one side is a bar control. When both sides are the
			// same kind, properties fall through to the base mapping unchanged.
			if (!isSourceTransformable && isTargetTransformable)
			{
				// Header text to label
				if ((sourceProperty == HeaderedItemsControl.HeaderProperty) &&
					(source.GetValue(HeaderedItemsControl.HeaderProperty) is string))
					return BarControlService.LabelProperty;

				// Image icon to small icon
				if (sourceProperty == MenuItem.IconProperty)
				{
					// Only an Image with a source can be turned into a small icon. Any other icon
					// content is left to the base mapping.
					var iconElement = source.GetValue(MenuItem.IconProperty) as Image;
					if (iconElement?.Source != null)
						return BarControlService.SmallIconProperty;
				}
			}
			else if (isSourceTransformable && !isTargetTransformable && (target is MenuItem))
			{
				// Label to header
				if (sourceProperty == BarControlService.LabelProperty)
					return HeaderedItemsControl.HeaderProperty;

				// Small icon to icon
				if (sourceProperty == BarControlService.SmallIconProperty)
					return MenuItem.IconProperty;
			}

			// Input gestures
			if ((sourceProperty == MenuItem.InputGestureProperty) && !(target is MenuItem))
				return BarControlService.InputGestureProperty;
			// Gestures and checked state map by target kind alone, so they carry over even between
			// two plain menu items or two bar controls.
			if ((sourceProperty == BarControlService.InputGestureProperty) && (target is MenuItem))
				return MenuItem.InputGestureProperty;

			// Checked state
			if ((sourceProperty == MenuItem.IsCheckedProperty) && !(target is MenuItem))
				return BarControlService.IsCheckedProperty;
			if ((sourceProperty == BarControlService.IsCheckedProperty) && (target is MenuItem))
				return MenuItem.IsCheckedProperty;

			// Returning null keeps a content control's content from becoming the menu item's
			// content.
			if (target is BarMenuItem)
			{
				// Content is not transferred to menu items
				if ((source is ContentControl) && (sourceProperty == ContentControl.ContentProperty))
					return null;
			}
			else if (target is BarMenuGallery)
			{
				// Each menu-specific host setting lands on the matching plain property of the
				// gallery; for example, MaxMenuColumnCount becomes MaxColumnCount.
				if ((sourceProperty == BarMenuGalleryHostBase.AreSurroundingSeparatorsAllowedOnMenuProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.AreSurroundingSeparatorsAllowedProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.CanFilterOnMenuProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.CanFilterProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.CategoryHeaderTemplateProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.CategoryHeaderTemplateProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.CanCategorizeOnMenuProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.CanCategorizeProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.HasCategoryHeadersOnMenuProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.HasCategoryHeadersProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.ItemTemplateSelectorProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.ItemTemplateSelectorProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.MaxMenuColumnCountProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.MaxColumnCountProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.MinMenuColumnCountProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.MinColumnCountProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.MenuResizeModeProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.ResizeModeProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.SelectedFilterCategoryProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.SelectedFilterCategoryProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.UseMenuItemAppearanceProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.UseMenuItemAppearanceProperty;
				if ((sourceProperty == BarMenuGalleryHostBase.UseMenuItemIndentProperty) && (source is BarMenuGalleryHostBase))
					return BarMenuGallery.UseMenuItemIndentProperty;
			}

			// Call base
			return base.ResolveTargetAvaloniaProperty(source, target, sourceProperty);
		}

		/// <summary>
		/// When overridden in a derived class, transfers the value of the specified property from the source to the target.
		/// </summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target object.</param>
		/// <param name="sourceProperty">The source property.</param>
		/// <param name="targetProperty">The target property.</param>
		[global::System.Diagnostics.CodeAnalysis.RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected override void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty, AvaloniaProperty targetProperty)
		{
			// The icon conversions below only run when the value may be cloned at all. Every other
			// case, including an unconvertible icon, goes to the base transfer.
			if (this.CanCloneAvaloniaPropertyValue(source, sourceProperty))
			{
				if (sourceProperty.OwnerType == typeof(BarControlService))
				{
					// Icons to MenuItems
					if (sourceProperty == BarControlService.SmallIconProperty)
					{
						if (targetProperty == MenuItem.IconProperty)
						{
							if (source.GetValue(sourceProperty) is IImage image)
							{
								// A menu item's Icon expects an element, so the raw image is
								// wrapped in a new Image control.
								var iconElement = new Image() { Source = image };
								target.SetValue(
									targetProperty,
									iconElement,
									BindingPriority.LocalValue);
								return;
							}
						}
					}
				}
				else if ((sourceProperty.OwnerType == typeof(MenuItem)) &&
					(sourceProperty == MenuItem.IconProperty))
				{
					if (targetProperty == BarControlService.SmallIconProperty)
					{
						// This is the reverse of the wrapping above: only the image source is kept
						// as the small icon.
						if (source.GetValue(sourceProperty) is Image iconElement)
						{
							var iconImage = iconElement?.Source;
							if (iconImage != null)
							{
								target.SetValue(
									targetProperty,
									iconImage,
									BindingPriority.LocalValue);
								return;
							}
						}
					}
				}
			}

			// Call base
			base.TransferAvaloniaProperty(source, target, sourceProperty, targetProperty);
		}
	}
}
