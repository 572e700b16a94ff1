using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a selectable item inside a toolbar, menu, or context menu.
/// </summary>
[TemplatePart("PART_PopupToggle", typeof(IInputElement))]
[PseudoClasses(":pressed")]
[ToolboxItem(false)]
public class BarSplitMenuItem : BarMenuItem
{
    private Boolean _isPressed;
    private Visual? _popupToggle;

    private Boolean IsPressed
    {
        get => _isPressed;
        set
        {
            if (_isPressed == value)
                return;

            _isPressed = value;
            this.PseudoClasses.SetWorkaround(":pressed", _isPressed);
        }
    }

    private Visual? PART_PopupToggle
    {
        get => _popupToggle;
        set
        {
            if (_popupToggle == value)
                return;

            _popupToggle = value;
        }
    }

    /// <summary>
    /// Gets whether clicking this menu item to execute is allowed.
    /// </summary>
    /// <returns>
    /// <c>true</c> if clicking this menu item to execute is allowed explicitly; otherwise, <c>false</c>.
    /// </returns>
    protected override Boolean CanExplicitlyToggleOnClick => this.ItemsView.Count > 0;

    /// <summary>
    /// Closes the nearest MenuBase ancestor. If none is found, nothing happens.
    /// </summary>
    private static void CloseParentMenu(StyledElement? styledElement)
    {
        // Walk up the parents to the menu that hosts this item.
        while (styledElement is not null)
        {
            if (styledElement is MenuBase menuBase)
            {
                menuBase.Close();
                return;
            }

            styledElement = styledElement.Parent;
        }
    }

    /// <summary>
    /// The popup toggle sits inside this item, so it must be excluded; a press on it goes to base
    /// handling, which opens the submenu.
    /// </summary>
    private Boolean IsPointerOverSelf(PointerEventArgs e)
        => QuaneniaSoftware.UI.Avalonia.Input.InputExtensions.IsPointerOver(e, this) && this.IsPointerOverPopupToggle(e) is false;

    private Boolean IsPointerOverPopupToggle(PointerEventArgs e)
    {
        if (this.PART_PopupToggle is not { } popupToggle)
            return false;

        return QuaneniaSoftware.UI.Avalonia.Input.InputExtensions.IsPointerOver(e, popupToggle);
    }

    /// <summary>
    /// Called when the <see cref="TemplatedControl.ApplyTemplate"/> method is called.
    /// </summary>
    /// <param name="e">The <see cref="TemplateAppliedEventArgs" /> that contains the event data.</param>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        this.PART_PopupToggle = e.NameScope.Get<Visual?>("PART_PopupToggle");
    }

    /// <summary>
    /// Returns class-specific <see cref="AutomationPeer"/> implementations for the Avalonia automation infrastructure.
    /// </summary>
    /// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
        => new Controls.Bars.Automation.Peers.BarSplitMenuItemAutomationPeer(this);

    /// <summary>
    /// Invoked when an unhandled <see cref="InputElement.KeyDown"/> attached event reaches an element in its route that is derived from this class. Implement this method
    /// to add class handling for this event.
    /// </summary>
    /// <param name="e">Provides data about the event.</param>
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // Forward pressing Return key to our OnClick method
        if (e.Key == global::Avalonia.Input.Key.Enter)
        {
            // Handled is set before calling base, so Enter runs the click instead of the base key
            // handling.
            e.Handled = true;
            this.OnClick(e);
        }

        base.OnKeyDown(e);
    }

    /// <summary>
    /// Called when the pointer is pressed over this control.
    /// </summary>
    /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance that contains the event data.</param>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        if (this.IsPointerOverSelf(e))
        {
            var point = e.GetCurrentPoint(this);
            var properties = point.Properties;
            if (properties.IsLeftButtonPressed)
            {
                // A left press on the main part closes any open submenu and marks the item
                // pressed. The click itself fires only on release.
                this.IsPressed = true;
                this.IsSubMenuOpen = false;
                e.Handled = true;
                return;
            }
        }

        base.OnPointerPressed(e);
    }

    /// <summary>
    /// Called when the pointer is released over this control.
    /// </summary>
    /// <param name="e">The <see cref="PointerReleasedEventArgs"/> instance that contains the event data.</param>
    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        // Only a release after our own press counts. A release that began elsewhere, or on the
        // toggle, falls through to base.
        if (this.IsPressed)
        {
            this.IsPressed = false;

            // Dragging off the main part before release cancels the click but still clears the
            // pressed state.
            if (this.IsPointerOverSelf(e) && e.InitialPressMouseButton == MouseButton.Left)
            {
                this.OnClick(e);

                if (this.StaysOpenOnClick == false)
                    CloseParentMenu(this);

                e.Handled = true;
                return;
            }
        }

        base.OnPointerReleased(e);
    }

    /// <summary>
    /// Updates the control's enabled properties.
    /// </summary>
    protected override void UpdateEnabledProperties()
    {
        if (this.Command is not null)
            this.CanEffectivelyExecute = QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.CanExecute(this.Command, this.CommandParameter);
        else
            this.CanEffectivelyExecute = true;

        if (this.PopupOpeningCommand is not null)
            this.CanEffectivelyOpenPopup = QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter) && this.HasSubMenu;
        else
            this.CanEffectivelyOpenPopup = this.CanEffectivelyExecute && this.HasSubMenu;
    }
}
