using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a button control that can preserve its checked state.
/// </summary>
[PseudoClasses(":checked", ":unchecked")]
public class BarToggleButton : BarButton {

	/// <summary>
	/// Identifies the <see cref="IsChecked"/> Avalonia property.
	/// </summary>
	/// <remarks>The avalonia property registered for this property uses the <see cref="BarControlService.IsCheckedProperty"/> avalonia property on the <see cref="BarControlService"/> type as its base.</remarks>
	public static readonly StyledProperty<bool> IsCheckedProperty = BarControlService.IsCheckedProperty.AddOwner<BarToggleButton>();

	/// <summary>
	/// Identifies the <see cref="IsCheckedChanged"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<RoutedEventArgs> IsCheckedChangedEvent = RoutedEvent.Register<BarToggleButton, RoutedEventArgs>(nameof(IsCheckedChanged), RoutingStrategies.Bubble);

	/// <summary>
	/// Initializes the <see cref="BarToggleButton"/> class.
	/// </summary>
	static BarToggleButton() {
		// Every IsChecked change, whether from a toggle, a binding or code, refreshes the
		// pseudo-classes and raises IsCheckedChanged.
		IsCheckedProperty.Changed.AddClassHandler<BarToggleButton>((button, e) => button.OnIsCheckedPropertyChanged(e));
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="BarToggleButton"/> class.
	/// </summary>
	public BarToggleButton() => UpdatePseudoClasses();

	private void OnIsCheckedPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		UpdatePseudoClasses();
		OnIsCheckedChanged();
	}

	private void UpdatePseudoClasses() {
		bool isChecked = IsChecked;
		// Both pseudo-classes are always set together, one on and one off, so styles can target
		// either state.
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":checked", isChecked);
		PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":unchecked", !isChecked);
	}

	/// <summary>
	/// Gets or sets whether the control is checked.
	/// </summary>
	public bool IsChecked {
		get => GetValue(IsCheckedProperty);
		set => SetValue(IsCheckedProperty, value);
	}

	/// <inheritdoc />
	protected override void OnClick() {
		// The state flips before base.OnClick runs, so Click handlers and the command observe the
		// new IsChecked value.
		Toggle();
		base.OnClick();
	}

	/// <summary>
	/// Returns an <see cref="AutomationPeer"/> (UI Automation equivalent) for this instance as part of the provided parent.
	/// </summary>
	/// <returns>The <see cref="AutomationPeer"/> object (UI Automation equivalent) for this control.</returns>
	/// <remarks>This member overrides <see cref="Control.OnCreateAutomationPeer()"/>.</remarks>
	protected override AutomationPeer OnCreateAutomationPeer() => new BarToggleButtonAutomationPeer(this);

	/// <summary>
	/// Raises the <see cref="IsCheckedChanged"/> event.
	/// </summary>
	protected virtual void OnIsCheckedChanged() => RaiseEvent(new RoutedEventArgs(IsCheckedChangedEvent, this));

	/// <summary>
	/// Occurs when the <see cref="IsChecked"/> property value changes.
	/// </summary>
	public event EventHandler<RoutedEventArgs> IsCheckedChanged {
		add => AddHandler(IsCheckedChangedEvent, value);
		remove => RemoveHandler(IsCheckedChangedEvent, value);
	}

	/// <inheritdoc />
	protected override Type StyleKeyOverride => typeof(BarButton);

	/// <summary>
	/// Toggles the state of <see cref="IsChecked"/>.
	/// </summary>
	protected internal virtual void Toggle() => this.SetCurrentValue(IsCheckedProperty, !IsChecked);
}
