using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the customizable item area of a <see cref="Ribbon"/>.
/// </summary>
[TemplatePart(Name = "PART_InlineCustomizeButton", Type = typeof(RibbonQuickAccessToolBarCustomizeButton))]
[TemplatePart(Name = "PART_InlineOverflowButton", Type = typeof(RibbonQuickAccessToolBarOverflowButton))]
[TemplatePart(Name = "PART_OverflowCustomizeButton", Type = typeof(RibbonQuickAccessToolBarCustomizeButton))]
[TemplatePart(Name = "PART_OverflowPanel", Type = typeof(RibbonQuickAccessToolBarOverflowPanel))]
public class RibbonQuickAccessToolBar : ItemsControl, IOverflowingBarItemsControl, IOverflowingItemsControl, IOrientedElement {

	// Property definitions
	public static readonly StyledProperty<bool> AllowLabelsProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(nameof(AllowLabels), false);
	public static readonly StyledProperty<IList> CommonItemsProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, IList>(nameof(CommonItems), null);
	public static readonly StyledProperty<string> CustomizeButtonKeyTipTextProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, string>(nameof(CustomizeButtonKeyTipText), "00");
	public static readonly StyledProperty<object> CustomizeButtonToolTipProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, object>(nameof(CustomizeButtonToolTip), null);
	public static readonly StyledProperty<bool> IsCustomizeButtonVisibleProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(nameof(IsCustomizeButtonVisible), true);
	public static readonly StyledProperty<bool> IsInWindowTitleBarProperty = BarControlService.IsInWindowTitleBarProperty.AddOwner<RibbonQuickAccessToolBar>();
	public static readonly StyledProperty<bool> IsOverflowedProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, bool>(nameof(IsOverflowed));
	public static readonly StyledProperty<string?> KeyTipTextPrefixProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, string?>(nameof(KeyTipTextPrefix), null);
	public static readonly StyledProperty<RibbonQuickAccessToolBarLocation> LocationProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, RibbonQuickAccessToolBarLocation>(nameof(Location), RibbonQuickAccessToolBarLocation.Below);
	public static readonly StyledProperty<string> OverflowButtonKeyTipTextProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, string>(nameof(OverflowButtonKeyTipText), "00");
	public static readonly StyledProperty<object?> OverflowButtonToolTipProperty = AvaloniaProperty.Register<RibbonQuickAccessToolBar, object?>(nameof(OverflowButtonToolTip), null);

	// Private member declarations
	private readonly Dictionary<string, HashSet<IDisposable>> bindingsLookup = new Dictionary<string, HashSet<IDisposable>>();
	private RibbonQuickAccessToolBarCustomizeButton? inlineCustomizeButton;
	private RibbonQuickAccessToolBarOverflowButton? inlineOverflowButton;
	private OverflowingItemsControlOverflowPanel? overflowPanel;
	private RibbonQuickAccessToolBarCustomizeButton? overflowPopupCustomizeButton;

	/// <summary>
	/// Initializes the <see cref="RibbonQuickAccessToolBar"/> class.
	/// </summary>
	static RibbonQuickAccessToolBar() {
		// Hides the toolbar only when all of these hold: the backstage is open, this is the
		// ribbon's own toolbar, it sits above the ribbon in the title bar, and the backstage asks
		// for it to be hidden. In every other case the incoming value passes through unchanged.
		IsVisibleProperty.OverrideMetadata<RibbonQuickAccessToolBar>(new StyledPropertyMetadata<bool>(coerce: (b, c) => {
			// Coercion runs for any owner, so anything that isn't this toolbar keeps its proposed
			// value.
			if (!(b is RibbonQuickAccessToolBar x))
				return c;
			if (x.Ribbon?.IsBackstageOpen == true && x.Ribbon.QuickAccessToolBar == x) {
				if (x.Ribbon.IsQuickAccessToolBarVisibleAboveInTitleBar && (x.Ribbon.Backstage?.ShouldHideQuickAccessToolBarWhenOpen ?? false))
					return false;
			}
			return c;
		}));
		OverflowingItemsControlPanelBase.OverflowedItemCountProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar, int>((x, e) => x.OnOverflowedItemCountChanged(e));
		AllowLabelsProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar, bool>((x, _) => x.OnAllowLabelsChanged());
		LocationProperty.Changed.AddClassHandler<RibbonQuickAccessToolBar, RibbonQuickAccessToolBarLocation>((x, _) => x.OnLocationChanged());
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="RibbonQuickAccessToolBar"/> class.
	/// </summary>
	public RibbonQuickAccessToolBar() {
		// Each instance gets its own observable list, so toolbars never share CommonItems through
		// the default value.
		this.CommonItems = new ObservableCollection<object>();
		// The toolbar marks itself so that descendants and lookups can tell toolbar copies from
		// originals.
		BarControlService.SetIsInRibbonQuickAccessToolBar(this, true);
	}

	/// <summary>
	/// Gets the orientation of the bar control.
	/// </summary>
	Orientation IOrientedElement.Orientation => Orientation.Horizontal;

	/// <summary>
	/// Gets a value that indicates if the items in the bar control have overflowed for the primary bar control.
	/// </summary>
	bool IOverflowingBarItemsControl.IsOverflowed => IsOverflowed;

	/// <summary>
	/// Gets a value that indicates the spacing between bar items, in device-independent units.
	/// </summary>
	double IOverflowingBarItemsControl.ItemSpacing => 2.0;

	/// <summary>
	/// Gets a value that indicates if the control can overflow items.
	/// </summary>
	bool IOverflowingItemsControl.CanOverflow => true;

	/// <summary>
	/// Gets the panel that contains un-overflowed items.
	/// </summary>
	Panel? IOverflowingItemsControl.ItemsHostPanel => this.ItemsHostPanel;

	/// <summary>
	/// Gets the panel that contains overflowed items in the overflow popup.
	/// </summary>
	Panel? IOverflowingItemsControl.OverflowPanel => this.OverflowPanel;

	/// <summary>
	/// Cloning goes through reflection-based services, so trimming can remove members that clones
	/// need.
	/// </summary>
	[UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Unreferenced code primarily applies to XAML configurations only and documentation warns against the use of trimming.")]
	internal static object? CloneItemForQuickAccessToolBar(ICloneService? cloneService, object? original) {
		// Items that are not AvaloniaObjects, such as view models, go into the list as they are,
		// and the item container generator builds their visuals.
		if (original is not AvaloniaObject)
			return original;
		// Without a clone service an AvaloniaObject can't be copied. The null result makes the
		// caller add nothing and report failure.
		if (cloneService is null)
			return null;
		var options = new CloneOptions();
		// Menu items become toolbar buttons. A checkable split menu item becomes a split toggle
		// button. A menu item with children becomes a popup button, or a split toggle button when
		// it toggles. A leaf menu item becomes a button, or a toggle button when it toggles.
		if (original is BarSplitMenuItem barSplitMenuItem)
			options.CloneType = barSplitMenuItem.IsCheckable ? typeof(BarSplitToggleButton) : typeof(BarSplitButton);
		else if (original is MenuItem menuItem) {
			if (menuItem.ItemCount > 0)
				options.CloneType = menuItem.ToggleType == MenuItemToggleType.None ? typeof(BarPopupButton) : typeof(BarSplitToggleButton);
			else
				options.CloneType = menuItem.ToggleType == MenuItemToggleType.None ? typeof(BarButton) : typeof(BarToggleButton);
		}
		// Any other AvaloniaObject is cloned as its own type, because no CloneType is set.
		return cloneService.CreateClone(original, options);
	}

	/// <summary>
	/// Re-runs the IsVisible coercion above. Call this whenever the backstage state or the
	/// toolbar's placement changes, because the coercion does not watch those values.
	/// </summary>
	internal void CoerceIsVisible() {
		this.CoerceValue(IsVisibleProperty);
	}

	/// <summary>
	/// Finds the item container for the specified key within the RibbonQuickAccessToolbar
	/// </summary>
	/// <param name="key">The item key to find</param>
	/// <returns>The item container if it was found; otherwise, null</returns>
	internal AvaloniaObject? FindItemContainerWithKey(string key) {
		AvaloniaObject? innerMatchingContainer = null;
		if (!string.IsNullOrEmpty(key))
			BarsHelper.ExecuteOnItemsControlChildren<Control>(this, obj => {
				// When several children share the key, only the first match in traversal order is
				// kept.
				if ((innerMatchingContainer is null) && (BarControlService.GetKey(obj) == key))
					innerMatchingContainer = obj;
			});
		return innerMatchingContainer;
	}

	/// <summary>
	/// Ribbon groups always show collapsed in the toolbar. Other controls use Medium, which shows a
	/// label, only when labels are allowed, the toolbar is Below, and the control supports Medium.
	/// Otherwise they use Small.
	/// </summary>
	private VariantSize GetVariantSizeForContainer(AvaloniaObject container) {
		if (container is RibbonGroup)
			return VariantSize.Collapsed;
		// Above the ribbon there is no room for labels, so AllowLabels is ignored there.
		bool collapseAutomatically = (this.Location != RibbonQuickAccessToolBarLocation.Below);
		if (this.AllowLabels && (!collapseAutomatically) && (container is IVariantSizeItem control) && control.IsVariantSizeSupported(null, VariantSize.Medium))
			return VariantSize.Medium;
		return VariantSize.Small;
	}

	/// <summary>
	/// Gets or sets the button that customizes the <see cref="RibbonQuickAccessToolBar"/>.
	/// </summary>
	internal RibbonQuickAccessToolBarCustomizeButton? InlineCustomizeButton {
		get => this.inlineCustomizeButton;
		// Moving the common-property bindings on assignment keeps a replaced template part from
		// still following this toolbar.
		private set {
			if (this.inlineCustomizeButton != value) {
				if (this.inlineCustomizeButton != null)
					this.inlineCustomizeButton.ClearCommonParentElementPropertyBindings();
				this.inlineCustomizeButton = value;
				if (this.inlineCustomizeButton != null)
					this.inlineCustomizeButton.BindToCommonPropertiesFromParentElement(this);
			}
		}
	}

	/// <summary>
	/// Gets or sets the button that reveals the <see cref="RibbonQuickAccessToolBar"/>'s overflow panel.
	/// </summary>
	internal RibbonQuickAccessToolBarOverflowButton? InlineOverflowButton {
		get => this.inlineOverflowButton;
		private set {
			if (this.inlineOverflowButton != value) {
				if (this.inlineOverflowButton != null)
					this.inlineOverflowButton.ClearCommonParentElementPropertyBindings();
				this.inlineOverflowButton = value;
				if (this.inlineOverflowButton != null)
					this.inlineOverflowButton.BindToCommonPropertiesFromParentElement(this);
			}
		}
	}

	/// <summary>
	/// Gets the panel that contains un-overflowed items.
	/// </summary>
	internal Panel ItemsHostPanel => this.ItemsPanelRoot;

	private void OnAllowLabelsChanged() {
		// AllowLabels only affects sizes when Location is Below, so other locations skip the
		// refresh.
		if (this.Location != RibbonQuickAccessToolBarLocation.Below)
			return;
		this.UpdateItemsVariantSize();
	}

	/// <summary>
	/// Creates <see cref="AutomationPeer"/> for the control.
	/// </summary>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new RibbonQuickAccessToolBarAutomationPeer(this);
	}

	private void OnLocationChanged() {
		this.UpdateItemsVariantSize();
	}

	private void OnOverflowedItemCountChanged(AvaloniaPropertyChangedEventArgs e) {
		// The panel reports a count, and any count above zero counts as overflowed.
		this.IsOverflowed = (e.GetNewValue<int>() > 0);
	}

	/// <summary>
	/// Gets or sets the button that customizes the <see cref="RibbonQuickAccessToolBar"/> in the popup.
	/// </summary>
	internal RibbonQuickAccessToolBarCustomizeButton? OverflowPopupCustomizeButton {
		get => this.overflowPopupCustomizeButton;
		private set {
			if (this.overflowPopupCustomizeButton != value) {
				if (this.overflowPopupCustomizeButton is not null)
					this.overflowPopupCustomizeButton.ClearCommonParentElementPropertyBindings();
				this.overflowPopupCustomizeButton = value;
				if (this.overflowPopupCustomizeButton is not null)
					this.overflowPopupCustomizeButton.BindToCommonPropertiesFromParentElement(this);
			}
		}
	}

	/// <summary>
	/// Gets or sets the <see cref="RibbonQuickAccessToolBarOverflowPanel"/> to use for this element.
	/// </summary>
	internal OverflowingItemsControlOverflowPanel OverflowPanel {
		// This is non-null only after the template supplies PART_OverflowPanel.
		get => this.overflowPanel!;
		private set => this.overflowPanel = value;
	}

	/// <summary>
	/// Gets the parent <see cref="Ribbon"/>.
	/// </summary>
	internal Ribbon? Ribbon => (BarControlService.GetRootBarControl(this) as Ribbon);

	private IList GetItems() {
		// ItemsSource takes priority when it is a list. Otherwise the inline Items collection is
		// edited. Callers refuse read-only lists.
		if (this.ItemsSource is IList result)
			return result;
		return this.Items;
	}

	internal bool TryAddElement(string key) {
		// A null key is a caller error. An empty key simply finds nothing.
		if (key is null)
			throw new ArgumentNullException(nameof(key));
		if (this.Ribbon is { } ribbon) {
			if (this.GetItems() is { IsReadOnly: false } items) {
				// Keys are unique within the toolbar, so a key that is already present is not
				// added again.
				if (items.OfType<AvaloniaObject>().FirstOrDefault(v => BarControlService.GetKey(v) == key) is not null)
					return false;

				// The toolbar's built-in CommonItems are searched before the ribbon-wide keyed
				// resolver.
				var element = ribbon.QuickAccessToolBar?.CommonItems?.OfType<AvaloniaObject>().FirstOrDefault(v => BarControlService.GetKey(v) == key);
				if (element is null)
					element = BarKeyedObjectResolver.Find(ribbon, key) as AvaloniaObject;
				// The element may still be null here. The adding event can then provide an item,
				// or adding fails.
				return this.TryAddElement(ribbon, items, key, element, true);
			}
		}
		return false;
	}

	internal bool TryAddElement(AvaloniaObject element, bool canAdd) {
		if (this.Ribbon is { } ribbon) {
			if ((element is not null) && (this.GetItems() is { IsReadOnly: false } items)) {
				// Elements that are already toolbar copies can't be added again.
				if (!BarControlService.GetIsInRibbonQuickAccessToolBar(element)) {
					if (BarControlService.GetKey(element) is { } key  && !string.IsNullOrEmpty(key)) {
						return this.TryAddElement(ribbon, items, key, element, canAdd);
					}
				}
			}
		}
		return false;
	}

	private bool TryAddElement(Ribbon ribbon, IList items, string key, AvaloniaObject? element, bool canAdd) {
		object? item = null;
		if (element is not null)
			item = BarsHelper.GetViewModel(element) ?? element;
		var eventArgs = new RibbonQuickAccessToolBarItemAddingEventArgs(key, item);
		ribbon.RaiseQuickAccessToolBarItemAddingEvent(eventArgs);
		// Handlers of the adding event may cancel it or replace the item. A null item after the
		// event means nothing is added.
		if (!eventArgs.Cancel) {
			item = eventArgs.Item;
			if (item is not null) {
				// With canAdd false this only checks whether adding would succeed, for example to
				// enable a menu command. Nothing is cloned or added.
				if (!canAdd)
					return true;

				var newItem = CloneItemForQuickAccessToolBar(ribbon.CloneService, item);
				if (newItem is not null) {
					// Text boxes and combo boxes keep two-way bindings to the original, so typing
					// or selecting in either one updates the other. The bindings are stored under
					// the key so they can be disposed when the item is removed.
					if ((item is BarTextBox) && (newItem is BarTextBox newTextBox)) {
						var innerCloneBindings = new HashSet<IDisposable> {
							newTextBox.BindToProperty(TextBox.TextProperty, item, TextBox.TextProperty, BindingMode.TwoWay)
						};
						this.bindingsLookup[key] = innerCloneBindings;
					}
					else if ((item is BarComboBox) && (newItem is BarComboBox newComboBox)) {
						var innerCloneBindings = new HashSet<IDisposable> {
							newComboBox.BindToProperty(SelectingItemsControl.SelectedIndexProperty, item, SelectingItemsControl.SelectedIndexProperty, BindingMode.TwoWay),
							newComboBox.BindToProperty(BarComboBox.TextProperty, item, BarComboBox.TextProperty, BindingMode.TwoWay)
						};
						this.bindingsLookup[key] = innerCloneBindings;
					}

					// The added event is raised only after the clone is in the list, so handlers
					// can find its container.
					items.Add(newItem);
					ribbon.RaiseQuickAccessToolBarItemAddedEvent(new RibbonQuickAccessToolBarItemAddedEventArgs(key, newItem));
					return true;
				}
			}
		}
		return false;
	}

	internal bool TryClearItems() {
		// Remove items
		if (this.GetItems() is { IsReadOnly: false } items) {
			// Clearing the list drops every clone, so all stored sync bindings are disposed to
			// detach the clones from their originals.
			items.Clear();

			// Remove all operational bindings
			foreach (var innerBindingsList in this.bindingsLookup.Values)
				foreach (var binding in innerBindingsList)
					binding?.Dispose();

			return true;
		}
		return false;
	}

	internal static bool TryFindElementToClone(AvaloniaObject? sourceElement, out AvaloniaObject? elementToClone, out bool isRoutedToParentGallery) {
		elementToClone = null;
		isRoutedToParentGallery = false;

		if (sourceElement is null)
			return false;

		// A tooltip stands for its owner, and the request is routed to the items control that
		// holds that owner, such as a gallery.
		if (sourceElement is ScreenTip screenTip) {
			if ((screenTip.Parent as Popup)?.PlacementTarget is not Control owner)
				return false;
			sourceElement = ItemsControl.ItemsControlFromItemContainer(owner);
			isRoutedToParentGallery = true;
			if (sourceElement is null)
				return false;
		}
		// An explicit clone flag takes priority over the type-based rules below. Its strategy
		// decides whether the element itself, its templated parent, or nothing is cloned.
		if (BarControlService.GetCanCloneToRibbonQuickAccessToolBar(sourceElement)) {
			var strategy = BarControlService.GetCloneToRibbonQuickAccessToolBarStrategy(sourceElement);
			if (strategy == CloneToRibbonQuickAccessToolBarStrategy.None)
				return false;
			else if (strategy == CloneToRibbonQuickAccessToolBarStrategy.Parent) {
				var itemsPresenter = (sourceElement as Visual)?.FindAncestorOfType<ItemsPresenter>();
				var parent = itemsPresenter?.TemplatedParent; // Never use ParentVisual as IDescendant may be implemented and returning Ribbon despite the visual tree not having it.
				isRoutedToParentGallery = true;
				if (parent is null)
					return false;
				elementToClone = parent;
			}
			else {
				elementToClone = sourceElement;
			}
			return true;
		}
		else if (sourceElement is BarMenuItem menuItem) {
			if (!BarControlService.GetCanCloneToRibbonQuickAccessToolBar(menuItem))
				return false;
			elementToClone = menuItem;
			return true;
		}
		else if (sourceElement is BarGalleryItem galleryItem) {
			if (galleryItem.ParentGallery is not { } parent)
				return false;
			if (!BarControlService.GetCanCloneToRibbonQuickAccessToolBar(parent))
				return false;
			isRoutedToParentGallery = true;
			elementToClone = parent;
			return true;
		}
		else if (sourceElement is RibbonGalleryMoreButton moreButton) {
			if (moreButton.Owner is not RibbonGallery parentGallery)
				return false;
			if (!BarControlService.GetCanCloneToRibbonQuickAccessToolBar(parentGallery))
				return false;
			isRoutedToParentGallery = true;
			elementToClone = parentGallery;
			return true;
		}
		else if (sourceElement is BarPopupButtonBase popupButton) {
			// The flag is checked again because a popup button without it must not be cloned.
			if (!BarControlService.GetCanCloneToRibbonQuickAccessToolBar(popupButton))
				// The popup button will be responsible for to adding the "Add to Quick Access Toolbar" menu item to its context menu
				return false;
			elementToClone = popupButton;
			// A popup that hosts a resizable menu gallery counts as routed to a gallery.
			isRoutedToParentGallery = ((popupButton.Popup is ChromedPopup chromedPopup) && (chromedPopup.ChromeChild is ResizablePopupContentHost resizablePopupContentHost) && (resizablePopupContentHost.DragResizableControl is BarMenuGallery));
			return true;
		}
		return false;
	}

	internal bool TryRemoveElement(AvaloniaObject element, bool canRemove) {
		if (this.Ribbon is { } ribbon) {
			// Only controls can be looked up as containers. The control must be a toolbar copy
			// that belongs to this ribbon.
			if ((element is Control controlElement) && (this.GetItems() is { IsReadOnly: false } items)) {
				if (BarControlService.GetIsInRibbonQuickAccessToolBar(element)) {
					if (BarControlService.GetRootBarControl(element) == ribbon) {
						// The container is mapped back to its list entry, which may be a view
						// model rather than the control itself.
						if (base.ItemFromContainer(controlElement) is { } originalItem) {
							var index = items.IndexOf(originalItem);
							if (index != -1) {
								// With canRemove false this only confirms that removal is
								// possible.
								if (canRemove) {
									items.RemoveAt(index);
									// Disposing the clone's sync bindings stops the removed copy
									// from still writing to the original.
									if (BarControlService.GetKey(controlElement) is { } key) {
										if (this.bindingsLookup.TryGetValue(key, out var bindingsList)) {
											foreach (var binding in bindingsList) {
												binding?.Dispose();
											}
										}
									}
								}
								return true;
							}
						}
					}
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Updates the variant size of the items
	/// </summary>
	private void UpdateItemsVariantSize() {
		// Pushes the size rule above down to every current child after a setting changes. New
		// containers get it in PrepareContainerForItemOverride.
		BarsHelper.TransferPropertyValueToItemsControlChildren<Control>(this, BarControlService.VariantSizeProperty, (child) => this.GetVariantSizeForContainer(child));
	}

	/// <summary>
	/// Gets or sets a value that indicates whether labels for certain controls are allowed, such as a button.
	/// </summary>
	public bool AllowLabels {
		get => this.GetValue<bool>(AllowLabelsProperty);
		set => this.SetValue<bool>(AllowLabelsProperty, value);
	}

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container) {
		// Undoes exactly the three bindings made in PrepareContainerForItemOverride, so a recycled
		// container stops following this toolbar.
		container.ClearCommonParentElementPropertyBindings(
			BarControlService.IsInRibbonQuickAccessToolBarProperty,
			BarControlService.IsInWindowTitleBarProperty,
			ThemeProperties.IsActiveProperty
		);
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Gets or sets the in-built items that can be shown in the toolbar.
	/// </summary>
	public IList CommonItems {
		get => this.GetValue<IList>(CommonItemsProperty);
		set => this.SetValue<IList>(CommonItemsProperty, value);
	}

	/// <summary>
	/// Gets or sets the customize button key tip.
	/// </summary>
	public string? CustomizeButtonKeyTipText {
		get => this.GetValue(CustomizeButtonKeyTipTextProperty);
		set => this.SetValue(CustomizeButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip that's specific to the customize button.
	/// </summary>
	public object? CustomizeButtonToolTip {
		get => this.GetValue<object?>(CustomizeButtonToolTipProperty);
		set => this.SetValue<object?>(CustomizeButtonToolTipProperty, value);
	}

	/// <inheritdoc/>
	protected override Control? CreateContainerForItemOverride(object item, int index, object recycleKey) {
		// A template selector, when one is set, takes priority. Otherwise the default container is
		// used.
		if (BarControlService.GetItemContainerTemplateSelector(this) is { } itemContainerTemplateSelector) {
			if (BarsHelper.CreateItemsControlContainer(itemContainerTemplateSelector, this, item) is { } container)
				return container;
		}
		return base.CreateContainerForItemOverride(item, index, recycleKey);
	}

	/// <summary>
	/// Gets or sets a value that indicates whether the customize button is visible.
	/// </summary>
	public bool IsCustomizeButtonVisible {
		get => this.GetValue<bool>(IsCustomizeButtonVisibleProperty);
		set => this.SetValue<bool>(IsCustomizeButtonVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the bar is hosted in the window's title bar.
	/// </summary>
	public bool IsInWindowTitleBar {
		get => this.GetValue<bool>(IsInWindowTitleBarProperty);
		internal set => this.SetValue<bool>(IsInWindowTitleBarProperty, value);
	}

	/// <inheritdoc/>
	protected override bool NeedsContainerOverride(object item, int index, out object? recycleKey) {
		// Visual items, such as the cloned controls, act as their own containers.
		if (item is Visual) {
			recycleKey = null;
			return false;
		}

		recycleKey = ItemsControl.DefaultRecycleKey;
		return true;
	}

	/// <summary>
	/// Gets a value indicating whether items are overflowed.
	/// </summary>
	public bool IsOverflowed {
		get => this.GetValue<bool>(IsOverflowedProperty);
		private set => this.SetValue<bool>(IsOverflowedProperty, value);
	}

	/// <summary>
	/// Gets or sets the prefix that will be used to compose key tip text for each control.
	/// </summary>
	public string? KeyTipTextPrefix {
		get => this.GetValue(KeyTipTextPrefixProperty);
		set => this.SetValue(KeyTipTextPrefixProperty, value);
	}

	/// <summary>
	/// Gets or sets the location.
	/// </summary>
	public RibbonQuickAccessToolBarLocation Location {
		get => this.GetValue<RibbonQuickAccessToolBarLocation>(LocationProperty);
		set => this.SetValue<RibbonQuickAccessToolBarLocation>(LocationProperty, value);
	}

	/// <inheritdoc/>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);
		// Missing parts leave these properties null.
		this.InlineCustomizeButton = e.NameScope.Find<RibbonQuickAccessToolBarCustomizeButton>("PART_InlineCustomizeButton");
		this.InlineOverflowButton = e.NameScope.Find<RibbonQuickAccessToolBarOverflowButton>("PART_InlineOverflowButton");
		this.OverflowPopupCustomizeButton = e.NameScope.Find<RibbonQuickAccessToolBarCustomizeButton>("PART_OverflowCustomizeButton");
		// The template must supply this part, because OverflowPanel assumes it is non-null.
		this.OverflowPanel = e.NameScope.Find<RibbonQuickAccessToolBarOverflowPanel>("PART_OverflowPanel")!;
	}

	/// <summary>
	/// Gets or sets the tool tip that's specific to the overflow button.
	/// </summary>
	public object? OverflowButtonToolTip {
		get => this.GetValue(OverflowButtonToolTipProperty);
		set => this.SetValue<object?>(OverflowButtonToolTipProperty, value);
	}

	/// <summary>
	/// Gets or sets the overflow button key tip.
	/// </summary>
	public string? OverflowButtonKeyTipText {
		get => this.GetValue(OverflowButtonKeyTipTextProperty);
		set => this.SetValue(OverflowButtonKeyTipTextProperty, value);
	}

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// The flags and theme state flow from the toolbar, so a container knows it is inside the
		// toolbar and possibly inside the title bar.
		container.BindToCommonPropertiesFromParentElement(
			this,
			BarControlService.IsInRibbonQuickAccessToolBarProperty,
			BarControlService.IsInWindowTitleBarProperty,
			ThemeProperties.IsActiveProperty
		);

		// The variant size is set before the base prepare, so the container's first layout already
		// uses its toolbar size.
		BarsHelper.TransferPropertyValueToControlChild<Control>(container, BarControlService.VariantSizeProperty, this.GetVariantSizeForContainer(container));
		base.PrepareContainerForItemOverride(container, item, index);
	}
}
