namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using Automation.Peers;
using Primitives;
using Media;
using Properties.Bars;
using System;

/// <summary>
/// Represents a fixed-style window that frames an application.
/// </summary>
/// <threadsafety static="true" instance="false" />
public class RibbonWindow : Window {
	
	/// <summary>
	/// Identifies the <see cref="TitleBarTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme> TitleBarThemeProperty = AvaloniaProperty.Register<RibbonWindow, ControlTheme>(
		nameof(TitleBarTheme));
	
	/// <summary>
	/// Creates a new <see cref="RibbonWindow"/> instance.
	/// </summary>
	public RibbonWindow() : base() {
		// This runs after the Window constructor and before any derived constructor body, so every
		// instance, including subclasses, goes through license validation.
		AssemblyInfo.Instance.ValidateLicense(this);
	}
	
	/// <summary>
	/// Returns a class that represents the automation peer for the <see cref="RibbonWindow"/>.
	/// </summary>
	/// <returns>A <see cref="RibbonWindowAutomationPeer"/> that represents the automation peer for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new RibbonWindowAutomationPeer(this);
	}
	
	/// <summary>
	/// Gets the value that represents the control type's style key.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(RibbonWindow);
	
	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> used for the title bar content.
	/// </summary>
	public ControlTheme TitleBarTheme {
		// No default is registered, so this reads null until a theme is assigned directly or by a
		// style.
		get => GetValue(TitleBarThemeProperty);
		set => SetValue(TitleBarThemeProperty, value);
	}
	
}
