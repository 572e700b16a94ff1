namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Collections;
using global::Avalonia.Interactivity;
using global::Avalonia.Threading;

/// <summary>
/// Represents a toggle button that can be used to popup a <see cref="CommandBarOverflowMenu" />.
/// </summary>
[ToolboxItem(false)]
public class RibbonTabItemOverflowButton : BarPopupButtonBase {
	private List<IDisposable>? controlBindings;

	static RibbonTabItemOverflowButton() {
		// These overrides apply to every instance of the type, before any instance exists.
		BarControlService.IsOverflowMenuItemHostProperty.OverrideDefaultValue<RibbonTabItemOverflowButton>(true);

		BarPopupButtonBase.KeyTipTextProperty.OverrideDefaultValue<RibbonTabItemOverflowButton>("00");
		ScreenTipService.ConfigureScreenTipProperties<RibbonTabItemOverflowButton>();
	}

	/// <summary>
	/// Disposes the specified bindings.
	/// </summary>
	/// <param name="bindings">The bindings.</param>
	private static void DisposeBindings(List<IDisposable>? bindings) {
		if (bindings is not null) {
			foreach (var item in bindings)
				item?.Dispose();
		}
	}

	/// <summary>
	/// Gets the cast current owner.
	/// </summary>
	internal RibbonTabItem? Owner => this.TemplatedParent as RibbonTabItem;

	/// <summary>
	/// Gets the current <see cref="Ribbon" />.
	/// </summary>
	private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;
	/// <summary>
	/// Raises the <see cref="BarControlBase.Closed" /> event.
	/// </summary>
	/// <param name="e">A <see cref="global::Avalonia.Interactivity.RoutedEventArgs" /> that contains the event data.</param>
	protected override void OnClosed(RoutedEventArgs e) {
		// Overflow context menu closed
		// Unwire events for command bar that formerly owned the just-closed overflow menu
		var storedBindings = Interlocked.Exchange(ref this.controlBindings, null);
		if (storedBindings is not null)
			Dispatcher.UIThread.InvokeAsync(() => DisposeBindings(storedBindings));
		base.OnClosed(e);
	}

	/// <summary>
	/// Returns an <see cref="AutomationPeer"/> to use for the <see cref="RibbonTabItemOverflowButton"/>.
	/// </summary>
	/// <returns>An <see cref="AutomationPeer"/> for the <see cref="RibbonTabItemOverflowButton"/>.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonTabItemOverflowButtonAutomationPeer(this);

	/// <summary>
	/// Raised when a key tip is opening.
	/// </summary>
	/// <param name="e">A <see cref="KeyTipOpeningEventArgs" /> that contains the event data.</param>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		// Alignment is changed only for this button's own key tip; key tips raised by other
		// sources are left untouched.
		if (e.Source == this) {
			e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
			e.Handled = true;
		}
	}

	/// <summary>
	/// Raises the opening event.
	/// </summary>
	/// <param name="e">Event data for the event.</param>
	protected override void OnOpening(CancelRoutedEventArgs e) {
		base.OnOpening(e);

		// A handled opening event is treated as cancelled, so the menu is not rebuilt.
		if (e is null || !e.Handled) {
			// Update generated overflow context menu with controls
			// Wire events for command bar that will own the overflow menu
			var newBindings = this.Ribbon?.InitializeRibbonTabItemOverflowButtonMenu(this);

			// Clear any old event bindings
			DisposeBindings(Interlocked.Exchange(ref this.controlBindings, newBindings));
		}
	}
}
