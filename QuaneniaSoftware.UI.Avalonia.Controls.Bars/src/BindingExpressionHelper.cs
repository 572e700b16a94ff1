/*
 * Evaluates a binding once by binding it to a styled property on this element, reading the result
 * as T (null if it isn't one), then clearing it, with any supplied data context applied only
 * meanwhile.
 */
using Avalonia;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	internal class BindingExpressionHelper : StyledElement {

		public static readonly StyledProperty<object?> ValueProperty = AvaloniaProperty.Register<BindingExpressionHelper, object?>(nameof(Value));

		public T GetBindingValue<T>(IBinding binding, object dataContext) where T : class {
			try {
				if (dataContext != null)
					DataContext = dataContext;
				Bind(ValueProperty, binding);
				return GetValue(ValueProperty) as T;
			}
			finally {
				// Clearing in finally detaches the binding even when Bind throws, so the helper
				// holds no binding between calls.
				ClearValue(ValueProperty);
				if (dataContext != null)
					ClearValue(DataContextProperty);
			}
		}

		public object Value {
			get => GetValue(ValueProperty);
			set => SetValue(ValueProperty, value);
		}
	}
}
