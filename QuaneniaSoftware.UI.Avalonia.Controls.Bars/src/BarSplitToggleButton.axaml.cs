using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls.Metadata;
using Avalonia.Interactivity;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a control that can toggle between two states.
/// </summary>
[PseudoClasses(":checked", ":unchecked")]
public class BarSplitToggleButton : BarSplitButton
{
    /// <summary>
    /// Identifies the <see cref="IsChecked"/> dependency property.
    /// </summary>
    /// <value>
    /// The identifier for the <see cref="IsChecked"/> dependency property.
    /// </value>
    public static readonly StyledProperty<Boolean> IsCheckedProperty;

    /// <summary>
    /// Identifies the <see cref="IsCheckedChanged"/> routed event.
    /// </summary>
    public static readonly RoutedEvent<RoutedEventArgs> IsCheckedChangedEvent;

    /// <summary>
    /// Occurs during the static constructor initialization.
    /// </summary>
    static BarSplitToggleButton()
    {
        // The property is shared with BarControlService.IsCheckedProperty, so values set through
        // that attached property apply here too.
        IsCheckedProperty = BarControlService.IsCheckedProperty.AddOwner<BarSplitToggleButton>();
        IsCheckedChangedEvent = RoutedEvent.Register<BarSplitToggleButton, RoutedEventArgs>(nameof(IsCheckedChanged), RoutingStrategies.Bubble);

        IsCheckedProperty.Changed.AddClassHandler<BarSplitToggleButton>((x, e) => x.OnIsCheckedPropertyChanged());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BarSplitToggleButton"/> class.
    /// </summary>
    public BarSplitToggleButton()
    {
        // Pseudo-classes are set at construction because the changed handler does not run for the
        // default unchecked value.
        this.UpdatePseudoClasses();
    }

    /// <summary>
    /// Occurs when the <see cref="IsChecked"/> state changes.
    /// </summary>
    public event EventHandler<RoutedEventArgs> IsCheckedChanged
    {
        add { this.AddHandler(BarSplitToggleButton.IsCheckedChangedEvent, value, RoutingStrategies.Direct | RoutingStrategies.Bubble); }
        remove { this.RemoveHandler(BarSplitToggleButton.IsCheckedChangedEvent, value); }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the control is checked.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is checked; otherwise, <c>false</c>.
    /// </value>
    public Boolean IsChecked
    {
        get => this.GetValue<Boolean>(BarSplitToggleButton.IsCheckedProperty);
        set => this.SetValue<Boolean>(BarSplitToggleButton.IsCheckedProperty, value);
    }

    /// <summary>
    /// Called when the button is clicked.
    /// </summary>
    protected override void OnClick()
    {
        // The toggle happens before base.OnClick, so Click handlers and the command see the new
        // state. It toggles even when the command cannot execute and base returns early.
        this.Toggle();
        base.OnClick();
    }

    /// <summary>
    /// Returns class-specific <see cref="AutomationPeer"/> implementations for the Avalonia automation infrastructure.
    /// </summary>
    /// <returns>The class-specific subclass of <see cref="AutomationPeer"/>.</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
        => new Controls.Bars.Automation.Peers.BarSplitToggleButtonAutomationPeer(this);

    /// <summary>
    /// Called when the <see cref="IsChecked"/> state changes.
    /// </summary>
    protected virtual void OnIsCheckedChanged()
    {
        var e = new RoutedEventArgs(BarSplitToggleButton.IsCheckedChangedEvent, this);
        this.RaiseEvent(e);
    }

    /// <summary>
    /// Gets a value that overrides the <see cref="Styling.Style"/> to apply to this control type.
    /// </summary>
    protected override Type StyleKeyOverride => typeof(BarSplitButton);

    /// <summary>
    /// Toggles the state of the <see cref="BarSplitToggleButton"/> and sets the new state to the <see cref="IsChecked"/> state.
    /// </summary>
    protected internal virtual void Toggle() => this.SetCurrentValue(BarSplitToggleButton.IsCheckedProperty, (this.IsChecked is false) ? true : false);

    private void OnIsCheckedPropertyChanged()
    {
        // Pseudo-classes are updated before the event is raised, so handlers see the matching
        // visual state.
        this.UpdatePseudoClasses();
        this.OnIsCheckedChanged();
    }

    private void UpdatePseudoClasses()
    {
        var isChecked = this.IsChecked;
        this.PseudoClasses.SetWorkaround(":checked", isChecked);
        this.PseudoClasses.SetWorkaround(":unchecked", !isChecked);
    }
}
