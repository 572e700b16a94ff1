namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using QuaneniaSoftware.UI.Avalonia.Controls;
using Automation.Peers;
using global::Avalonia;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Interactivity;
using global::Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;

/// <summary>
/// Represents a button that hosts a <see cref="RibbonGroup"/> overflow menu.
/// </summary>
[ToolboxItem(false)]
public class RibbonGroupOverflowButton : BarPopupButtonBase {
	/// <summary>
	/// Holds the bindings created when the menu opened. The field is null while the menu is closed
	/// and is swapped atomically on open and close.
	/// </summary>
	private List<IDisposable>? initializeBindings;

	/// <summary>
	/// Initializes static members of the <see cref="RibbonGroupOverflowButton"/> class.
	/// </summary>
	static RibbonGroupOverflowButton() {
		// Ensure that this control is an overflow menu item host
		BarControlService.IsOverflowMenuItemHostProperty.OverrideDefaultValue<RibbonGroupOverflowButton>(true);

		ScreenTipService.ConfigureScreenTipProperties<RibbonGroupOverflowButton>();
	}

	/// <summary>
	/// Disposes all bindings.
	/// </summary>
	/// <param name="bindings">The <see cref="List{T}"/> of bindings to dispose.</param>
	private static void DisposeBindings(List<IDisposable>? bindings) {
		if (bindings != null)
			foreach (var binding in bindings)
				binding?.Dispose();
	}

	/// <summary>
	/// Gets the owner <see cref="RibbonGroup"/>.
	/// </summary>
	internal RibbonGroup? Owner => this.TemplatedParent as RibbonGroup;

	/// <summary>
	/// Gets the <see cref="Ribbon"/> ancestor.
	/// </summary>
	private Ribbon? Ribbon => BarControlService.GetRootBarControl(this) as Ribbon;

	/// <inheritdoc/>
	protected override void OnClosed(RoutedEventArgs e) {
		// Dispose the bindings for the next time the menu is opened...this prevents orphaned bindings from various scenarios
		var initializeBindings = Interlocked.Exchange(ref this.initializeBindings, null);
		// Disposal is queued on the UI thread rather than run inline, so bindings are not torn
		// down while the closing event is still being handled.
		if (initializeBindings != null)
			Dispatcher.UIThread.InvokeAsync(() => DisposeBindings(initializeBindings));

		base.OnClosed(e);
	}

	/// <inheritdoc/>
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonGroupOverflowButtonAutomationPeer(this);

	/// <inheritdoc/>
	protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
		// Position the key tip below & center at the button;
		if (e.Source == this) {
			// The key tip's right edge sits at the button's center and its top at the button's
			// bottom. Setting Handled keeps other handlers from replacing this placement.
			e.HorizontalAlignment = KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter;
			e.VerticalAlignment = KeyTipVerticalAlignment.KeyTipTopAtTargetBottom;
			e.Handled = true;
		}
	}

	/// <inheritdoc/>
	protected override void OnOpening(CancelRoutedEventArgs e) {
		base.OnOpening(e);

		// Initialize the overflow menu when opening was not cancelled, disposing any prior bindings
		if (e is null || !e.Handled) {
			// With no Ribbon ancestor, the stored bindings become null and any earlier ones are
			// still disposed.
			var ribbon = this.Ribbon;
			// Exchange stores the new bindings before the old ones are disposed, so the field is
			// never left holding bindings that were already disposed. Bindings from an earlier
			// open that never closed are released here.
			DisposeBindings(Interlocked.Exchange(ref this.initializeBindings, ribbon?.InitializeRibbonGroupOverflowButtonMenu(this)));
		}
	}
}
