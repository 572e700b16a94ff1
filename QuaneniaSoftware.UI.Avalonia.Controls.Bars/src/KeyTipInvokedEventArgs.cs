namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using System;

/// <summary>
/// Provides event data for the <see cref="KeyTipService.KeyTipInvokedEvent"/>.
/// </summary>
public class KeyTipInvokedEventArgs : RoutedEventArgs
{
    /// <summary>
    /// Defaults to false, so focus is not restored unless a handler opts in.
    /// </summary>
    private bool canRestoreFocus;
    /// <summary>
    /// Null means there is no scope to pop; callers should check before invoking.
    /// </summary>
    private Action? popScopeAction;
    /// <summary>
    /// Null means the key tip targets no scope.
    /// </summary>
    private InputElement? targetScope;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyTipInvokedEventArgs"/> class.
    /// </summary>
    public KeyTipInvokedEventArgs()
	{
		// Bound to the invoked event here so handlers raising these args need not set the routed
		// event themselves.
		this.RoutedEvent = KeyTipService.KeyTipInvokedEvent;
	}	

	/// <summary>
	/// Gets or sets a value indicating whether focus can be restored to the current focused element.
	/// </summary>
	public bool CanRestoreFocus
	{
		get { return this.canRestoreFocus; }
		set { this.canRestoreFocus = value; }
	}

	/// <summary>
	/// Gets or sets the action that pops the <see cref="KeyTipScope"/> that was invoked by the related <see cref="KeyTip"/>.
	/// </summary>
	public Action? PopScopeAction
	{
		get { return this.popScopeAction; }
		set { this.popScopeAction = value; }
	}

	/// <summary>
	/// Gets or sets the scope targeted by the related <see cref="KeyTip"/>.
	/// </summary>
	public InputElement? TargetScope
	{
		get { return this.targetScope; }
		set { this.targetScope = value; }
	}
}
