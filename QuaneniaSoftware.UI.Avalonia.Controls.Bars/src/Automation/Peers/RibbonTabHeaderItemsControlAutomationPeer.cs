namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// An automation peer for a <see cref="RibbonTabHeaderItemsControl"/>.
/// </summary>
public class RibbonTabHeaderItemsControlAutomationPeer : ItemsControlAutomationPeer, IScrollProvider, ISelectionProvider
{
	/// <summary>
	/// Holds the scroll pattern of the overflow presenter, or null when there is no presenter or
	/// its peer offers no scroll pattern; this peer forwards scroll calls to it.
	/// </summary>
	private readonly IScrollProvider? scrollProvider;

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabHeaderItemsControlAutomationPeer"/> class.
	/// </summary>
	public RibbonTabHeaderItemsControlAutomationPeer(RibbonTabHeaderItemsControl owner)
		: base(owner)
	{
		// The overflow presenter is read once, during construction, so a presenter assigned later
		// is never picked up and scrolling stays unsupported for this peer.
		var overflowPresenter = owner.OverflowPresenter;
		if (overflowPresenter == null)
			return;

		// The presenter's own peer supplies the scroll pattern, so the tab header strip reports
		// the presenter's scroll state as its own.
		scrollProvider = CreatePeerForElement(overflowPresenter)?.GetProvider<IScrollProvider>();
	}

	/// <inheritdoc/>
	bool IScrollProvider.HorizontallyScrollable
		=> scrollProvider?.HorizontallyScrollable ?? false;

	/// <inheritdoc/>
	double IScrollProvider.HorizontalScrollPercent
		=> scrollProvider?.HorizontalScrollPercent ?? -1d;

	/// <inheritdoc/>
	double IScrollProvider.HorizontalViewSize
		=> scrollProvider?.HorizontalViewSize ?? 100.0d;

	/// <inheritdoc/>
	bool IScrollProvider.VerticallyScrollable
		=> scrollProvider?.VerticallyScrollable ?? false;

	/// <inheritdoc/>
	double IScrollProvider.VerticalScrollPercent
		=> scrollProvider?.VerticalScrollPercent ?? -1d;

	/// <inheritdoc/>
	double IScrollProvider.VerticalViewSize
		=> scrollProvider?.VerticalViewSize ?? 100.0d;

	/// <inheritdoc/>
	void IScrollProvider.Scroll(ScrollAmount horizontalAmount, ScrollAmount verticalAmount)
	{
		// The field is copied to a local before the null check, so the check and the call both use
		// the same value.
		var scrollProvider = this.scrollProvider;
		if (scrollProvider == null)
			return;

		scrollProvider.Scroll(horizontalAmount, verticalAmount);
	}

	/// <inheritdoc/>
	void IScrollProvider.SetScrollPercent(double horizontalPercent, double verticalPercent)
	{
		// With no provider the call does nothing instead of throwing, which matches the
		// properties: they report not scrollable, -1 percent and a 100 view size.
		var scrollProvider = this.scrollProvider;
		if (scrollProvider == null)
			return;

		scrollProvider.SetScrollPercent(horizontalPercent, verticalPercent);
	}

	/// <inheritdoc/>
	bool ISelectionProvider.CanSelectMultiple
		=> false;

	/// <inheritdoc/>
	IReadOnlyList<AutomationPeer> ISelectionProvider.GetSelection()
		=> [.. this.GetChildren().Where(x => x is ISelectionItemProvider { IsSelected: true })];

	/// <inheritdoc/>
	bool ISelectionProvider.IsSelectionRequired
		=> true;

	/// <summary>
	/// Notifies that the selection has changed.
	/// </summary>
	internal void NotifySelectionChanged()
		=> this.RaisePropertyChangedEvent(SelectionPatternIdentifiers.SelectionProperty, null, null);

	/// <summary>
	/// Gets the <see cref="AutomationControlType"/> for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType"/>.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Tab;

	/// <summary>
	/// Gets the class name for this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The class name.
	/// </returns>
	protected override string GetClassNameCore()
		=> this.Owner.GetType().Name;

	/// <summary>
	/// Gets the localized name for the control type that is associated with this automation peer.
	/// </summary>
	/// <returns>
	/// By default, the value of JSON key 'ribbonTabHeaderItemsControlAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon tabs";

	/// <summary>
	/// Gets a control pattern that is associated with the UI Automation peer that implements <see cref="IScrollProvider"/>.
	/// </summary>
	/// <param name="providerType">
	/// A value from the enumeration identifying the requested control pattern.
	/// </param>
	/// <returns>
	/// The object that supports the control pattern, or <c>null</c> if unsupported.
	/// </returns>
	protected override object? GetProviderCore(Type providerType)
	{
		// The base class would hand back this peer for IScrollProvider because the class
		// implements it; returning null hides the scroll pattern when there is nothing to forward
		// to.
		if (providerType == typeof(IScrollProvider) && this.scrollProvider == null)
			return null;

		return base.GetProviderCore(providerType);
	}
}
