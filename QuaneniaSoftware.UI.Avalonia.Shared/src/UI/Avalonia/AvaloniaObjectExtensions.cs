using Avalonia;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.MarkupExtensions.CompiledBindings;

namespace QuaneniaSoftware.UI.Avalonia;

/// <summary>
/// Provides extension methods for <see cref="AvaloniaObject"/> objects.
/// </summary>
/// <remarks>
/// Within the <c>QuaneniaSoftware.UI.Avalonia</c> namespaces this class hides <see cref="global::Avalonia.AvaloniaObjectExtensions"/>,
/// so it also forwards the <see cref="AddClassHandler{TTarget}"/> method that is called through the class name.
/// </remarks>
public static class AvaloniaObjectExtensions {

	/// <summary>
	/// Subscribes a class handler to the changes of a property; forwards to <see cref="global::Avalonia.AvaloniaObjectExtensions"/>.
	/// </summary>
	/// <typeparam name="TTarget">The type of the objects whose changes are handled.</typeparam>
	/// <param name="observable">The property's <c>Changed</c> observable.</param>
	/// <param name="action">The handler.</param>
	/// <returns>An <see cref="IDisposable"/> that ends the subscription.</returns>
	public static IDisposable AddClassHandler<TTarget>(this IObservable<AvaloniaPropertyChangedEventArgs> observable, Action<TTarget, AvaloniaPropertyChangedEventArgs> action) where TTarget : AvaloniaObject
		=> global::Avalonia.AvaloniaObjectExtensions.AddClassHandler(observable, action);

	/// <summary>
	/// Binds a property of the target object to a property of the source object.
	/// </summary>
	/// <param name="target">The target object.</param>
	/// <param name="targetProperty">The target property.</param>
	/// <param name="source">The source object.</param>
	/// <param name="sourceProperty">The source property (styled, direct or attached).</param>
	/// <param name="mode">The binding mode.</param>
	/// <param name="converter">An optional converter applied to the source value.</param>
	/// <param name="converterParameter">An optional parameter passed to the converter.</param>
	/// <returns>An <see cref="IDisposable"/> that removes the binding.</returns>
	public static IDisposable BindToProperty(this AvaloniaObject target, AvaloniaProperty targetProperty, object source, AvaloniaProperty sourceProperty, BindingMode mode = BindingMode.OneWay, IValueConverter? converter = null, object? converterParameter = null) {
		ArgumentNullException.ThrowIfNull(target);
		ArgumentNullException.ThrowIfNull(targetProperty);
		ArgumentNullException.ThrowIfNull(sourceProperty);

		var path = new CompiledBindingPathBuilder()
			.Property(sourceProperty, PropertyInfoAccessorFactory.CreateAvaloniaPropertyAccessor)
			.Build();
		var binding = new CompiledBindingExtension(path) {
			Source = source,
			Mode = mode,
			Converter = converter,
			ConverterParameter = converterParameter,
		};
		return target.Bind(targetProperty, binding);
	}

}
