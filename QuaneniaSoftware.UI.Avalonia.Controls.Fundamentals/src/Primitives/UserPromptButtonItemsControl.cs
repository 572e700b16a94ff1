using Avalonia;
using Avalonia.Controls;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

/// <summary>
/// The buttons for the UserPromptControl.
/// </summary>
[System.ComponentModel.ToolboxItem(false)]
public class UserPromptButtonItemsControl : ItemsControl {

	/// <summary>
	/// Removes the result command and result parameter that were assigned to a button container.
	/// </summary>
	private void ClearContainerForItemOverride(Control container, object? item) {
        // Containers that are not buttons, or that live outside a UserPromptControl template, were
        // never given the result command, so there is nothing to undo.
        if (container is not Button button || TemplatedParent is not UserPromptControl control) {
            return;
        }

        // A command that the app assigned itself is left alone; only the command that
        // PrepareContainerForItemOverride assigned is removed.
        if (button.Command != control.SetResultCommand) {
            return;
        }

        button.Command = null;

        // The parameter is cleared only when it still equals the button's own result, so a
        // parameter the app set to something else survives recycling.
        if (Enum.TryParse(button.CommandParameter?.ToString(), out MessageBoxResult parsedEnum) &&
            parsedEnum == UserPromptControl.GetButtonResult(button)) {
            button.CommandParameter = null;
        }
	}

	///<inheritdoc />
	///
	protected override void ClearContainerForItemOverride(Control container) {
		// The cleanup runs before the base call, while the container still carries its
		// assignments.
		ClearContainerForItemOverride(container, container.DataContext);
		base.ClearContainerForItemOverride(container);
	}

	///<inheritdoc />
	///
	/// <summary>
	/// <para>Creates or identifies the element that is used to display the given item.</para>
	/// <para></para>
	/// </summary>
	/// <param name="item">The item to create the container for.</param>
	/// <param name="index">The index of the item to create the container for.</param>
	/// <param name="recycleKey">The value returned by the previous call to <see cref="M:Avalonia.Controls.ItemsControl.NeedsContainerOverride(System.Object,System.Int32,System.Object@)" />.</param>
	/// <returns>
	/// <para>The control that is used to display the item.</para>
	/// <para></para>
	/// </returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
		return new Button();
	}

	///<inheritdoc />
	///
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// Items that are already Buttons act as their own containers; any other item gets a new
		// Button from CreateContainerForItemOverride.
		return NeedsContainer<Button>(item, out recycleKey);
	}

	///<inheritdoc />
	///
	/// <summary>
	/// <para>Returns class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer" /> implementations for the <see cref="T:QuaneniaSoftware.UI.Avalonia.Controls.Primitives.UserPromptButtonItemsControl" />.</para>
	/// <para></para>
	/// </summary>
	/// <returns>The class-specific <see cref="T:Avalonia.Automation.Peers.AutomationPeer" /> subclass to return.</returns>
	protected override global::Avalonia.Automation.Peers.AutomationPeer OnCreateAutomationPeer() {
		return new Automation.Peers.UserPromptButtonItemsControlAutomationPeer(this);
	}

	/// <summary>
	/// Assigns the result command and result parameter to a button container that has no command.
	/// </summary>
	private void PrepareContainerForItemOverride(Control c, object item) {
        if (c is not Button button || TemplatedParent is not UserPromptControl userPromptControl) {
            return;
        }
        // A button that already has a command keeps it, and then neither the command nor the
        // parameter is changed.
        if (button.Command != null) {
            return;
        }

        // An existing parameter is kept; only a null parameter falls back to the button's attached
        // result.
        if (button.CommandParameter == null) {
            button.CommandParameter = UserPromptControl.GetButtonResult(button);
        }

        button.Command = userPromptControl.SetResultCommand;
	}

	///<inheritdoc />
	///
	/// <summary>
	/// <para>Prepares the specified element to display the specified item.</para>
	/// <para></para>
	/// </summary>
	/// <param name="container">The element used to display the specified item.</param><param name="item">The item to display.</param><param name="index">The index of the item to display.</param>
	protected override void PrepareContainerForItemOverride(Control container, object item, int index) {
		// The command is assigned before the base preparation runs, so the container already has
		// it when the base code sees it.
		PrepareContainerForItemOverride(container, item);
		base.PrepareContainerForItemOverride(container, item, index);
	}

} 
