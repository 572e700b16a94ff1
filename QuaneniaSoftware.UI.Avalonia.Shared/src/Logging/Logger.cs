using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace QuaneniaSoftware.Logging;

/// <summary>
/// A light diagnostic logger for one category (usually a type name).
/// </summary>
/// <remarks>
/// Warnings and errors are written to <see cref="Trace"/> and to the standard error stream.
/// Method scopes are traced to <see cref="Trace"/> only when <see cref="LoggerFactory.IsScopeTracingEnabled"/> is set.
/// </remarks>
public sealed class Logger {

	private readonly string category;
	private readonly LoggerFactory factory;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="factory">The factory that created the logger.</param>
	/// <param name="category">The category name.</param>
	internal Logger(LoggerFactory factory, string category) {
		this.factory = factory;
		this.category = category;
	}

	/// <summary>
	/// Begins a method scope, which is traced on entry and when the returned object is disposed.
	/// </summary>
	/// <param name="member">The calling member name.</param>
	/// <returns>An <see cref="IDisposable"/> that ends the scope.</returns>
	public IDisposable BeginScope([CallerMemberName] string? member = null) {
		if (!this.factory.IsScopeTracingEnabled)
			return Scope.Empty;

		Trace.WriteLine($"{this.category}.{member} entered", this.category);
		Trace.Indent();
		return new Scope(this, member);
	}

	/// <summary>
	/// Logs an error with its exception.
	/// </summary>
	/// <param name="exception">The exception.</param>
	/// <param name="message">The message.</param>
	public void LogError(Exception exception, string message) {
		this.Write("error", exception is null ? message : message + Environment.NewLine + exception);
	}

	/// <summary>
	/// Logs a warning.
	/// </summary>
	/// <param name="format">A composite format string with positional placeholders such as <c>{0}</c>.</param>
	/// <param name="args">The format arguments.</param>
	public void LogWarning(string format, params object?[] args) {
		var message = (args is null || args.Length == 0) ? format : string.Format(CultureInfo.InvariantCulture, format, args);
		this.Write("warning", message);
	}

	private void Write(string level, string message) {
		var line = $"{this.category} {level}: {message}";
		if (level == "error")
			Trace.TraceError(line);
		else
			Trace.TraceWarning(line);
		Console.Error.WriteLine(line);
	}

	/// <summary>
	/// Ends a traced method scope.
	/// </summary>
	private sealed class Scope : IDisposable {

		public static readonly IDisposable Empty = new Scope(null, null);

		private Logger? logger;
		private readonly string? member;

		public Scope(Logger? logger, string? member) {
			this.logger = logger;
			this.member = member;
		}

		public void Dispose() {
			var logger = Interlocked.Exchange(ref this.logger, null);
			if (logger is null)
				return;

			Trace.Unindent();
			Trace.WriteLine($"{logger.category}.{this.member} exited", logger.category);
		}

	}

}
