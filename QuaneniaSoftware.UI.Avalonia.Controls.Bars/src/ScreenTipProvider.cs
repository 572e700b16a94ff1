namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using Primitives;

/// <summary>
/// Identifies a provider that can build a <see cref="ScreenTip" />.
/// </summary>
internal class ScreenTipProvider {
	
	/// <summary>
	/// Yields the shortcut with a leading space and parentheses, ready to append to a title: "
	/// Ctrl+V " becomes " (Ctrl+V)". Returns null when gesture text is hidden, none is provided, or
	/// it trims to empty.
	/// </summary>
	private static string? GetInputGestureDisplayString(AvaloniaObject element) {
		if (BarControlService.GetIsInputGestureTextVisible(element)) {
			var inputGestureDisplayString = BarControlService.Current.InputGestureDisplayStringProvider.GetDisplayString(element);
			if (inputGestureDisplayString is not null) {
				var result = inputGestureDisplayString.Trim();
				if (!string.IsNullOrEmpty(result)) return $" ({result})";
			}
		}
		return null;
	}
	
	private static IRootBarControl? GetRootBarControl(Control element) {
		IRootBarControl? result;
		
		// First check the hierarchy of the element
		result = BarControlService.GetRootBarControl(element);
		if (result is not null) return result;
		
		// Next, check if the element is rooted in a template
		if (element is TemplatedControl templatedElement) {
			// Falls back only one level, to the templated parent, when the element's own hierarchy
			// gives no result.
			if (templatedElement.TemplatedParent is not null) {
				result = BarControlService.GetRootBarControl(templatedElement.TemplatedParent);
			}
		}
		
		return result;
	}
	
	private static bool ElementIsInRibbonQuickAccessToolBar(Control element) {
		if (BarControlService.GetIsInRibbonQuickAccessToolBar(element)) return true;
		if (element is TemplatedControl templatedElement) {
			if (templatedElement.TemplatedParent is not null) {
				if (BarControlService.GetIsInRibbonQuickAccessToolBar(templatedElement.TemplatedParent)) return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Creates a <see cref="ScreenTip" />.
	/// </summary>
	/// <param name="element">The element.</param>
	/// <param name="screenTipContent">The child element within the screen tip.</param>
	/// <returns>A new <see cref="ScreenTip" /> instance or <see langword="null" />.</returns>
	public virtual ScreenTip? CreateScreenTipUsingContent(AvaloniaObject element, object? screenTipContent) {
		// Verify the item passed through the ToolTip is a string and not empty or whitespace
		if (screenTipContent is string screenTipContentString && string.IsNullOrWhiteSpace(screenTipContentString))
			screenTipContent = null;
		
		var addKeyboardShortcut = false;
		var implicitHeaderCreated = false;
		object? header = ScreenTipService.GetScreenTipHeader(element);
		if (header is null) {
			implicitHeaderCreated = true;
			// The label stands in only when no explicit header is set. That origin decides below
			// whether the text stays as Header.
			header = BarControlService.CoerceTitleFromLabel(element);
		}
		
		if (header is string headerString) {
			headerString = headerString?.Trim() ?? string.Empty;
			// Whitespace-only headers become null, so a blank label alone produces no tip.
			header = string.IsNullOrEmpty(headerString) ? null : headerString;
		}
		
		if ((header is not null) || (screenTipContent is not null)) {
			// Add the display string to the end of the header
			if (header is string headerText) {
				var inputGestureDisplayString = GetInputGestureDisplayString(element);
				if (!string.IsNullOrWhiteSpace(inputGestureDisplayString)) {
					addKeyboardShortcut = true;
					header = headerText + inputGestureDisplayString;
				}
			}
			
			// For example, label "Paste" with a shortcut gives Content "Paste (Ctrl+V)" and no
			// Header. The same label without a shortcut stays as Header, which is the shape
			// IsToolTipEnabled can hide when the label is visible.
			if ((screenTipContent is null) && (header is not null) && (!implicitHeaderCreated || addKeyboardShortcut)) {
				screenTipContent = header;
				header = null;
			}
			
			// This is always marked implicit, even for an explicit header.
			// IsImplicitlyCreatedWithHeaderText still requires a header-only tip.
			return new ScreenTip(true) {
				Header = header,
				Content = screenTipContent,
				Footer = ScreenTipService.GetScreenTipFooter(element),
			};
		}
		
		return null;
	}
	
	/// <summary>
	/// Returns a value indicating whether the specified element has a related popup that is open.
	/// </summary>
	/// <param name="element">The element to check.</param>
	protected virtual bool ElementHasPopupOpen(AvaloniaObject element) {
		return element switch {
			BarPopupButtonBase { IsOpen: true } => true,
			MenuItem menuItem => menuItem.IsSubMenuOpen,
			_ => false,
		};
	}
	
	/// <summary>
	/// Returns a value indicating whether the screen tip is enabled.
	/// </summary>
	/// <param name="element">The element to check.</param>
	/// <param name="toolTip">The screen tip to check.</param>
	public virtual bool IsToolTipEnabled(AvaloniaObject element, object? toolTip) {
		// Do not display a ToolTip when a popup is open with a ToolTip
		if (ElementHasPopupOpen(element)) return false;
		
		// Do not display an implicitly created ToolTip whose header text is already shown by the visible label
		if (BarControlService.GetIsLabelVisible(element) && (toolTip is ScreenTip screenTip)) {
			// Rebuilds the label-plus-shortcut text the provider would use for an implicit header.
			// A null gesture string appends nothing.
			var implicitToolTipHeaderText = BarControlService.CoerceTitleFromLabel(element);
			if (!string.IsNullOrEmpty(implicitToolTipHeaderText))
				implicitToolTipHeaderText += GetInputGestureDisplayString(element);
			
			if (screenTip.IsImplicitlyCreatedWithHeaderText(implicitToolTipHeaderText))
				return false;
		}
		
		return true;
	}
}
