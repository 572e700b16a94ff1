using System;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

internal static class AutomationPeerExtensions
{
	/// <summary>
	/// Gets the value of a string property from the owner control, or <c>null</c>, if not found.
	/// </summary>
	/// <param name="elementPeer">The automation peer.</param>
	/// <param name="property">The property.</param>
	/// <returns>
	/// The value of a string property from the owner control, or <c>null</c>, if not found.
	/// </returns>
	public static string? GetStringPropertyValue(this ControlAutomationPeer? elementPeer, AvaloniaProperty property)
	{
		// A null peer, a missing owner, a value that is not a string and an empty string all give
		// null.
		var propertyValue = elementPeer != null && elementPeer.Owner is { } owner
			? owner.GetValue(property)
			: null;

		return propertyValue is string value
			? !string.IsNullOrEmpty(value)
				? value
				: null
			: null;
	}

	/// <summary>
	/// Resolves the <c>AutomationProperties.AutomationId</c> property for bar items.
	/// </summary>
	/// <param name="elementPeer">The element peer.</param>
	/// <param name="defaultFunc">The default function.</param>
	/// <returns>The resolved <c>AutomationProperties.AutomationId</c> value.</returns>
	public static string ResolveAutomationId(this ControlAutomationPeer? elementPeer, Func<string?>? defaultFunc)
	{
		// The order is: the explicit automation ID, then Name, then the bar Key, then the default
		// function, and finally an empty string, so the result is never null.
		string? automationId = null;
		if (elementPeer?.Owner is { } owner)
		{
			// Try to use explicitly set automation ID first
			automationId = AutomationProperties.GetAutomationId(owner);

			if (string.IsNullOrEmpty(automationId))
			{
				// Use the Name as the automation ID if specified
				automationId = owner.Name;

				if (string.IsNullOrEmpty(automationId))
				{
					// Use the Key for the automation ID if specified
					automationId = BarControlService.GetKey(owner);
					// A key that only equals the control's default key is not treated as a
					// distinct ID, and the default function is used instead.
					if ((!string.IsNullOrEmpty(automationId)) && (automationId == BarControlService.GetDefaultKey(owner)))
						automationId = null;

					if (string.IsNullOrEmpty(automationId))
						automationId = defaultFunc?.Invoke();
				}
			}
		}
		return automationId ?? string.Empty;
	}


	/// <summary>
	/// Resolves the <c>AutomationProperties.Name</c> property for bar items.
	/// </summary>
	/// <param name="elementPeer">The element peer.</param>
	/// <param name="defaultFunc">The default function.</param>
	/// <returns>The resolved <c>AutomationProperties.Name</c> value.</returns>
	public static string? ResolveName(this ControlAutomationPeer? elementPeer, Func<string>? defaultFunc)
	{
		// The order is: the explicit automation name, then the bar Label, then the default
		// function. Unlike the ID, the result can be null.
		string? name = null;
		if (elementPeer?.Owner is { } owner)
		{
			// Try to use explicitly set name first
			name = AutomationProperties.GetName(owner);

			if (string.IsNullOrEmpty(name))
			{
				// Use the Label as the name if specified
				name = BarControlService.GetLabel(owner);

				if (string.IsNullOrEmpty(name) && (defaultFunc != null))
				{
					name = defaultFunc.Invoke();
				}
			}
		}
		return name;
	}
}
