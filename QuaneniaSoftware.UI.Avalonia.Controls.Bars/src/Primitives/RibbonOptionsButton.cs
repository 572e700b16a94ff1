using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents the ribbon's options button.
/// </summary>
[ToolboxItem(false)]
public class RibbonOptionsButton : BarPopupButtonBase, ISupportsCoerceKeyTipText
{
	/// <summary>
	/// Initializes the <see cref="RibbonOptionsButton"/> class.
	/// </summary>
	static RibbonOptionsButton()
	{
		ScreenTipService.ConfigureScreenTipProperties<RibbonOptionsButton>();
	}

	/// <summary>
	/// Gets the ribbon.
	/// </summary>
	private Ribbon Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>A class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonOptionsButtonAutomationPeer(this);

	/// <summary>
	/// Called when the key tip is about to be opened.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> instance containing the event data.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
		// Only this button's own key tip is repositioned below the button; key tips raised by
		// descendants keep their own alignment.
		if (e.Source == this)
			e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
	}

	/// <inheritdoc/>
	protected override void OnOpening(CancelRoutedEventArgs e)
	{
		// The base runs first so that a handler that cancels or handles the opening can stop the
		// menu from being built.
		base.OnOpening(e);

		// Check if already handled
		if (e?.Handled == true)
			return;

		// The menu is rebuilt from the ribbon on each opening, and nothing happens when the button
		// is not inside a Ribbon.
		this.Ribbon?.InitializeOptionsButtonMenu(this);
	}
}
