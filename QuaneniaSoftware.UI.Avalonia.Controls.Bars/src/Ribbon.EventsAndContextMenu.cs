namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

[SuppressMessage("Roslynator", "RCS1139:Add summary element to documentation comment", Justification = "Handled via partial class.")]
public partial class Ribbon {
	/// <summary>
	/// Gets or sets the content of the ribbon's backstage, which is shown when the application button is clicked.
	/// </summary>
	/// <value>The content of the ribbon's backstage, which is shown when the application button is clicked.</value>
	public object? BackstageContent {
		get => this.GetValue(BackstageContentProperty);
		set => this.SetValue(BackstageContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the theme applied to the ribbon's backstage.
	/// </summary>
	/// <value>The theme applied to the ribbon's backstage.</value>
	public ControlTheme? BackstageTheme {
		get => this.GetValue(BackstageThemeProperty);
		set => this.SetValue(BackstageThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the application button is visible.
	/// </summary>
	/// <value>A value indicating whether the application button is visible.</value>
	public bool IsApplicationButtonVisible {
		get => this.GetValue(IsApplicationButtonVisibleProperty);
		set => this.SetValue(IsApplicationButtonVisibleProperty, value);
	}

	/// <summary>
	/// Occurs when the ribbon is collapsed or no longer collapsed.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? IsCollapsedChanged {
		add => this.AddHandler(IsCollapsedChangedEvent, value);
		remove => this.RemoveHandler(IsCollapsedChangedEvent, value);
	}

	/// <summary>
	/// Occurs when the ribbon is minimized or no longer minimized.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? IsMinimizedChanged {
		add => this.AddHandler(IsMinimizedChangedEvent, value);
		remove => this.RemoveHandler(IsMinimizedChangedEvent, value);
	}

	/// <summary>
	/// Occurs before a menu is opened, allowing it to be customized or cancelled.
	/// </summary>
	public event EventHandler<BarMenuEventArgs>? MenuOpening {
		add => this.AddHandler(MenuOpeningEvent, value);
		remove => this.RemoveHandler(MenuOpeningEvent, value);
	}

	/// <summary>
	/// Occurs after an item is added to the quick access toolbar.
	/// </summary>
	public event EventHandler<RibbonQuickAccessToolBarItemAddedEventArgs>? QuickAccessToolBarItemAdded {
		add => this.AddHandler(QuickAccessToolBarItemAddedEvent, value);
		remove => this.RemoveHandler(QuickAccessToolBarItemAddedEvent, value);
	}

	/// <summary>
	/// Occurs before an item is added to the quick access toolbar.
	/// </summary>
	public event EventHandler<RibbonQuickAccessToolBarItemAddingEventArgs>? QuickAccessToolBarItemAdding {
		add => this.AddHandler(QuickAccessToolBarItemAddingEvent, value);
		remove => this.RemoveHandler(QuickAccessToolBarItemAddingEvent, value);
	}

	/// <summary>
	/// Occurs when the location of the quick access toolbar changes.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? QuickAccessToolBarLocationChanged {
		add => this.AddHandler(QuickAccessToolBarLocationChangedEvent, value);
		remove => this.RemoveHandler(QuickAccessToolBarLocationChangedEvent, value);
	}

	/// <summary>
	/// Occurs when the quick access toolbar mode changes.
	/// </summary>
	public event EventHandler<RoutedEventArgs>? QuickAccessToolBarModeChanged {
		add => this.AddHandler(QuickAccessToolBarModeChangedEvent, value);
		remove => this.RemoveHandler(QuickAccessToolBarModeChangedEvent, value);
	}

	/// <summary>
	/// Raises the <see cref="IsCollapsedChanged"/> event.
	/// </summary>
	private void RaiseIsCollapsedChangedEvent() {
		var e = new RoutedEventArgs {
			RoutedEvent = IsCollapsedChangedEvent,
			Source = this,
		};
		this.OnIsCollapsedChanged(e);
	}

	/// <summary>
	/// Raises the <see cref="IsMinimizedChanged"/> event.
	/// </summary>
	private void RaiseIsMinimizedChangedEvent() {
		var e = new RoutedEventArgs {
			RoutedEvent = IsMinimizedChangedEvent,
			Source = this,
		};
		this.OnIsMinimizedChanged(e);
	}

	/// <summary>
	/// Raises the <see cref="MenuOpening"/> event.
	/// </summary>
	/// <param name="kind">The kind of menu being constructed.</param>
	/// <param name="menu">The menu being constructed.</param>
	/// <param name="owner">The object that will host the menu.</param>
	/// <param name="resolvedMenu"><paramref name="menu"/>, or the newly constructed menu if <paramref name="menu"/> is <c>null</c>.</param>
	/// <returns>
	/// A value indicating if the menu should be shown.
	/// </returns>
	internal bool RaiseMenuOpeningEvent(BarMenuKind kind, MenuFlyout? menu, object owner, out MenuFlyout? resolvedMenu) {
		// Prepare the event arguments
		var e = new BarMenuEventArgs(kind) {
			Menu = menu,
			Owner = owner,
		};
		// The ??= keeps any routed event or source the args type may already set; otherwise the
		// event is routed as MenuOpening from the ribbon.
		e.RoutedEvent ??= MenuOpeningEvent;
		e.Source ??= this;

		// Invoke the event handler
		this.OnMenuOpening(e);
		// Handlers may replace e.Menu, so the resolved menu is read back after the event rather
		// than reusing the passed-in menu.
		resolvedMenu = e.Menu as MenuFlyout;
		if (e.Cancel) return false;

		// With no menu passed in, showing is left to the caller even if a handler built nothing;
		// resolvedMenu may then be null.
		if (menu == null) return true;

		// Don't show the menu if there's nothing to see
		return (resolvedMenu?.Items.Count ?? 0) > 0;
	}

	/// <summary>
	/// Overload for menus hosted by bar controls; e.Menu is the control itself, so no replacement
	/// menu is handed back to the caller.
	/// </summary>
	private bool RaiseMenuOpeningEvent(BarMenuKind kind, ItemsControl? menu) {
		// Identify as a Ribbon-source event since the Ribbon is ultimately the handler, not the menu or control

		// Prepare the event arguments
		var e = new BarMenuEventArgs(kind) {
			Menu = menu,
		};
		e.RoutedEvent ??= MenuOpeningEvent;
		e.Source ??= this;

		// Invoke the event handler
		this.OnMenuOpening(e);
		if (e.Cancel) return false;

		// A null menu can only be vetoed through Cancel, never by emptiness.
		if (menu == null) return true;

		// Only ContextMenu can be cancelled if empty
		if (menu is not global::Avalonia.Controls.ContextMenu) return true;

		// Don't show the menu if there's nothing to see
		var resolvedMenu = e.Menu as MenuFlyout;
		// e.Menu is an ItemsControl here, so for a ContextMenu this cast yields null and the
		// result is false unless a handler swapped in a MenuFlyout that has items.
		return (resolvedMenu?.Items.Count ?? 0) > 0;
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarItemAdded"/> event.
	/// </summary>
	/// <param name="e">The event arguments to publish.</param>
	internal void RaiseQuickAccessToolBarItemAddedEvent(RibbonQuickAccessToolBarItemAddedEventArgs e) {
		e.RoutedEvent ??= QuickAccessToolBarItemAddedEvent;
		e.Source ??= this;
		this.OnQuickAccessToolBarItemAdded(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarItemAdding"/> event.
	/// </summary>
	/// <param name="e">The event arguments to publish.</param>
	internal void RaiseQuickAccessToolBarItemAddingEvent(RibbonQuickAccessToolBarItemAddingEventArgs e) {
		e.RoutedEvent ??= QuickAccessToolBarItemAddingEvent;
		e.Source ??= this;

		// Invoke the event handler
		this.OnQuickAccessToolBarItemAdding(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarLocationChanged"/> event.
	/// </summary>
	private void RaiseQuickAccessToolBarLocationChangedEvent() {
		var e = new RoutedEventArgs {
			RoutedEvent = QuickAccessToolBarLocationChangedEvent,
			Source = this,
		};
		this.OnQuickAccessToolBarLocationChanged(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarModeChanged"/> event.
	/// </summary>
	private void RaiseQuickAccessToolBarModeChangedEvent() {
		var e = new RoutedEventArgs {
			RoutedEvent = QuickAccessToolBarModeChangedEvent,
			Source = this,
		};
		this.OnQuickAccessToolBarModeChanged(e);
	}

	/// <summary>
	/// Raises the <see cref="IsCollapsedChanged"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnIsCollapsedChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="IsMinimizedChanged"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnIsMinimizedChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="MenuOpening"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnMenuOpening(BarMenuEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when an item was added to the quick access toolbar.
	/// </summary>
	/// <param name="e">The event arguments to publish.</param>
	protected virtual void OnQuickAccessToolBarItemAdded(RibbonQuickAccessToolBarItemAddedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Occurs when an item will be added to the quick access toolbar.
	/// </summary>
	/// <param name="e">The event arguments to publish.</param>
	protected virtual void OnQuickAccessToolBarItemAdding(RibbonQuickAccessToolBarItemAddingEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarLocationChanged"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnQuickAccessToolBarLocationChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <summary>
	/// Raises the <see cref="QuickAccessToolBarModeChanged"/> event.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected virtual void OnQuickAccessToolBarModeChanged(RoutedEventArgs e) {
		this.RaiseEvent(e);
	}

	/// <inheritdoc />
	bool IRootBarControl.NotifyMenuOpening(BarMenuItem menuItem) => this.RaiseMenuOpeningEvent(BarMenuKind.MenuItemSubmenu, menuItem);

	/// <inheritdoc />
	bool IRootBarControl.NotifyMenuOpening(BarPopupButtonBase popupButton) => this.RaiseMenuOpeningEvent(
		popupButton switch {
			RibbonGroupOverflowButton => BarMenuKind.RibbonGroupOverflowButtonMenu,
			RibbonOptionsButton => BarMenuKind.RibbonOptionsButtonMenu,
			RibbonTabItemOverflowButton => BarMenuKind.RibbonTabItemOverflowButtonMenu,
			RibbonQuickAccessToolBarCustomizeButton => BarMenuKind.RibbonQuickAccessToolBarCustomizeButtonMenu,
			_ => BarMenuKind.PopupButtonMenu,
		}
	, popupButton);

	/// <summary>
	/// Clones the specified item for use within a menu context.
	/// </summary>
	[UnconditionalSuppressMessage("Trimming", "IL2026:Members annotated with 'RequiresUnreferencedCodeAttribute' require dynamic access otherwise can break functionality when trimming application code", Justification = "Unreferenced code primarily applies to XAML configurations only and documentation warns against the use of trimming.")]
	internal static object? CloneItemForMenuContext(ICloneService cloneService, object original, out List<IDisposable>? temporaryBindings) {
		// Stays null unless a two-way binding is made; the caller owns any returned disposables
		// and must dispose them when the menu closes, or the clone keeps syncing with the
		// original.
		temporaryBindings = null;

		// Use the view model when one is available
		var viewModel = BarsHelper.GetViewModel(original);
		// A bound view model is returned as is so the menu can build its own container from it; no
		// bindings are needed in that case.
		if (viewModel != null) return viewModel;

		// Clone
		var cloneType = original switch {
			BarButton => typeof(BarMenuItem),
			BarSplitButton => typeof(BarSplitMenuItem),
			BarPopupButton => typeof(BarMenuItem),
			BarSeparator => typeof(BarMenuSeparator),
			BarMenuGalleryHostBase => typeof(BarMenuItem),
			RibbonGroupLauncherButton => typeof(BarMenuItem),
			_ => default(Type?),
		};
		var options = new CloneOptions {
			CloneType = cloneType,
		};
		var clone = cloneService.CreateClone(original, options) as Control;

		// BarToggleButton is checked before ToggleButton so its own IsChecked property is the
		// binding source; reordering these branches would pick the wrong source property.
		if ((original is BarToggleButton) && (clone is MenuItem clonedBarMenuItem)) {
			temporaryBindings ??= new List<IDisposable>();
			// Explicitly Mode=TwoWay since MenuItem overrides the default to OneWayToSource :(
			temporaryBindings.Add(clonedBarMenuItem.BindToProperty(MenuItem.IsCheckedProperty, original, BarToggleButton.IsCheckedProperty, BindingMode.TwoWay));
		}
		else if ((original is ToggleButton) && (clone is MenuItem clonedMenuItem)) {
			temporaryBindings ??= new List<IDisposable>();
			temporaryBindings.Add(clonedMenuItem.BindToProperty(MenuItem.IsCheckedProperty, original, ToggleButton.IsCheckedProperty, BindingMode.TwoWay));
		}
		else if ((original is TextBox) && (clone is TextBox clonedTextBox)) {
			temporaryBindings ??= new List<IDisposable>();
			// Two-way so text typed into the menu copy flows back to the original box and the
			// reverse.
			temporaryBindings.Add(clonedTextBox.BindToProperty(TextBox.TextProperty, original, TextBox.TextProperty, BindingMode.TwoWay));
		}
		else if ((original is BarComboBox) && (clone is BarMenuItem barMenuItem) && (barMenuItem.ItemCount == 1) && (barMenuItem.Items[0] is BarMenuGallery gallery)) {
			// A gallery
			temporaryBindings ??= new List<IDisposable>();
			// Only a clone holding exactly one BarMenuGallery is bound; any other combo box clone
			// keeps no selection sync.
			temporaryBindings.Add(gallery.BindToProperty(SelectingItemsControl.SelectedItemProperty, original, SelectingItemsControl.SelectedItemProperty, BindingMode.TwoWay));
		}
		return clone;
	}

	/// <summary>
	/// Builds menu items that toggle the presence of each common item in the quick access toolbar.
	/// </summary>
	private List<BarMenuItem>? GetQATContextMenu() {
		// Stays null when nothing qualifies, so callers can tell "no items" apart from an empty
		// list.
		List<BarMenuItem>? items = null;
		var qat = this.QuickAccessToolBar;
		if (qat?.CommonItems is not null) {
			foreach (var item in qat.CommonItems) {
				var itemControl = item as Control;
				// Plain data items have no control yet, so one is realized through the container
				// template selector to read its key and label.
				if (itemControl == null) {
					var selector = this.ItemContainerTemplateSelector;
					var itemContainer = (selector != null) ? BarsHelper.CreateItemsControlContainer(selector, this, item) : null;
					itemControl = itemContainer;
					if (itemControl != null) {
						itemControl.DataContext = item;
						// Measure, arrange and layout run on the detached container so
						// template-bound properties such as key and label are applied before being
						// read.
						itemControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
						itemControl.Arrange(new Rect(new Point(), itemControl.DesiredSize));
						itemControl.UpdateLayout();
					}
				}

				BarMenuItem? existingMenuItem = null;
				if (itemControl != null) {
					var key = BarControlService.GetKey(itemControl);
					var label = BarControlService.GetLabel(itemControl);
					// Items lacking a key or label are skipped, since the key finds the toolbar
					// copy and the label becomes the menu text.
					if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(label)) {
						var baseClone = qat.FindItemContainerWithKey(key);
						// An item already on the toolbar gets a checked entry that removes that
						// copy; otherwise the entry adds the original control.
						var isToggle = baseClone != null;
						existingMenuItem = MenuHelper.CreateBarMenuItem(
							!string.IsNullOrEmpty(key) ? "Toggle" + key : null,
							label,
							isToggle ? this.RemoveFromQuickAccessToolBarCommand : this.AddToQuickAccessToolBarCommand,
							isToggle ? baseClone! : itemControl,
							isToggle
						);
						// The menu entry takes the control's automation id so UI automation can
						// find the same command in either place.
						var automationId = AutomationProperties.GetAutomationId(itemControl);
						if (!string.IsNullOrEmpty(automationId)) {
							AutomationProperties.SetAutomationId(existingMenuItem, automationId);
						}
					}
				}

				if (existingMenuItem != null) {
					items ??= [];
					items.Add(existingMenuItem);
				}
			}
		}
		return items;
	}

	/// <summary>
	/// Builds a menu for the specified element.
	/// </summary>
	/// <param name="element">The element to build the menu for.</param>
	/// <returns>
	/// The menu displayed for the ribbon's interior.
	/// </returns>
	private MenuFlyout? QATContextMenuFactory(Control element) {
		var menu = MenuHelper.CreateBarMenuFlyout(this, null);
		var mode = this.QuickAccessToolBarMode;
		// With the toolbar disabled, none of the add, remove or show/hide entries are offered;
		// only the collapse entry may remain.
		if (mode != RibbonQuickAccessToolBarMode.Disabled) {
			// Add takes priority over remove: an element that can be added is never also offered
			// for removal.
			if (
				RibbonQuickAccessToolBar.TryFindElementToClone(element, out var clonedElement, out var isRoutedToParentGallery) &&
				this.CanAddToQuickAccessToolBar(clonedElement)
			) {
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"AddToQuickAccessToolBar",
					SR.GetString(
						clonedElement is RibbonGroup
							? SRName.UIRibbonMenuItemAddGroupToQatText
							: (isRoutedToParentGallery ? SRName.UIRibbonMenuItemAddGalleryToQatText : SRName.UIRibbonMenuItemAddToQatText)
					),
					this.AddToQuickAccessToolBarCommand,
					clonedElement
				));
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}
			else if (this.CanRemoveFromQuickAccessToolBar(element)) {
				menu.Items.Add(MenuHelper.CreateBarMenuItem(
					"RemoveFromQuickAccessToolBar",
					SR.GetString(SRName.UIRibbonMenuItemRemoveFromQatText),
					this.RemoveFromQuickAccessToolBarCommand,
					commandParameter: element
				));
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}

			// Offers the opposite of the current mode; any mode other than Hidden, including
			// Visible, yields the Hide entry.
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				mode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar",
				SR.GetString(mode == RibbonQuickAccessToolBarMode.Hidden ? SRName.UIRibbonMenuItemShowQatText : SRName.UIRibbonMenuItemHideQatText),
				this.SetQuickAccessToolBarModeCommand,
				commandParameter: mode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden
			));
		}

		if (this.IsMinimizable && this.AreTabsVisible) {
			// A separator is added only when earlier entries exist, so the menu never begins with
			// one.
			if (menu.Items.Count > 0) menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
				"ToggleRibbonMinimization",
				SR.GetString(SRName.UIRibbonMenuItemCollapseRibbonText),
				this.SetIsMinimizedCommand,
				commandParameter: !this.IsMinimized,
				isChecked: this.IsMinimized
			));
		}

		// This passes a non-null menu, so an empty result or a cancel returns null and no menu is
		// shown.
		return this.RaiseMenuOpeningEvent(BarMenuKind.ControlContextMenu, menu, element, out var resolvedMenu) ? resolvedMenu : null;
	}
}
