using System.Windows.Input;

namespace QuaneniaSoftware.UI.Avalonia.Input;

internal abstract class CommandHelper
{
	/// <summary>
	/// Gets a value indicating whether a <see cref="ICommand"/> can execute.
	/// </summary>
	/// <param name="command">
	/// The <see cref="ICommand"/> that's being executed.
	/// </param>
	/// <param name="commandParameter">
	/// The command parameter used to determine whether the command can execute in its current state.
	/// If the command does not require data to be passed, this object can be set to <see langword="null"/>.
	/// </param>
	/// <returns>
	/// <see langword="true"/> if the command may be invoked; otherwise, <see langword="false"/>.
	/// </returns>
	/// <remarks>
	/// A value of <see langword="true"/> is always returned if <paramref name="command"/> is <see langword="null"/>.
	/// </remarks>
	public static bool CanExecute(ICommand? command, object? commandParameter)
	{
		// With no command, the item stays enabled, because nothing blocks it.
		if (command == null) return true;
		return command.CanExecute(commandParameter);
	}

	/// <summary>
	/// Invokes the specified <see cref="ICommand"/> operation using the specified parameter.
	/// </summary>
	/// <param name="command">The <see cref="ICommand"/> to invoke.</param>
	/// <param name="commandParameter">A parameter to pass to the command, or <see langword="null"/> if the command does not take a parameter.</param>
	/// <param name="operation">The <see cref="CommandOperation"/> to use when invoking the command.</param>
	/// <returns>
	/// <see langword="true"/> if the command was invoked; otherwise, <see langword="false"/>.
	/// </returns>
	public static bool Invoke(ICommand? command, object? commandParameter, CommandOperation operation)
	{
		// Unlike CanExecute, a null command counts as not invoked.
		if (command == null) return false;
		// CanExecute gates every operation, including preview and cancel; a disabled command is
		// never previewed.
		if (!command.CanExecute(commandParameter)) return false;

		switch (operation) {
			case CommandOperation.Execute:
				command.Execute(commandParameter);
				return true;
			case CommandOperation.Preview:
				// Commands that are not previewable ignore Preview and CancelPreview, and the
				// method returns false for them.
				if (command is IPreviewableCommand previewableCommand) {
					previewableCommand.Preview(commandParameter);
					return true;
				}

				break;
			case CommandOperation.CancelPreview:
				if (command is IPreviewableCommand cancelPreviewCommand) {
					cancelPreviewCommand.CancelPreview(commandParameter);
					return true;
				}

				break;
		}
		
		// This is reached for unknown operations and for preview requests on commands that are not
		// previewable.
		return false;
	}
}
