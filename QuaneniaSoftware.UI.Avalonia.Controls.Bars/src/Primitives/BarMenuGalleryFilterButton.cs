using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Metadata;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
	/// <summary>
	/// Represents a filter button in a menu gallery.
	/// </summary>
	[ToolboxItem(false)]
	public class BarMenuGalleryFilterButton : BarPopupButtonBase
	{
		/// <inheritdoc />
		protected override AutomationPeer OnCreateAutomationPeer() => new BarMenuGalleryFilterButtonAutomationPeer(this);
	}
}
