namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;

using global::Avalonia.Automation.Peers;
using global::Avalonia.Automation.Provider;
using System;

/// <summary>
/// An automation peer for a <see cref="RibbonTabItem"/>.
/// </summary>
public class RibbonTabItemAutomationPeer : ControlAutomationPeer, IScrollProvider
{
	/// <summary>
	/// Holds the scroll pattern of the tab content's overflow presenter, or null when scrolling is
	/// not available; every scroll member forwards to it.
	/// </summary>
	private readonly IScrollProvider? scrollProvider;

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonTabItemAutomationPeer"/> class.
	/// </summary>
	public RibbonTabItemAutomationPeer(RibbonTabItem owner)
		: base(owner)
	{
		// The owner is cast again here to read OverflowPresenter; if that cast fails, the provider
		// stays null.
		if (this.Owner is not RibbonTabItem tabItem)
			return;

		// The presenter is read only in the constructor, so a presenter assigned after the peer is
		// created is never seen and scrolling stays unsupported.
		var overflowPresenter = tabItem.OverflowPresenter;
		if (overflowPresenter == null)
			return;

		// Scroll support comes from the presenter's own peer, so the tab content reports the
		// presenter's scroll position and view size as its own.
		this.scrollProvider = CreatePeerForElement(overflowPresenter)?.GetProvider<IScrollProvider>();
	}

	/// <inheritdoc/>
	bool IScrollProvider.HorizontallyScrollable
		=> this.scrollProvider?.HorizontallyScrollable ?? false;

	/// <inheritdoc/>
	double IScrollProvider.HorizontalScrollPercent
		=> this.scrollProvider?.HorizontalScrollPercent ?? -1d;

	/// <inheritdoc/>
	double IScrollProvider.HorizontalViewSize
		=> this.scrollProvider?.HorizontalViewSize ?? 100.0d;

	/// <inheritdoc/>
	bool IScrollProvider.VerticallyScrollable
		=> this.scrollProvider?.VerticallyScrollable ?? false;

	/// <inheritdoc/>
	double IScrollProvider.VerticalScrollPercent
		=> this.scrollProvider?.VerticalScrollPercent ?? -1d;

	/// <inheritdoc/>
	double IScrollProvider.VerticalViewSize
		=> this.scrollProvider?.VerticalViewSize ?? 100.0d;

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
		// With no provider, scroll requests do nothing; the properties then report not scrollable,
		// -1 percent and a 100 view size.
		var scrollProvider = this.scrollProvider;
		if (scrollProvider == null)
			return;

		scrollProvider.SetScrollPercent(horizontalPercent, verticalPercent);
	}

	/// <summary>
	/// Gets the <see cref="AutomationControlType"/> for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The <see cref="AutomationControlType"/>.
	/// </returns>
	protected override AutomationControlType GetAutomationControlTypeCore()
		=> AutomationControlType.Pane;

	/// <summary>
	/// Gets the automation ID for the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The string containing the automation ID.
	/// </returns>
	protected override string GetAutomationIdCore()
		=> this.ResolveAutomationId(base.GetAutomationIdCore);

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
	/// By default, the value of JSON key 'ribbonTabItemAutomationPeerControlType'.
	/// </returns>
	protected override string GetLocalizedControlTypeCore()
		=> "ribbon content";

	/// <summary>
	/// Gets the name of the element associated with this <see cref="AutomationPeer"/>.
	/// </summary>
	/// <returns>
	/// The name.
	/// </returns>
	protected override string GetNameCore()
		=> this.ResolveName(base.GetNameCore);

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
		// Because this class implements IScrollProvider, the base class would return this peer;
		// returning null keeps the scroll pattern hidden when no provider exists.
		if (providerType == typeof(IScrollProvider) && this.scrollProvider == null)
			return null;

		return base.GetProviderCore(providerType);
	}
}
