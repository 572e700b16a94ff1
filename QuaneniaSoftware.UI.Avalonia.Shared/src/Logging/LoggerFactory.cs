namespace QuaneniaSoftware.Logging;

/// <summary>
/// Creates <see cref="Logger"/> instances.
/// </summary>
public class LoggerFactory {

	/// <summary>
	/// Gets the default factory.
	/// </summary>
	public static LoggerFactory DefaultInstance { get; } = new LoggerFactory();

	/// <summary>
	/// Gets or sets whether method scopes begun with <see cref="Logger.BeginScope"/> are traced.
	/// </summary>
	public bool IsScopeTracingEnabled { get; set; }

	/// <summary>
	/// Creates a logger whose category is the full name of <typeparamref name="T"/>.
	/// </summary>
	/// <typeparam name="T">The type that logs.</typeparam>
	/// <returns>The logger.</returns>
	public Logger CreateLogger<T>() => this.CreateLogger(typeof(T));

	/// <summary>
	/// Creates a logger whose category is the full name of the specified type.
	/// </summary>
	/// <param name="type">The type that logs.</param>
	/// <returns>The logger.</returns>
	public Logger CreateLogger(Type type) => this.CreateLogger(type?.FullName ?? type?.Name ?? string.Empty);

	/// <summary>
	/// Creates a logger with the specified category name.
	/// </summary>
	/// <param name="name">The category name.</param>
	/// <returns>The logger.</returns>
	public Logger CreateLogger(string name) => new Logger(this, name ?? string.Empty);

}
