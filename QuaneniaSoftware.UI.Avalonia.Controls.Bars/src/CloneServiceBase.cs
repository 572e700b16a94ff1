namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;
	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Data;
	using global::Avalonia.Input;
	using global::Avalonia.Layout;
	using global::Avalonia.Metadata;
	using QuaneniaSoftware.UI.Avalonia.Themes;

	/// <summary>Base class for services implementing the <see cref="ICloneService"/> interface.</summary>
	/// <remarks>This base class contains the generic logic to clone objects.</remarks>
	public abstract class CloneServiceBase : ICloneService {

		/// <summary>Initializes a new instance of the <see cref="CloneServiceBase"/> class.</summary>
		public CloneServiceBase() {
		}

		/// <summary>Transfers the specified value property from source to target.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target object.</param>
		/// <param name="sourceProperty">The <see cref="AvaloniaProperty"/> being transferred from source.</param>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		private void InternalTransferAvaloniaPropertyValue(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty) =>
			TransferAvaloniaProperty(source, target, sourceProperty, ResolveTargetAvaloniaProperty(source, target, sourceProperty));

		/// <summary>Transfers the specified property from source to target.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target object.</param>
		/// <param name="sourceProperty">The <see cref="PropertyDescriptor"/> being transferred from source.</param>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		private void InternalTransferPropertyValue(object source, object target, PropertyDescriptor sourceProperty) {
			// The target descriptor may be null; TransferProperty treats that as "do not copy".
			PropertyDescriptor targetPropertyDescriptor = ResolveTargetProperty(source, target, sourceProperty);
			TransferProperty(source, target, sourceProperty, targetPropertyDescriptor);
		}

		/// <summary>Returns a value indicating whether the specified property value can be cloned.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="property">The <see cref="AvaloniaProperty"/>.</param>
		/// <returns>
		/// <c>true</c> if the specified property value can be cloned; otherwise, <c>false</c>.
		/// </returns>
		protected virtual bool CanCloneAvaloniaPropertyValue(AvaloniaObject source, AvaloniaProperty property) {
			// Ignore direct properties
			if (property.IsDirect) return false;

			// Only explicitly-assigned values are cloned
			return IsPropertyExplicitlyAssigned(source, property);
		}

		/// <summary>Performs the actual cloning task of the specified original object.</summary>
		/// <param name="original">The original instance.</param>
		/// <returns>A new instance of the object that represents a clone of the original object.</returns>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		public object CreateClone(object original) {
			return CreateCloneCore(original, null, null);
		}

		/// <summary>Performs the actual cloning task of the specified original object.</summary>
		/// <param name="original">The original instance.</param>
		/// <param name="options">The <see cref="CloneOptions"/>.</param>
		/// <returns>A new instance of the object that represents a clone of the original object.</returns>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		public object CreateClone(object original, CloneOptions options) {
			return CreateCloneCore(original, options, null);
		}

		/// <summary>Performs the actual cloning task of the specified original object.</summary>
		/// <param name="original">The original instance.</param>
		/// <typeparam name="T">The type of clone to re-create.</typeparam>
		/// <returns>
		/// A new instance of the object that represents a clone of the original object.
		/// </returns>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		public T CreateClone<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T>(object original) where T : class {
			return CreateCloneCore(original, null, typeof(T)) as T;
		}

		/// <summary>Performs the actual cloning task of the specified original object.</summary>
		/// <param name="original">The original instance.</param>
		/// <param name="options">The <see cref="CloneOptions"/>.</param>
		/// <typeparam name="T">The type of clone to re-create.</typeparam>
		/// <returns>
		/// A new instance of the object that represents a clone of the original object.
		/// </returns>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		public T CreateClone<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] T>(object original, CloneOptions options) where T : class {
			return CreateCloneCore(original, options, typeof(T)) as T;
		}

		/// <summary>Performs the actual cloning task of the specified original object.</summary>
		/// <param name="original">The original instance.</param>
		/// <param name="options">The <see cref="CloneOptions"/>.</param>
		/// <param name="defaultType">The default <see cref="Type"/> to create.</param>
		/// <returns>
		/// A new instance of the object that represents a clone of the original object.
		/// </returns>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected virtual object CreateCloneCore(object original, CloneOptions options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type defaultType) {
			// A default options instance keeps the later option checks free of null tests.
			if (options == null) options = new CloneOptions();

			// Check for a copy-capable object
			ICloneable cloneableSource = original as ICloneable;
			// An ICloneable original returns its own Clone result, and none of the property
			// copying below runs for it.
			if ((cloneableSource != null) && !options.IgnoreCloneableObjects)
				return cloneableSource.Clone();

			// Only visuals are re-created
			if (original is not Visual) {
				// Non-visual originals such as brushes or plain data are either shared as-is or
				// dropped, depending on the options.
				if (options.UseOriginalObjectWhenCloneUnavailable) return original;
				return null;
			}

			// Create an instance of the original object
			object instance = CreateInstance(original, options, defaultType);

			// Transfer the value of each Avalonia property
			AvaloniaProperty[] sourceAvaloniaProperties = null;
			if ((original is AvaloniaObject sourceAvaloniaObject) && (instance is AvaloniaObject targetAvaloniaObject)) {
				// The registry enumeration is materialized once because it is also searched by
				// name for every CLR property below.
				sourceAvaloniaProperties = GetAvaloniaProperties(sourceAvaloniaObject)?.ToArray();
				if (sourceAvaloniaProperties != null) {
					for (int i = 0; i < sourceAvaloniaProperties.Length; i++) {
						AvaloniaProperty sourceAvaloniaProperty = sourceAvaloniaProperties[i];
						if (!IsTransferableProperty(original, targetAvaloniaObject, sourceAvaloniaProperty)) continue;
						InternalTransferAvaloniaPropertyValue(sourceAvaloniaObject, targetAvaloniaObject, sourceAvaloniaProperty);
					}
				}
			}

			// A null instance (no factory result and no type to create) is only checked here,
			// after the Avalonia pass, which the pattern match skips when the instance is null.
			if (instance == null) return null;

			// Get a strongly-typed property descriptors
			var sourcePropertyDescriptors = GetProperties(original)?.ToArray();
			if (sourcePropertyDescriptors != null) {
				for (int index = 0; index < sourcePropertyDescriptors.Length; index++) {
					PropertyDescriptor propertyDescriptor = sourcePropertyDescriptors[index];

					// Skip clr properties that have a matching Avalonia property
					if ((sourceAvaloniaProperties != null) && sourceAvaloniaProperties.Any(x => x.Name == propertyDescriptor.Name))
						continue;

					if (!IsTransferableProperty(original, propertyDescriptor)) continue;
					InternalTransferPropertyValue(original, instance, propertyDescriptor);
				}
			}

			return instance;
		}

		/// <summary>Creates a new instance of the clone type.</summary>
		/// <param name="original">The original object.</param>
		/// <param name="options">The <see cref="CloneOptions"/>.</param>
		/// <param name="defaultType">The default <see cref="Type"/> of the instance to create.</param>
		/// <returns>A new instance of the clone type.</returns>
		protected virtual object CreateInstance(object original, CloneOptions options, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicParameterlessConstructor)] Type defaultType) {
			// Precedence for the clone type: factory result, then options.CloneType, then the
			// generic type argument, then the original's own type. For example,
			// CreateClone<MenuItem>(button) creates a MenuItem unless the options override it.
			object result = options?.InstanceFactory?.Invoke();
			if (result != null) return result;
			Type cloneType = options?.CloneType;
			if (cloneType == null) cloneType = defaultType;
			if (cloneType == null) cloneType = original != null ? original.GetType() : null;
			// The chosen type needs a public parameterless constructor; otherwise Activator
			// throws.
			if (cloneType != null) result = Activator.CreateInstance(cloneType);
			return result;
		}

		/// <summary>Gets all <see cref="AvaloniaProperty"/> properties for the specified object.</summary>
		/// <param name="source">The source object.</param>
		/// <returns>All <see cref="AvaloniaProperty"/> properties for the specified object.</returns>
		/// <remarks>Default logic uses <see cref="AvaloniaPropertyRegistry"/> to get all attached properties registered for the <see cref="Type"/> of the object and all <see cref="AvaloniaProperty"/> instances registered for the object.</remarks>
		protected virtual IEnumerable<AvaloniaProperty> GetAvaloniaProperties(AvaloniaObject source) {
			// Export attached properties first
			foreach (var property in AvaloniaPropertyRegistry.Instance.GetRegisteredAttached(source.GetType()))
				yield return property;

			// And registered properties
			foreach (var property in AvaloniaPropertyRegistry.Instance.GetRegistered(source))
				yield return property;
		}

		/// <summary>Gets all clr <see cref="PropertyDescriptor"/> properties for the specified object.</summary>
		/// <param name="source">The source object.</param>
		/// <returns>All <see cref="PropertyDescriptor"/> instances for the specified object.</returns>
		[RequiresUnreferencedCode("PropertyDescriptor's PropertyType cannot be statically discovered.")]
		protected virtual IEnumerable<PropertyDescriptor> GetProperties(object source) => TypeDescriptor.GetProperties(source).OfType<PropertyDescriptor>();

		/// <summary>Determines if the specified value has been explicitly assigned to the property.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="property">The <see cref="AvaloniaProperty"/>.</param>
		/// <returns>
		/// <c>true</c> if the property value is explicitly assigned; otherwise, <c>false</c>.
		/// </returns>
		/// <remarks>
		/// <para>To determine if a value is explicitly assigned, the base value of the property is checked to see if it is <c>AvaloniaProperty.UnsetValue</c>.</para>
		/// <para>This method is only called when an <see cref="AvaloniaProperty"/> is being transferred.</para>
		/// </remarks>
		protected virtual bool IsPropertyExplicitlyAssigned(AvaloniaObject source, AvaloniaProperty property) {
			// The base value ignores animations, so a property that is only animated counts as
			// unassigned and is not copied.
			return source.GetBaseValue(property) is not UnsetValueType;
		}

		/// <summary>Indicates if the property for the source object should be transferred to the target object.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target object.</param>
		/// <param name="property">The <see cref="AvaloniaProperty"/>.</param>
		/// <returns>
		/// <c>true</c> if the transfer should proceed; otherwise, <c>false</c>.
		/// </returns>
		protected virtual bool IsTransferableProperty(object source, object target, AvaloniaProperty property) {
			// Ignore the content of UserControls and Windows
			if (((source is UserControl) || (source is Window)) && (property == ContentControl.ContentProperty))
				return false;

			// Ignore some specific Avalonia properties
			if ((property == ComboBox.IsDropDownOpenProperty) ||
				(property == DataValidationErrors.ErrorsProperty) ||
				(property == KeyboardNavigation.TabIndexProperty) ||
				(property == KeyboardNavigation.TabOnceActiveElementProperty) ||
				(property == MenuItem.IsSubMenuOpenProperty) ||
				(property == ThemeProperties.CopyClassesFromProperty)
			) {
				// These properties hold transient UI state or per-instance bookkeeping, which
				// should start fresh on the copy.
				return false;
			}

			// Allow all other properties when the source and target types are the same
			if (source.GetType() == target.GetType())
				return true;

			// Ignore appearance and layout properties when the source and target types differ
			if ((property == ContentControl.HorizontalContentAlignmentProperty) ||
				(property == ContentControl.VerticalContentAlignmentProperty) ||
				(property == Layoutable.HeightProperty) ||
				(property == Layoutable.HorizontalAlignmentProperty) ||
				(property == Layoutable.MarginProperty) ||
				(property == Layoutable.MaxHeightProperty) ||
				(property == Layoutable.MaxWidthProperty) ||
				(property == Layoutable.MinHeightProperty) ||
				(property == Layoutable.MinWidthProperty) ||
				(property == Layoutable.VerticalAlignmentProperty) ||
				(property == Layoutable.WidthProperty) ||
				(property == StyledElement.ThemeProperty) ||
				(property == TemplatedControl.BackgroundProperty) ||
				(property == TemplatedControl.BorderBrushProperty) ||
				(property == TemplatedControl.BorderThicknessProperty) ||
				(property == TemplatedControl.CornerRadiusProperty) ||
				(property == TemplatedControl.ForegroundProperty) ||
				(property == TemplatedControl.FontFamilyProperty) ||
				(property == TemplatedControl.FontFeaturesProperty) ||
				(property == TemplatedControl.FontSizeProperty) ||
				(property == TemplatedControl.FontStretchProperty) ||
				(property == TemplatedControl.FontStyleProperty) ||
				(property == TemplatedControl.FontWeightProperty) ||
				(property == TemplatedControl.PaddingProperty) ||
				(property == TemplatedControl.TemplateProperty) ||
				(property == ThemeProperties.IsAnimationEnabledProperty) ||
				(property == Visual.OpacityMaskProperty) ||
				(property == Visual.OpacityProperty) ||
				(property == Visual.ZIndexProperty)
			) return false;

			// Any property not excluded above passes to ResolveTargetAvaloniaProperty, which may
			// remap it for a different control type.
			return true;
		}

		/// <summary>Indicates if the property for the source object should be transferred to the target object.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="property">The <see cref="PropertyDescriptor"/>.</param>
		/// <returns>
		/// <c>true</c> if the transfer should proceed; otherwise, <c>false</c>.
		/// </returns>
		protected virtual bool IsTransferableProperty(object source, PropertyDescriptor property) {
			// Ignore resources
			if ((source is StyledElement) && (property.Name == "Resources")) return false;

			// Ignore non-read-only Items collection if ItemsSource is assigned
			if (source is ItemsControl itemsControl)
				if ((property.Name == "Items") && typeof(ItemCollection).IsAssignableFrom(property.PropertyType))
					return itemsControl.ItemsSource == null;

			// Allow other properties
			return true;
		}

		/// <summary>Returns the target <see cref="PropertyDescriptor"/> used for setting the value of a property.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target object.</param>
		/// <param name="sourceProperty">The <see cref="PropertyDescriptor"/> being transferred from source.</param>
		/// <returns>The target <see cref="PropertyDescriptor"/>.</returns>
		protected virtual PropertyDescriptor ResolveTargetProperty(object source, object target, PropertyDescriptor sourceProperty) {
			// Return the existing property if the source and target types are compatible
			if (sourceProperty.ComponentType.IsAssignableFrom(target.GetType())) return sourceProperty;
			// A null result makes TransferProperty skip the property, so CLR properties that the
			// target's type does not declare are dropped silently.
			return null;
		}

		/// <summary>Returns the <see cref="AvaloniaProperty"/> used for setting the value of a source property.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target <see cref="AvaloniaObject"/>.</param>
		/// <param name="sourceProperty">The <see cref="AvaloniaProperty"/> being transferred from source.</param>
		/// <returns>The target <see cref="AvaloniaProperty"/>.</returns>
		protected virtual AvaloniaProperty ResolveTargetAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty) {
			// Return the existing property if the source and target types are compatible
			if (source.GetType().IsAssignableFrom(target.GetType())) return sourceProperty;

			// Map command and check state properties
			if (sourceProperty.Name == Button.CommandProperty.Name) {
				// Matching is by name, so any source property named Command maps here; a target
				// that is neither a Button nor a MenuItem falls through to return the source
				// property unchanged.
				if (target is Button) return Button.CommandProperty;
				if (target is MenuItem) return MenuItem.CommandProperty;
			}
			else if (sourceProperty.Name == Button.CommandParameterProperty.Name) {
				if (target is Button) return Button.CommandParameterProperty;
				if (target is MenuItem) return MenuItem.CommandParameterProperty;
			}
			else if (sourceProperty.Name == ToggleButton.IsCheckedProperty.Name) {
				if (target is ToggleButton) return ToggleButton.IsCheckedProperty;
				if (target is MenuItem) return MenuItem.IsCheckedProperty;
			}

			// Preserve the icon or header of the MenuItem
			if ((target is MenuItem) && (source is ContentControl contentControl) && (sourceProperty == ContentControl.ContentProperty)) {
				// Image content becomes the menu icon, and any other content, such as text,
				// becomes the header. For example, a Button with a string as its content yields a
				// MenuItem whose header holds a clone of that value.
				if (contentControl.Content is Image) return MenuItem.IconProperty;
				return HeaderedItemsControl.HeaderProperty;
			}

			// When nothing matches, the source property is returned as-is; setting it on an
			// unrelated target relies on Avalonia accepting properties that are not registered for
			// that type.
			return sourceProperty;
		}

		/// <summary>Transfers the specified value property from source to target.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target <see cref="AvaloniaObject"/>.</param>
		/// <param name="sourceProperty">The source <see cref="AvaloniaProperty"/>.</param>
		/// <param name="targetProperty">The target <see cref="AvaloniaProperty"/>.</param>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected virtual void TransferAvaloniaProperty(AvaloniaObject source, AvaloniaObject target, AvaloniaProperty sourceProperty, AvaloniaProperty targetProperty) {
			if (source == null) throw new ArgumentNullException(nameof(source));
			if (target == null) throw new ArgumentNullException(nameof(target));
			if (sourceProperty == null) throw new ArgumentNullException(nameof(sourceProperty));

			// Can the current value be cloned?
			if (CanCloneAvaloniaPropertyValue(source, sourceProperty)) {
				// A null target property means there is no mapping, and read-only properties
				// cannot be set, so both cases are skipped without error.
				if (targetProperty != null) {
					if (!targetProperty.IsReadOnly) {
						var value = source.GetValue(sourceProperty);

						// A property whose value is the source object itself (a self reference)
						// points at the target instead; cloning that value would recurse into
						// CreateClone on the source again.
						if (ReferenceEquals(source, value)) {
							target.SetValue(targetProperty, target, BindingPriority.Style);
						} else {
							// Nested values go through the public overload with no options, so the
							// caller's CloneOptions do not reach them: ICloneable values are
							// always cloned, and non-visual values become null rather than shared.
							object newValue = CreateClone(value);
							// Values are written at Style priority rather than LocalValue, so the
							// copy's values sit below local assignments made on it later.
							target.SetValue(targetProperty, newValue, BindingPriority.Style);
						}
					}
				}
			}
		}

		/// <summary>Transfers the specified property from source to target.</summary>
		/// <param name="source">The source object.</param>
		/// <param name="target">The target <see cref="object"/>.</param>
		/// <param name="sourcePropertyDescriptor">The source <see cref="PropertyDescriptor"/>.</param>
		/// <param name="targetPropertyDescriptor">The target <see cref="PropertyDescriptor"/>.</param>
		[RequiresUnreferencedCode("Cloning object properties makes heavy use of reflection and types that cannot be statically discovered.")]
		protected virtual void TransferProperty(object source, object target, PropertyDescriptor sourcePropertyDescriptor, PropertyDescriptor targetPropertyDescriptor) {
			if (targetPropertyDescriptor == null) return;
			var attributes = targetPropertyDescriptor.Attributes.OfType<Attribute>();
			if (attributes.Any(x => (x is ContentAttribute))) {
				// Content lists are filled item by item into the target's existing list, since
				// such collection properties are usually read-only getters. When the target list
				// exists, the method returns even if that list is read-only, so the list itself is
				// never reassigned.
				if (sourcePropertyDescriptor?.GetValue(source) is IList sourceValue) {
					var targetValue = targetPropertyDescriptor.GetValue(target) as IList;
					if (targetValue != null) {
						if (!targetValue.IsReadOnly) {
							foreach (object item in sourceValue) {
								object clone = CreateClone(item);
								targetValue.Add(clone);
							}
						}
						return;
					}
				}
			}
			// Classes is handled apart from the general path because it is read-only; the
			// assignment path at the end would therefore skip it.
			if ((source is StyledElement sourceStyledElement) &&
				(target is StyledElement targetStyledElement) &&
				(sourcePropertyDescriptor?.Name == "Classes") &&
				(targetPropertyDescriptor.Name == "Classes")
			) {
				// Classes starting with ":" are pseudo-classes that reflect the source's live
				// state (such as pointer-over), so only ordinary style classes are copied.
				targetStyledElement.Classes.AddRange(sourceStyledElement.Classes.Where(x => !x.StartsWith(":")));
				return;
			}
			// Read-only properties that are neither content lists nor Classes are left at the
			// target's defaults.
			if (!targetPropertyDescriptor.IsReadOnly) {
				object sourceValue = sourcePropertyDescriptor?.GetValue(source);
				// Plain CLR values are routed through CreateClone as well, so a non-cloneable,
				// non-visual value arrives as null here.
				object targetValue = CreateClone(sourceValue);
				targetPropertyDescriptor.SetValue(target, targetValue);
			}
		}
	}
}
