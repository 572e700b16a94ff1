using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using QuaneniaSoftware.Properties.Bars;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Represents an Office-style ribbon control.
	/// </summary>
	public partial class Ribbon: IRootBarControl {

		/// <summary>
		/// Initializes the options button menu.
		/// </summary>
		internal void InitializeOptionsButtonMenu(BarPopupButtonBase menu) {
			// Enumerate menu items
			menu.Items.Clear();

			// Layout mode menu items
			if (this.CanChangeLayoutMode) {
				menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderRibbonLayoutText)));
				menu.Items.Add(MenuHelper.CreateBarMenuItem("SetClassicLayoutMode", SR.GetString(SRName.UIRibbonMenuItemClassicRibbonText), this.SetLayoutModeCommand, RibbonLayoutMode.Classic, this.LayoutMode == RibbonLayoutMode.Classic));
				menu.Items.Add(MenuHelper.CreateBarMenuItem("SetSimplifiedLayoutMode", SR.GetString(SRName.UIRibbonMenuItemSimplifiedRibbonText), this.SetLayoutModeCommand, RibbonLayoutMode.Simplified, this.LayoutMode == RibbonLayoutMode.Simplified));
			}

			// Minimize menu items
			if (this.IsMinimizable && this.AreTabsVisible) {
				// A separator is added only when an earlier section produced items, so the menu
				// never begins with one.
				if (menu.Items.Count > 0)
					menu.Items.Add(MenuHelper.CreateBarMenuSeparator());

				menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderShowRibbonText)));
				menu.Items.Add(MenuHelper.CreateBarMenuItem("MinimizeRibbon", SR.GetString(SRName.UIRibbonMenuItemMinimizeText), this.SetIsMinimizedCommand, true, this.IsMinimized));
				menu.Items.Add(MenuHelper.CreateBarMenuItem("AlwaysShowRibbon", SR.GetString(SRName.UIRibbonMenuItemAlwaysShowRibbonText), this.SetIsMinimizedCommand, false, !this.IsMinimized));
			}

			// Quick access toolbar menu item
			RibbonQuickAccessToolBarMode quickAccessToolBarMode = this.QuickAccessToolBarMode;
			if (quickAccessToolBarMode != RibbonQuickAccessToolBarMode.None) {
				if (menu.Items.Count > 0)
					menu.Items.Add(MenuHelper.CreateBarMenuSeparator());

				// The item always offers the opposite of the current mode: Hidden offers Visible,
				// and any other mode offers Hidden.
				menu.Items.Add(MenuHelper.CreateBarMenuItem(quickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar"
					, SR.GetString(quickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? SRName.UIRibbonMenuItemShowQatText : SRName.UIRibbonMenuItemHideQatText)
					, this.SetQuickAccessToolBarModeCommand
					, (quickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden)
				));
			}
		}

		/// <summary>
		/// Initializes the quick access toolbar customize button menu.
		/// </summary>
		internal void InitializeQuickAccessToolBarCustomizeButtonMenu(RibbonQuickAccessToolBarCustomizeButton menu) {
			bool allowLabelsOnQat = this.AllowLabelsOnQuickAccessToolBar;

			// Enumerate menu items
			menu.Items.Clear();

			// Customization menu items
			menu.Items.Add(MenuHelper.CreateBarMenuHeading(SR.GetString(SRName.UIRibbonMenuHeaderCustomizeQatText)));
			List<BarMenuItem> customMenuItems = this.GetQATContextMenu();
			// A null or empty custom list adds nothing, including no trailing separator.
			if ((customMenuItems != null) && customMenuItems.Any()) {
				foreach (BarMenuItem menuItem in customMenuItems) menu.Items.Add(menuItem);
				menu.Items.Add(MenuHelper.CreateBarMenuSeparator());
			}

			// Show below the ribbon menu item
			RibbonQuickAccessToolBarLocation location = this.QuickAccessToolBarLocation;
			// Offers the opposite location to the current one, e.g. Below offers Above.
			menu.Items.Add(MenuHelper.CreateBarMenuItem(
					location == RibbonQuickAccessToolBarLocation.Below ? "ShowQuickAccessToolBarAbove" : "ShowQuickAccessToolBarBelow"
					, SR.GetString(location == RibbonQuickAccessToolBarLocation.Below ? SRName.UIRibbonMenuItemShowAboveRibbonText : SRName.UIRibbonMenuItemShowBelowRibbonText)
					, this.SetQuickAccessToolBarLocationCommand
					, (location == RibbonQuickAccessToolBarLocation.Below ? RibbonQuickAccessToolBarLocation.Above : RibbonQuickAccessToolBarLocation.Below)
				));

			// Quick access toolbar menu item
			RibbonQuickAccessToolBarMode quickAccessToolBarMode = this.QuickAccessToolBarMode;
			menu.Items.Add(MenuHelper.CreateBarMenuItem(quickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? "ShowQuickAccessToolBar" : "HideQuickAccessToolBar"
				, SR.GetString(quickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? SRName.UIRibbonMenuItemShowQatText : SRName.UIRibbonMenuItemHideQatText)
				, this.SetQuickAccessToolBarModeCommand
				, (quickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden ? RibbonQuickAccessToolBarMode.Visible : RibbonQuickAccessToolBarMode.Hidden)
			));

			// Show always with labels menu item
			if (location == RibbonQuickAccessToolBarLocation.Below) {
				menu.Items.Add(MenuHelper.CreateBarMenuItem(allowLabelsOnQat ? "HideQuickAccessToolBarLabels" : "ShowQuickAccessToolBarLabels"
					, SR.GetString(allowLabelsOnQat ? SRName.UIRibbonMenuItemHideQatItemLabelsText : SRName.UIRibbonMenuItemShowQatItemLabelsText)
					, this.ToggleAllowLabelsOnQuickAccessToolBarCommand
					, null
				));
			}
		}

		/// <summary>
		/// Initializes the menu for a <see cref="RibbonGroup"/> overflow.
		/// </summary>
		internal List<IDisposable> InitializeRibbonGroupOverflowButtonMenu(RibbonGroupOverflowButton menu) {
			// Stays null when nothing produced disposables, so callers must handle a null list as
			// well as an empty one.
			List<IDisposable> disposables = null;

			// Assign the template used to display items when generated as a container for an item
			BarControlService.SetItemContainerTemplateSelector(menu, this.ItemContainerTemplateSelector);

			// Enumerate menu items
			menu.Items.Clear();
			if (menu.Owner is RibbonGroup group) {
				foreach (var variantSizeItem in group.GetContainedVariantSizeItems()) {
					if (variantSizeItem.VariantSize == VariantSize.Collapsed) {
						// Clones are built for the menu context; any disposables they produce are
						// returned so the caller can release them when the menu closes.
						object container = CloneItemForMenuContext(this.CloneService, variantSizeItem, out var clonedDisposables);
						if (container != null)
							menu.Items.Add(container);

						if (clonedDisposables is not null) {
							disposables ??= new();
							disposables.AddRange(clonedDisposables);
						}
					}
				}
			}

			return disposables;
		}

		/// <summary>
		/// Initializes the menu for a <see cref="RibbonTabItem"/> overflow.
		/// </summary>
		internal List<IDisposable> InitializeRibbonTabItemOverflowButtonMenu(RibbonTabItemOverflowButton menu) {
			List<IDisposable> disposables = null;

			// Assign the template used to display items when generated as a container for an item
			BarControlService.SetItemContainerTemplateSelector(menu, this.ItemContainerTemplateSelector);

			// Enumerate menu items
			menu.Items.Clear();

			if (menu.Owner is IVariantSizeItemContainer parentContainer) {
				ISubContainerVariantSizeItem subContainer = null;
				bool hasOverflowedItems = false;
				bool hasOverflowedItemsInSubContainer = false;

				foreach (var variantSizeItem in parentContainer.Items) {
					// A new sub-container starts a new section: the tracking flags are reset so
					// overflow state never carries across sub-containers.
					if (variantSizeItem is ISubContainerVariantSizeItem subContainerItem && subContainerItem.IsSubContainer) {
						subContainer = subContainerItem;
						hasOverflowedItems = false;
						hasOverflowedItemsInSubContainer = false;
					}
					else if (subContainer != null) {
						// Items not collapsed are still shown inline, so only collapsed items,
						// which are the overflowed ones here, are cloned into the menu.
						if (variantSizeItem.VariantSize != VariantSize.Collapsed) {
							hasOverflowedItems = true;
						}
						else if (!subContainer.OverflowsToSelf) {

							// The heading is written once per sub-container, before its first
							// overflowed item, with a separator only when earlier entries exist so
							// the menu never starts with a separator.
							if (!hasOverflowedItemsInSubContainer) {
								hasOverflowedItemsInSubContainer = true;
								if (menu.Items.Count > 0)
									menu.Items.Add(MenuHelper.CreateBarMenuSeparator());

								if (subContainer is AvaloniaObject subContainerPropertyObject) {
									menu.Items.Add(MenuHelper.CreateBarMenuHeading(BarControlService.GetLabel(subContainerPropertyObject)));
								}
							}

							object container = CloneItemForMenuContext(this.CloneService, variantSizeItem, out var clonedDisposables);
							if (container != null)
								menu.Items.Add(container);

							if (clonedDisposables is not null) {
								disposables ??= new();
								disposables.AddRange(clonedDisposables);
							}
						}
					}
				}
			}

			return disposables;
		}

		/// <summary>
		/// Notifies the user interface that the <see cref="Ribbon"/> context menu is requested.
		/// </summary>
		internal void NotifyContextRequested(ContextRequestedEventArgs e) {
			if (!e.Handled) {
				if (e.Source is Control source) {
					// When the hit element under the pointer is disabled, it cannot raise its own
					// context request, so a fresh request is raised on it directly and the
					// original is marked handled to stop the ribbon menu from opening as well.
					if (e.TryGetPosition(source, out var point)) {
						var inputElement = source.InputHitTest(point, false) as InputElement;
						// The ancestor check keeps the redirect limited to elements inside the
						// source, so a hit on an unrelated element falls through to the normal
						// menu lookup.
						if ((inputElement != null) && !inputElement.IsEffectivelyEnabled && source.IsVisualAncestorOf(inputElement)) {
							e.Handled = true;
							inputElement.RaiseEvent(new ContextRequestedEventArgs());
							return;
						}
					}

					// Handled only becomes true when a target and a menu were both found, letting
					// the event bubble otherwise.
					e.Handled = OpenContextMenuForElement(source);
				}
			}
		}

		private void OnContextRequested(object sender, ContextRequestedEventArgs e) => this.NotifyContextRequested(e);

		/// <doc path="/QuaneniaSoftware/Classes/Bars/BarControl/*[@name='OpenContextMenuForElement']/*"/>
		public bool OpenContextMenuForElement(Control sourceObj) {
			Control target = MenuHelper.FindContextMenuTarget(sourceObj);
			if (target != null) {
				var menu = this.QATContextMenuFactory(target);
				if (menu != null) {
					menu.ShowAt(target, true);
					return true;
				}
			}

			return false;
		}

		private static void RegisterMinimizedStateClassHandlers() {
			// Register one time for IsMinimized property changes
			IsMinimizedProperty.Changed.AddClassHandler<Ribbon>((ribbon, e) => ribbon.OnIsMinimizedPropertyChanged());

			// Register one time for IsMinimizedPopupOpen property changes
			IsMinimizedPopupOpenProperty.Changed.AddClassHandler<Ribbon>((ribbon, e) => {
				// Use delay-loaded template if available
				if (ribbon.TitleBar is RibbonTitleBar titleBar) {
					// Opening the popup switches to the opened variant of the top tab canvas
					// template and closing restores the minimized variant, so both must be defined
					// on the title bar for the swap to show.
					if ((bool)e.NewValue)
						ribbon.ApplyDelayLoadedTemplate(titleBar.OpenedMinimizedTopTabCanvasDataTemplate);
					else
						ribbon.ApplyDelayLoadedTemplate(titleBar.MinimizedTopTabCanvasDataTemplate);
				}
			});
		}



		/// <summary>
		/// Closes the minimized popup, setting focus if opened via keyboard.
		/// </summary>
		internal bool CloseMinimizedPopup(bool viaKeyboard) {
			if (IsMinimizedPopupOpen) {
				using (logger?.BeginScope()) {
					// Focus returns to the selected tab only when both this close and the earlier
					// open came from the keyboard, so mouse users keep their current focus.
					if ((this.TabHeaderItemsControl?.WasPopupOpenedWithKeyboard == true) && viaKeyboard)
						this.FocusTabHeader(true);

					// Set after focusing so the tab item still exists in its open-popup state when
					// it receives focus.
					IsMinimizedPopupOpen = false;
					return true;
				}
			}

			return false;
		}

		private static bool ShouldDelayLoadTopTabCanvasDataTemplate(AvaloniaObject d, bool newValue) {
			// Delay-loading only applies once the template exists; before that the result is
			// always false regardless of the new value.
			if (d is Ribbon ribbon && ribbon.IsTemplateApplied)
				return newValue;

			return false;
		}

		private void OnIsMinimizedPropertyChanged() {
			this.UpdatePseudoClasses();
			this.UpdateTabContentVisibility();
			// Content is moved into or out of the popup before the popup is closed, so closing
			// never leaves the primary content detached from both hosts.
			this.UpdateMinimizedPopupContent();

			// Close the backstage
			this.IsBackstageOpen = false;

			// Close the popup
			using (logger?.BeginScope()) {
				// Closing with viaKeyboard false never moves focus, since minimize changes are not
				// treated as keyboard popup closes.
				this.CloseMinimizedPopup(false);
			}

			var peer = ControlAutomationPeer.FromElement(this) as RibbonAutomationPeer;
			peer?.RaiseExpandCollapseStatePropertyChangedAutomationEvent(this.IsMinimized);

			// Update the ribbon tabview visibility based on the tab rows settings
			this.UpdateElementVisibility();
		}

		private void UpdatePseudoClasses() {
			PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":minimized", IsMinimized);
		}

		private void UpdateTabContentVisibility() {
			// Update the tab content of the tab headers based on IsMinimized state
			if (this.TabHeaderItemsControl != null)
				this.TabHeaderItemsControl.IsTabContentVisible = !IsMinimized || IsMinimizedPopupOpen;
		}

		/// <summary>
		/// Moves the primary content between its host and the minimized popup.
		/// </summary>
		private void UpdateMinimizedPopupContent() {
			if (this.IsMinimized) {
				// Both hosts must exist; before the template is applied they are null and the move
				// is skipped, then retried on the next state change.
				if ((this.primaryContentHost?.Child != null) && (this.tabHeaderItemsControl != null)) {
					// The host child is cleared first because a control can have only one visual
					// parent at a time.
					this.primaryContentHost.Child = null;
					this.tabHeaderItemsControl.MinimizedPopupContent = this.primaryContent;
				}
			}
			else if ((this.primaryContentHost != null) && (this.primaryContentHost.Child == null) && (this.tabHeaderItemsControl != null)) {
				this.tabHeaderItemsControl.MinimizedPopupContent = null;
				this.primaryContentHost.Child = this.primaryContent;
			}
		}

		/// <summary>
		/// Toggles the minimized state of the ribbon.
		/// </summary>
		internal void ToggleMinimized() {
			if (this.IsMinimizable)
				this.IsMinimized = !this.IsMinimized;
		}

		/// <summary>
		/// Toggles the minimized popup.
		/// </summary>
		private void TogglePopupFromKeyboard(bool viaKeyboard) {
			if (IsMinimizedPopupOpen)
				CloseMinimizedPopup(viaKeyboard);
			else
				OpenMinimizedPopup(viaKeyboard);
		}

		private void OpenMinimizedPopup(bool viaKeyboard) {
			// Opening is ignored unless the ribbon is minimized, so the popup cannot open over
			// visible tab content.
			if (IsMinimized) {
				using (logger?.BeginScope()) {
					// The keyboard flag is stored before opening so CloseMinimizedPopup later
					// knows whether to restore focus.
					if (this.TabHeaderItemsControl != null)
						this.TabHeaderItemsControl.WasPopupOpenedWithKeyboard = viaKeyboard;

					IsMinimizedPopupOpen = true;
				}
			}
		}

		/// <summary>
		/// Gets whether the QuickAccessToolBar is visible above the content in the title bar.
		/// </summary>
		internal bool IsQuickAccessToolBarVisibleAboveInTitleBar {
			get {
				if (this.QuickAccessToolBar != null) {
					if (this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible) {
						if (this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Above)
							return (this.ExternalQuickAccessToolBarHost?.Child == this.QuickAccessToolBar);
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Gets whether to enable hosting the QAT
		/// </summary>
		private bool EnableHostCommonBars {
			get {
				if (this.QuickAccessToolBar != null)
					return (this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible) && (this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below);

				return false;
			}
		}

		/// <summary>
		/// Gets or sets whether the <see cref="Ribbon"/> is minimizable.
		/// </summary>
		public bool IsMinimizable {
			get => GetValue(IsMinimizableProperty);
			set => SetValue(IsMinimizableProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the <see cref="Ribbon"/> is minimized.
		/// </summary>
		public bool IsMinimized {
			get => GetValue(IsMinimizedProperty);
			set => SetValue(IsMinimizedProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the minimized popup is open.
		/// </summary>
		public bool IsMinimizedPopupOpen {
			get => GetValue(IsMinimizedPopupOpenProperty);
			private set => SetValue(IsMinimizedPopupOpenProperty, value);
		}

		/// <summary>
		/// Gets the command to set the <see cref="QuaneniaSoftware.UI.Avalonia.Controls.Bars.Ribbon.IsMinimized"/> property.
		/// </summary>
		public ICommand SetIsMinimizedCommand => this.setIsMinimizedCommand ??= new DelegateCommand<bool>(value => {
			// The value is ignored when the ribbon is not minimizable, matching ToggleMinimized.
			if (this.IsMinimizable)
				this.IsMinimized = value;
		});

		/// <summary>
		/// Coercion replaces null with a new toolbar, so the QuickAccessToolBar property is never
		/// null once coerced. The value is coerced again whenever the ribbon's styles change, so the toolbar
		/// made the first time is kept.
		/// </summary>
		private static object InitializeAndCoerceQuickAccessToolBar(AvaloniaObject obj, object value) => value ?? ((Ribbon)obj).QuickAccessToolBar ?? new RibbonQuickAccessToolBar();

		/// <summary>
		/// Forces the mode to None whenever no toolbar exists, so menus that hide the toolbar item
		/// on None stay consistent.
		/// </summary>
		private static RibbonQuickAccessToolBarMode CoerceQuickAccessToolBarMode(AvaloniaObject d, RibbonQuickAccessToolBarMode value) => ((Ribbon)d).QuickAccessToolBar != null ? value : RibbonQuickAccessToolBarMode.None;

		private bool ContainsQuickAccessToolBarItem(AvaloniaObject item) {
			if (item != null) {
				string key = BarControlService.GetKey(item);

				// Items are matched by key, so two items sharing a key count as the same toolbar
				// entry.
				return (QuickAccessToolBar?.FindItemContainerWithKey(key) != null);

			}
			return false;
		}

		private void OnQuickAccessToolBarPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			// Bindings and values copied from the ribbon are cleared from the old toolbar so it no
			// longer follows this ribbon's settings after being replaced.
			if (e.OldValue is RibbonQuickAccessToolBar oldQat) {
				// Clear bindings
				BarsHelper.ClearCommonParentElementPropertyBindings(oldQat);

				// Clear the DataContext
				if (this.ShouldClearQuickAccessToolBarDataContext)
					oldQat.DataContext = null;

				// Clear common property values
				oldQat.ClearValue(RibbonQuickAccessToolBar.AllowLabelsProperty);
				oldQat.ClearValue(RibbonQuickAccessToolBar.LocationProperty);
				oldQat.ClearValue(StyledElement.ThemeProperty);
			}

			if (e.NewValue is RibbonQuickAccessToolBar newQat) {
				// Bind to common properties from parent Ribbon element
				BarsHelper.BindToCommonPropertiesFromParentElement(newQat, this);

				// Bind to additional ribbon properties
				newQat.BindToProperty(RibbonQuickAccessToolBar.AllowLabelsProperty, this, AllowLabelsOnQuickAccessToolBarProperty, BindingMode.OneWay);
				// These bindings are OneWay, so changes on the toolbar itself never write back
				// into the ribbon's settings.
				newQat.BindToProperty(RibbonQuickAccessToolBar.LocationProperty, this, QuickAccessToolBarLocationProperty, BindingMode.OneWay);
				newQat.BindToProperty(StyledElement.ThemeProperty, this, QuickAccessToolBarThemeProperty, BindingMode.OneWay);
			}

			// Make sure coercion is run on QuickAccessToolBarMode
			this.CoerceValue(QuickAccessToolBarModeProperty);
		}
	}
}
