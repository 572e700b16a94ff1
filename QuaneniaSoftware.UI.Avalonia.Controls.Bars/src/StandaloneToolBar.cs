using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a toolbar that can host menu items and various commands.
/// </summary>
[TemplatePart(Name = "PART_OverflowButton", Type = typeof(StandaloneToolBarOverflowButton))]
[TemplatePart(Name = "PART_OverflowPanel", Type = typeof(StandaloneToolBarOverflowPanel))]
public class StandaloneToolBar : ItemsControl, IOrientedElement, IOverflowingBarItemsControl, IOverflowingItemsControl, IRootBarControl, IVariantSizeItemContainer {
	/// <summary>
	/// Identifies the <see cref="HasShadow"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> HasShadowProperty = AvaloniaProperty.Register<StandaloneToolBar, bool>(
		nameof(HasShadow));

	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<bool> IsOverflowedProperty = AvaloniaProperty.Register<StandaloneToolBar, bool>(
		nameof(IsOverflowed));

	/// <summary>
	/// Identifies the <see cref="ItemContainerTemplateSelector"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<IItemContainerTemplateSelector?> ItemContainerTemplateSelectorProperty =
		BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<StandaloneToolBar>();

	/// <summary>
	/// Identifies the <see cref="ItemSpacing"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<double> ItemSpacingProperty = AvaloniaProperty.Register<StandaloneToolBar, double>(
		nameof(ItemSpacing), 1d, validate: e => e.IsNonnegative());

	/// <summary>
	/// Identifies the <see cref="Orientation"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<StandaloneToolBar, Orientation>(
		nameof(Orientation));

	/// <summary>
	/// Identifies the <see cref="OverflowButtonKeyTipText"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<string?> OverflowButtonKeyTipTextProperty = AvaloniaProperty.Register<StandaloneToolBar, string?>(
		nameof(OverflowButtonKeyTipText), "00");

	/// <summary>
	/// Identifies the <see cref="OverflowButtonToolTip"/> avalonia property.
	/// </summary>
	public static readonly StyledProperty<object?> OverflowButtonToolTipProperty = AvaloniaProperty.Register<StandaloneToolBar, object?>(
		nameof(OverflowButtonToolTip));

	/// <summary>
	/// Identifies the <see cref="MenuOpening"/> routed event.
	/// </summary>
	public static readonly RoutedEvent<BarMenuEventArgs> MenuOpeningEvent = RoutedEvent.Register<StandaloneToolBar, BarMenuEventArgs>(
		nameof(MenuOpening), RoutingStrategies.Bubble);

	private StandaloneToolBarOverflowButton? overflowButton;
	private OverflowingItemsControlOverflowPanel? overflowPanel;
	static StandaloneToolBar() {
		ItemSpacingProperty.Changed.AddClassHandler<StandaloneToolBar>((x, _) => x.InvalidateItemsHostPanelLayout());
		// This handler invalidates layout, and layout sets the overflowed count, which sets
		// IsOverflowed. The cycle ends because Changed fires only when the value actually differs.
		IsOverflowedProperty.Changed.AddClassHandler<StandaloneToolBar>((x, _) => x.InvalidateItemsHostPanelLayout());
		OrientationProperty.Changed.AddClassHandler<StandaloneToolBar>((x, _) => x.InvalidateItemsHostPanelLayout());
		// Registered on this class, so only counts set on the toolbar itself update IsOverflowed.
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.Changed.AddClassHandler<StandaloneToolBar>((x, e) => x.HandleOverflowedItemCountPropertyChanged(e));
		// Starting at 0 keeps IsOverflowed false until the panel reports an overflow.
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.OverrideDefaultValue<StandaloneToolBar>(0);
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="StandaloneToolBar"/> class.
	/// </summary>
	public StandaloneToolBar() {
		// The toolbar is its own root bar control, so descendants that look up the root resolve to
		// it.
		BarControlService.SetRootBarControl(this, this);
		QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
		Ribbon.SetLayoutMode(this, RibbonLayoutMode.Simplified);
		// Subscribed once for the lifetime of the control. All context requests bubbling through
		// the toolbar go through NotifyContextRequested.
		ContextRequested += OnContextRequested;
	}

	/// <summary>
	/// Gets a value indicating whether the bar is overflowed with items that do not fit.
	/// </summary>
	bool IOverflowingBarItemsControl.IsOverflowed => IsOverflowed;

	/// <summary>
	/// Gets a value indicating whether overflowing is enabled for the specific type of element.
	/// </summary>
	bool IOverflowingItemsControl.CanOverflow => true;

	/// <summary>
	/// Gets the items host panel.
	/// </summary>
	Panel IOverflowingItemsControl.ItemsHostPanel => ItemsHostPanel;

	/// <summary>
	/// Gets the overflow panel.
	/// </summary>
	Panel IOverflowingItemsControl.OverflowPanel => OverflowPanel;

	/// <summary>
	/// Gets or sets a value indicating whether the container has overflowed items.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the container has overflowed items; otherwise, <see langword="false"/>.
	/// </value>
	bool IVariantSizeItemContainer.HasOverflowedItems {
		get => IsOverflowed;
		set => IsOverflowed = value;
	}

	/// <summary>
	/// Gets an <see cref="IEnumerable{T}"/> for the child items.
	/// </summary>
	IEnumerable<IVariantSizeItem> IVariantSizeItemContainer.Items {
		get {
			// Only realized containers that implement IVariantSizeItem are yielded. Indices
			// without a container, or with another container type, are skipped.
			for (var index = 0; index < this.Items.Count; index++) {
				if (this.ContainerFromIndex(index) is IVariantSizeItem item)
					yield return item;
			}
		}
	}

	/// <summary>
	/// Gets an optional <see cref="IEnumerable{Variant}"/> of available variants.
	/// </summary>
	IEnumerable<IVariant>? IVariantSizeItemContainer.Variants => null;

	/// <summary>
	/// Applies the variant sizing based on the available size.
	/// </summary>
	/// <returns>The desired size.</returns>
	Size IVariantSizeItemContainer.ApplyVariantSizing(Size availableSize) =>
		default;

	/// <summary>
	/// Invalidates the items host panel layout.
	/// </summary>
	internal void InvalidateItemsHostPanelLayout() {
		var panel = ItemsHostPanel;
		// ItemsPanelRoot is null until the template has created the items panel, so early property
		// changes are ignored.
		if (panel == null)
			return;

		panel.InvalidateMeasureForVisualAncestorPath<StandaloneToolBar>(true);
	}

	/// <summary>
	/// Gets or sets whether the overflow popup is open.
	/// </summary>
	internal bool IsOverflowPopupOpen {
		// With no overflow button in the template, the popup reads as closed and setting the value
		// does nothing.
		get => overflowButton?.IsPopupOpen ?? false;
		set {
			// Writes only on a real change, so assigning the current state does not touch the
			// button.
			if ((overflowButton is not null) && (IsOverflowPopupOpen != value))
				overflowButton.IsPopupOpen = value;
		}
	}

	/// <summary>
	/// Gets the items host panel.
	/// </summary>
	internal Panel? ItemsHostPanel => ItemsPanelRoot;

	private void HandleOverflowedItemCountPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		// A null count counts as zero. For example, a count of 3 gives true and a count of 0 gives
		// false.
		this.IsOverflowed = (((int?)e.NewValue) ?? 0) > 0;
	}

	private StandaloneToolBarOverflowButton? OverflowButton {
		get => this.overflowButton;
		set {
			if (this.overflowButton == value)
				return;

			// Old bindings are cleared before the new button is bound, so a replaced template part
			// stops following this toolbar.
			if (this.overflowButton != null)
				this.overflowButton.ClearCommonParentElementPropertyBindings();

			this.overflowButton = value;

			if (this.overflowButton != null)
				this.overflowButton.BindToCommonPropertiesFromParentElement(this);
		}
	}

	private OverflowingItemsControlOverflowPanel? OverflowPanel {
		get => this.overflowPanel;
		set {
			if (this.overflowPanel == value)
				return;

			this.overflowPanel = value;
		}
	}

	/// <summary>
	/// Clears the specified container.
	/// </summary>
	/// <param name="container">The container.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		// Mirrors the binding made in PrepareContainerForItemOverride, so a recycled container
		// does not keep tracking this toolbar.
		container.ClearCommonParentElementPropertyBindings();
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates or identifies the element used to display the specified item.
	/// </summary>
	/// <param name="item">The item to create a container for.</param>
	/// <param name="index">The index of the item.</param>
	/// <param name="recycleKey">The recycle key used to retrieve a recycled container.</param>
	/// <returns>The element used to display the specified item.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> (BarControlService.GetItemContainerTemplateSelector(this) is { } selector ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null)
			?? base.CreateContainerForItemOverride(item, index, recycleKey);

	/// <summary>
	/// Gets or sets a value indicating whether the toolbar has a shadow effect.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the toolbar has a shadow effect; otherwise, <see langword="false"/>.
	/// </value>
	public bool HasShadow {
		get => GetValue(HasShadowProperty);
		set => SetValue(HasShadowProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the stand-alone toolbar is overflowed.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the stand-alone toolbar is overflowed; otherwise, <see langword="false"/>.
	/// </value>
	public bool IsOverflowed {
		get => GetValue(IsOverflowedProperty);
		private set => SetValue(IsOverflowedProperty, value);
	}

	/// <summary>
	/// Gets or sets the item container template selector.
	/// </summary>
	/// <value>
	/// The item container template selector.
	/// </value>
	public IItemContainerTemplateSelector? ItemContainerTemplateSelector {
		get => GetValue(ItemContainerTemplateSelectorProperty);
		set => SetValue(ItemContainerTemplateSelectorProperty, value);
	}

	/// <summary>
	/// Gets or sets the spacing between items.
	/// </summary>
	/// <value>
	/// The spacing between items.
	/// </value>
	public double ItemSpacing {
		get => GetValue(ItemSpacingProperty);
		set => SetValue(ItemSpacingProperty, value);
	}

	/// <summary>
	/// Called when a <see cref="TemplatedControl.Template"/> has been applied to the control.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// The overflow button is optional, so Find yields null if it is absent. The panel is
		// required, and Get throws when it is missing.
		this.OverflowButton = e.NameScope.Find<StandaloneToolBarOverflowButton>("PART_OverflowButton");
		this.OverflowPanel = e.NameScope.Get<StandaloneToolBarOverflowPanel>("PART_OverflowPanel");
	}

	/// <summary>
	/// Called when an <see cref="StyledElement"/> is attached to a rooted visual tree.
	/// </summary>
	/// <param name="e">The event args.</param>
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);
		// Notified on both attach and detach, so focus handling and the active key tip scope
		// follow the current tree.
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	private void OnContextRequested(object? sender, ContextRequestedEventArgs e) {
		this.NotifyContextRequested(e);
	}

	/// <summary>
	/// Creates an <see cref="AutomationPeer"/> for this <see cref="StandaloneToolBar"/>.
	/// </summary>
	/// <returns>The <see cref="AutomationPeer"/> for the control.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() =>
		new StandaloneToolBarAutomationPeer(this);

	/// <summary>
	/// Called when an <see cref="StyledElement"/> is detached from a rooted visual tree.
	/// </summary>
	/// <param name="e">The event args.</param>
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnDetachedFromVisualTree(e);
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <summary>
	/// Gets or sets the orientation of the bar items.
	/// </summary>
	/// <value>
	/// The orientation.
	/// </value>
	public Orientation Orientation {
		get => GetValue(OrientationProperty);
		set => SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the text to use for keyboard key tips on the overflow button.
	/// </summary>
	public string? OverflowButtonKeyTipText {
		get => GetValue(OverflowButtonKeyTipTextProperty);
		set => SetValue(OverflowButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the overflow button tool tip.
	/// </summary>
	/// <value>
	/// The overflow button tool tip.
	/// </value>
	public object? OverflowButtonToolTip {
		get => GetValue(OverflowButtonToolTipProperty);
		set => SetValue(OverflowButtonToolTipProperty, value);
	}

	/// <summary>
	/// Prepares the specified container to display the specified item.
	/// </summary>
	/// <param name="container">The container that's used to display the given item.</param>
	/// <param name="item">The item to display.</param>
	/// <param name="index">The index.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// Validation and property binding happen before base preparation, so the container already
		// fits the toolbar context when base runs.
		BarsHelper.ValidateContainerForToolBarContext(container);
		container.BindToCommonPropertiesFromParentElement(this);

		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Returns a <see cref="string"/> that represents the current object.
	/// </summary>
	/// <returns>
	/// A <see cref="string"/> that represents the current object.
	/// </returns>
	public override string ToString() => $"{this.GetType().FullName}[{this.Items.Count} items]";

	/// <summary>
	/// Occurs when a menu is opening.
	/// </summary>
	public event EventHandler<BarMenuEventArgs>? MenuOpening {
		add => AddHandler(MenuOpeningEvent, value!);
		remove => RemoveHandler(MenuOpeningEvent, value!);
	}

	private bool NotifyMenuOpening(BarMenuKind menuKind, MenuFlyout? menu, object? owner, out MenuFlyout? validMenu) {
		var e = new BarMenuEventArgs(menuKind) { Menu = menu, Owner = owner };
		// The ??= assignments fill these only if the args constructor left them unset. RaiseEvent
		// then routes the args as MenuOpening, starting at this toolbar.
		e.RoutedEvent ??= MenuOpeningEvent;
		e.Source ??= this;
		this.OnMenuOpening(e);

		// Read before the Cancel check so the out value is assigned on every path, including a
		// canceled one.
		validMenu = e.Menu as MenuFlyout;
		if (e.Cancel)
			return false;

		// A null menu always lets opening go ahead. A supplied menu opens only if, after handlers
		// run, Menu is a MenuFlyout with at least one item. A handler that swaps in another type
		// or empties the flyout therefore suppresses it.
		return menu == null || ((validMenu?.Items.Count ?? 0) > 0);
	}

	private bool NotifyMenuOpening(BarMenuKind menuKind, ItemsControl items) {
		var e = new BarMenuEventArgs(menuKind) { Menu = items };
		e.RoutedEvent ??= MenuOpeningEvent;
		e.Source ??= this;
		this.OnMenuOpening(e);

		var validMenu = e.Menu as MenuFlyout;
		if (e.Cancel)
			return false;

		// Only a ContextMenu is held to the non-empty check. It opens only when Menu ends up a
		// MenuFlyout with items. Other items controls open unless canceled.
		if (items is ContextMenu)
			return (validMenu?.Items.Count ?? 0) > 0;
		return true;
	}

	/// <summary>
	/// Called when the menu is opening.
	/// </summary>
	/// <param name="e">The <see cref="BarMenuEventArgs"/> instance containing the event data.</param>
	protected virtual void OnMenuOpening(BarMenuEventArgs e) =>
		RaiseEvent(e);

	/// <summary>
	/// The submenu's own menu item is passed as Menu. Since it is not a ContextMenu, only Cancel
	/// can stop it.
	/// </summary>
	bool IRootBarControl.NotifyMenuOpening(BarMenuItem menuItem) =>
		NotifyMenuOpening(BarMenuKind.MenuItemSubmenu, menuItem);

	bool IRootBarControl.NotifyMenuOpening(BarPopupButtonBase popupButton) =>
		NotifyMenuOpening(BarMenuKind.PopupButtonMenu, popupButton);

	private MenuFlyout? CreateContextMenuForControl(Control target) {
		var menu = MenuHelper.CreateBarMenuFlyout(this);

		// Handlers may replace or empty the menu, so the validated menu is returned rather than
		// the one built above. Null means canceled or nothing to show.
		if (NotifyMenuOpening(BarMenuKind.ControlContextMenu, menu, target, out var validatedMenu)) {
			if (validatedMenu is not null)
				return validatedMenu;
		}
		return null;
	}

	/// <summary>
	/// Notifies the root bar control that context was requested.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	internal void NotifyContextRequested(ContextRequestedEventArgs e) {
		// A handler closer to the source keeps priority, and a request is never served twice.
		if (e.Handled)
			return;

		if (e.Source is not Control controlSource)
			return;

		// InputHitTest is called with enabledElementsOnly false so a disabled descendant under the
		// pointer can still be found. The request is then re-raised from that element instead of
		// opening a menu for the original source.
		if (e.TryGetPosition(controlSource, out var position) &&
			controlSource.InputHitTest(position, false) is InputElement hitInputElement &&
			!hitInputElement.IsEffectivelyEnabled &&
			controlSource.IsVisualAncestorOf(hitInputElement)) {
			// Marks the original request handled so it does not also open a menu further up the
			// route.
			e.Handled = true;
			// The new args carry no pointer position. When this request bubbles back here,
			// TryGetPosition fails and the hit-test branch is skipped, so it cannot recurse.
			hitInputElement.RaiseEvent(new ContextRequestedEventArgs());
			return;
		}

		// Handled is true only when a menu was actually shown, so an unserved request keeps
		// bubbling.
		e.Handled = this.OpenContextMenuForElement(controlSource);
	}

	/// <summary>
	/// Opens the context menu for the specified element.
	/// </summary>
	/// <param name="sourceObj">The source element for the context menu.</param>
	/// <returns><see langword="true"/> if a context menu was opened; otherwise, <see langword="false"/>.</returns>
	public bool OpenContextMenuForElement(Control? sourceObj) {
		// The menu target may differ from the element that raised the request. If none is found,
		// nothing opens.
		var target = MenuHelper.FindContextMenuTarget(sourceObj);
		if (target is null)
			return false;

		if (this.CreateContextMenuForControl(target) is { } menu) {
			// Shown at the resolved target, not at the original source.
			menu.ShowAt(target);
			return true;
		}
		return false;
	}
}
