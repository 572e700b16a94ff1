using System;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a user interface (UI) element that allows a user to initiate an action, such as clicking a button, menu item, or other clickable object and have a popup displayed that provides command options.
/// </summary>
public class BarSplitButton : BarPopupButton
{
    /// <summary>
    /// Identifies the <see cref="PopupIndicatorMargin"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<Thickness> PopupIndicatorMarginProperty;

    /// <summary>
    /// Identifies the <see cref="ClickEvent"/> routed event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> ClickEvent;

    /// <summary>
    /// Occurs during the static constructor initialization.
    /// </summary>
    static BarSplitButton()
    {
        PopupIndicatorMarginProperty = AvaloniaProperty.Register<BarSplitButton, Thickness>(nameof(PopupIndicatorMargin));
        ClickEvent = RoutedEvent.Register<BarSplitButton, RoutedEventArgs>(nameof(Click), RoutingStrategies.Bubble);
    }

    internal void RaiseClickEvent() => this.OnClick();

    /// <summary>
    /// Occurs when the button is clicked.
    /// </summary>
    public event EventHandler<RoutedEventArgs> Click
    {
        add { this.AddHandler(BarSplitButton.ClickEvent, value, RoutingStrategies.Direct | RoutingStrategies.Bubble); }
        remove { this.RemoveHandler(BarSplitButton.ClickEvent, value); }
    }

    /// <summary>
    /// Called when the button is clicked.
    /// </summary>
    protected override void OnClick()
    {
        // When the command cannot execute, neither the Click event nor the command runs, and focus
        // is not restored.
        if (this.CanEffectivelyExecute is false)
            return;

        var e = new RoutedEventArgs(BarSplitButton.ClickEvent, this);
        this.RaiseEvent(e);

        // A Click handler that sets Handled stops the command from running. The command's invoke
        // result then becomes the final Handled value.
        if (e.Handled == false)
            e.Handled = QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.Invoke(this.Command, this.CommandParameter, CommandOperation.Execute);

        // Focus goes back to the main focus scope after every effective click, whether or not it
        // was handled.
        BarsFocusManager.RestoreFocusToMainFocusScope(this);
    }

    /// <summary>
    /// Returns class-specific <see cref="AutomationPeer"/> implementations for the Avalonia automation infrastructure.
    /// </summary>
    /// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
        => new Controls.Bars.Automation.Peers.BarSplitButtonAutomationPeer(this);

    /// <summary>
    /// Gets or sets a margin to apply to the popup indicator.
    /// </summary>
    /// <value>
    /// A margin to apply to the popup indicator.
    /// </value>
    public Thickness PopupIndicatorMargin
    {
        get => this.GetValue(BarSplitButton.PopupIndicatorMarginProperty);
        set => this.SetValue(BarSplitButton.PopupIndicatorMarginProperty, value);
    }

    /// <summary>
    /// Updates the control's enabled properties.
    /// </summary>
    protected override void UpdateEnabledProperties()
    {
        // With no command, the button counts as executable.
        if (this.Command is null)
            this.CanEffectivelyExecute = true;
        else
            this.CanEffectivelyExecute = QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.CanExecute(this.Command, this.CommandParameter);

        // Without a PopupOpeningCommand, the popup can open exactly when the main command can
        // execute; with one, it is judged on its own, using the same CommandParameter.
        if (this.PopupOpeningCommand is not null)
            this.CanEffectivelyOpenPopup = QuaneniaSoftware.UI.Avalonia.Input.CommandHelper.CanExecute(this.PopupOpeningCommand, this.CommandParameter);
        else
            this.CanEffectivelyOpenPopup = this.CanEffectivelyExecute;
    }
}
