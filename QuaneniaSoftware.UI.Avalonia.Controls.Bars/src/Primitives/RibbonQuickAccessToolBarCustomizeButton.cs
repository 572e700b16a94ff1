using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Represents a button that opens a menu with options for adding/removing items to the ribbon's quick access toolbar.
/// </summary>
public class RibbonQuickAccessToolBarCustomizeButton : BarPopupButtonBase, ISupportsCoerceKeyTipText
{
	/// <summary>
	/// Initializes the <see cref="RibbonQuickAccessToolBarCustomizeButton"/> class.
	/// </summary>
	static RibbonQuickAccessToolBarCustomizeButton()
	{
		// The button reports itself as in the quick access toolbar by default, even before any
		// ancestor sets the property.
		BarControlService.IsInRibbonQuickAccessToolBarProperty.OverrideDefaultValue<RibbonQuickAccessToolBarCustomizeButton>(true);

		ScreenTipService.ConfigureScreenTipProperties<RibbonQuickAccessToolBarCustomizeButton>();
	}

	/// <inheritdoc/>
	protected override void OnClick()
	{
		// Clicking only opens the popup and never toggles it closed; the base click still runs
		// after that.
		if (!this.IsOpen)
			this.Open();
		
		base.OnClick();
	}

	/// <summary>
	/// Gets the ribbon.
	/// </summary>
	private Ribbon Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	/// <summary>
	/// Returns class-specific <see cref="AutomationPeer"/> implementations for the automation infrastructure.
	/// </summary>
	/// <returns>A class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonQuickAccessToolBarCustomizeButtonAutomationPeer(this);
	
	/// <inheritdoc />
	protected override void OnOpening(CancelRoutedEventArgs e)
	{
		base.OnOpening(e);

		// Check if already handled
		if (e?.Handled == true)
			return;

		// The customize menu is filled from the ribbon only if no opening handler has already
		// handled the event.
		this.Ribbon?.InitializeQuickAccessToolBarCustomizeButtonMenu(this);
	}

	/// <summary>
	/// Called when the key tip is about to be opened.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> instance containing the event data.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
	{
		if (e.Source != this)
			return;

		// The key tip is hidden when the button is disabled, when no ribbon or toolbar is found,
		// or when the toolbar hides its customize button.
		e.IsVisible = this.IsEnabled ? (this.Ribbon?.QuickAccessToolBar?.IsCustomizeButtonVisible ?? false) : false;
	}
}
