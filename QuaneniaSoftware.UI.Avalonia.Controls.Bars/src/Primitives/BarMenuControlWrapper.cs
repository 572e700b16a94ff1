using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using System.ComponentModel;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a menu control that wraps a control which is not an <see cref="IMenuControl"/>.
	/// </summary>
	[ToolboxItem(false)]
	public class BarMenuControlWrapper : MenuItem
	{
		/// <summary>
		/// Runs once per type, so every wrapper starts out flagged as a menu control and stays open
		/// on click unless a value is set on the instance.
		/// </summary>
		static BarMenuControlWrapper()
		{
			// Set the IsMenuControl property
			BarControlService.IsMenuControlProperty.OverrideDefaultValue<BarMenuControlWrapper>(true);

			// Make more sense that the wrapper control supports these features
			MenuItem.StaysOpenOnClickProperty.OverrideDefaultValue<BarMenuControlWrapper>(true);
		}

		/// <summary>
		/// Wraps the specified control if it is not an <see cref="IMenuControl"/>.
		/// </summary>
		/// <param name="container">The container control to wrap.</param>
		/// <returns>The wrapped container control or the original container control if it is an <see cref="IMenuControl"/>.</returns>
		internal static Control? WrapContainer(Control? container)
		{
			if (container is null)
				return null;

			// Controls already flagged as menu controls are returned as is, so they are never
			// wrapped twice.
			if (BarControlService.GetIsMenuControl(container))
				return container;

			// The wrapped control becomes the Header, so it is shown as the item's content inside
			// a MenuItem.
			return new BarMenuControlWrapper { Header = container };
		}

		/// <summary>
		/// Creates a wrapper for the specified item if it is a control that is not an <see cref="IMenuControl"/>.
		/// </summary>
		/// <param name="item">The item to evaluate.</param>
		/// <returns>The wrapper control or null if the item is not a control or is an <see cref="IMenuControl"/>.</returns>
		internal static Control? WrapItem(object? item)
		{
			// Returns an empty wrapper; the item control is not placed in Header here, so it must
			// be assigned when the container is prepared. Non-control items and menu controls give
			// null so the caller can fall back.
			if (item is Control container && !BarControlService.GetIsMenuControl(container))
				return new BarMenuControlWrapper();
			return null;
		}

		/// <inheritdoc />
		protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuControlWrapperAutomationPeer(this);

		/// <inheritdoc />
		public override string ToString() => $"{GetType().FullName}[Header='{Header}']";
	}
}
