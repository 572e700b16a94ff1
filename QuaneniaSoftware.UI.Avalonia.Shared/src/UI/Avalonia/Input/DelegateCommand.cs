using System.Globalization;
using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

/// <summary>
/// An <see cref="ICommand"/> that calls delegates, converting its parameter to <typeparamref name="T"/>.
/// </summary>
/// <typeparam name="T">The parameter type.</typeparam>
/// <remarks>
/// A <see langword="null"/> parameter becomes <c>default(T)</c>; a parameter of another type (such as a string from markup) is converted,
/// so enumerations, <see cref="bool"/> and numbers can be passed as text.
/// </remarks>
public class DelegateCommand<T> : ICommand {

	private readonly Action<T> execute;
	private readonly Func<T, bool>? canExecute;

	/// <summary>
	/// Initializes a new instance of the class that can always execute.
	/// </summary>
	/// <param name="execute">The action to execute.</param>
	public DelegateCommand(Action<T> execute) : this(execute, null) {
	}

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="execute">The action to execute.</param>
	/// <param name="canExecute">The function that tells whether the command can execute, or <see langword="null"/> if it always can.</param>
	public DelegateCommand(Action<T> execute, Func<T, bool>? canExecute) {
		this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
		this.canExecute = canExecute;
	}

	/// <inheritdoc/>
	public event EventHandler? CanExecuteChanged;

	/// <summary>
	/// Returns whether the command can execute with the specified parameter; a parameter that cannot be converted gives <see langword="false"/>.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	/// <returns><see langword="true"/> if the command can execute; otherwise, <see langword="false"/>.</returns>
	public bool CanExecute(object? parameter) {
		if (!TryConvert(parameter, out var value))
			return false;
		return this.canExecute?.Invoke(value) ?? true;
	}

	/// <summary>
	/// Executes the command with the specified parameter.
	/// </summary>
	/// <param name="parameter">The command parameter.</param>
	/// <exception cref="InvalidCastException">The parameter cannot be converted to <typeparamref name="T"/>.</exception>
	public void Execute(object? parameter) {
		if (!TryConvert(parameter, out var value))
			throw new InvalidCastException($"The command parameter '{parameter}' cannot be converted to {typeof(T)}.");
		this.execute(value);
	}

	/// <summary>
	/// Raises the <see cref="CanExecuteChanged"/> event.
	/// </summary>
	public void RaiseCanExecuteChanged() => this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);

	private static bool TryConvert(object? parameter, out T value) {
		if (parameter is T typed) {
			value = typed;
			return true;
		}

		value = default!;
		if (parameter is null)
			return true;

		var targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
		try {
			object? converted;
			if (targetType.IsEnum)
				converted = parameter is string text ? Enum.Parse(targetType, text, ignoreCase: true) : Enum.ToObject(targetType, parameter);
			else if (parameter is IConvertible && typeof(IConvertible).IsAssignableFrom(targetType))
				converted = Convert.ChangeType(parameter, targetType, CultureInfo.InvariantCulture);
			else
				return false;

			if (converted is T result) {
				value = result;
				return true;
			}
		}
		catch (Exception ex) when (ex is FormatException or InvalidCastException or ArgumentException or OverflowException) {
		}
		return false;
	}

}
