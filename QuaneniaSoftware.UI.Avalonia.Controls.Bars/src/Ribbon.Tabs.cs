namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	using System;
	using System.Collections;
	using System.Collections.Specialized;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
	using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
	using QuaneniaSoftware.UI.Avalonia.Themes;
	using global::Avalonia;
	using global::Avalonia.Automation.Peers;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Metadata;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Controls.Presenters;
	using global::Avalonia.Data;
	using global::Avalonia.Interactivity;
	using global::Avalonia.Input;
	using global::Avalonia.Threading;

	/// <summary>
	/// Represents a Microsoft Office style ribbon interface.
	/// </summary>
	public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {

		/// <summary>
		/// Brings the selected tab header into view and optionally focuses it.
		/// </summary>
		/// <param name="focusContent">true to also focus the tab header.</param>
		internal void FocusTabHeader(bool focusContent = false) {
			// Nothing happens until the tab header items control exists, so a call made before the
			// template is applied is a no-op.
			if (this.tabHeaderItemsControl != null) {
				if (this.SelectedIndex != -1) {
					if (this.SelectedTabItem is RibbonTabItem selectedTabItem) {
						// The header can be null when its container has not been generated yet;
						// focusing then does nothing.
						var tabHeader = this.GetTabHeaderForTabItem(selectedTabItem);
						if (tabHeader != null)
							tabHeader.BringIntoView();

						if (focusContent) {
							tabHeader?.Focus();
						}
					}
				}
			}
		}

		/// <summary>
		/// Coerces the next item command value.
		/// </summary>
		/// <param name="obj">The object being coerced.</param>
		/// <param name="value">The value being coerced.</param>
		/// <returns>The coerced value.</returns>
		private static System.Windows.Input.ICommand CoerceNextItemCommand(AvaloniaObject obj, System.Windows.Input.ICommand? value) {
			// A null value is replaced by the ribbon's own next-item command, so the property
			// never stays null on a Ribbon owner.
			if (value is null) {
				if (obj is Ribbon owner)
					return owner.NextItemCommand;
				else
					return value!;
			}
			return value;
		}

		/// <summary>
		/// Gets the command that selects the next item.
		/// </summary>
		private System.Windows.Input.ICommand NextItemCommand => this.nextItemCommand;

		/// <summary>
		/// Gets the preferred size when in the floating simplified state.
		/// </summary>
		private Size SimplifiedFloatingPopoutSize {
			get {
				// Scale unit 4 gives 270x170, 8 gives 290x200, and any other value falls back to
				// 310x230.
				var scaleUnit = LayoutSettings.Instance.ScaleUnit;
				if (scaleUnit == 4)
					return new Size(270, 170);
				if (scaleUnit == 8)
					return new Size(290, 200);

				return new Size(310, 230);
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="RibbonContextualTabGroupItemsControl"/> being used.
		/// </summary>
		private RibbonContextualTabGroupItemsControl? ContextualTabGroupItemsControl {
			get => this.contextualTabGroupItemsControl;
			set {
				if (this.contextualTabGroupItemsControl == value)
					return;

				// Bindings are removed from the old control before the swap so it no longer tracks
				// this ribbon's properties.
				if (this.contextualTabGroupItemsControl is not null)
					BarsHelper.ClearCommonParentElementPropertyBindings(this.contextualTabGroupItemsControl);

				this.contextualTabGroupItemsControl = value!;

				if (this.contextualTabGroupItemsControl is not null)
					BarsHelper.BindToCommonPropertiesFromParentElement(this.contextualTabGroupItemsControl, this);
			}
		}

		/// <summary>
		/// Gets the ribbon footer control.
		/// </summary>
		private RibbonFooterControl FooterControl {
			get => this.GetValue(FooterControlProperty);
			set => SetValue(FooterControlProperty, value);
		}

		/// <summary>
		/// Gets or sets the footer content presenter.
		/// </summary>
		private ContentPresenter? FooterPresenter {
			get => this.footerPresenter;
			set {
				if (this.footerPresenter == value)
					return;
				this.footerPresenter = value!;
			}
		}

		/// <summary>
		/// Gets the contextual tab group with the specified key.
		/// </summary>
		/// <param name="key">The key of the contextual tab group to retrieve.</param>
		/// <returns>The contextual tab group if found; otherwise, <c>null</c>.</returns>
		internal RibbonContextualTabGroup? GetContextualTabGroup(string key) {
			// Only generated containers are checked, and the first group whose key matches wins.
			if (this.ContextualTabGroupItemsControl is not null)
				for (var i = 0; i < this.ContextualTabGroupItemsControl.Items.Count; i++)
					if (this.ContextualTabGroupItemsControl.ContainerFromIndex(i) is RibbonContextualTabGroup item)
						if (item.Key == key)
							return item;
			return null;
		}

		/// <summary>
		/// Gets the <see cref="RibbonTabHeader"/> associated with the specified <see cref="RibbonTabItem"/>.
		/// </summary>
		/// <param name="tabItem">The <see cref="RibbonTabItem"/> for which to retrieve the header.</param>
		/// <returns>The <see cref="RibbonTabHeader"/> associated with the specified <see cref="RibbonTabItem"/> if one was found; otherwise, <c>null</c>.</returns>
		internal RibbonTabHeader? GetTabHeaderForTabItem(RibbonTabItem? tabItem) {
			return (this.tabHeaderItemsControl?.ContainerFromItem(tabItem!)) as RibbonTabHeader;
		}

		/// <summary>
		/// Gets the value of the <see cref="GroupLabelModeProperty"/>.
		/// </summary>
		/// <param name="obj">The <see cref="AvaloniaObject"/> from which the property value is read.</param>
		/// <returns>The <see cref="RibbonGroupLabelMode"/> for the <see cref="AvaloniaObject"/>.</returns>
		internal static RibbonGroupLabelMode GetGroupLabelMode(AvaloniaObject obj) {
			return obj.GetValue(GroupLabelModeProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="GroupLabelModeProperty"/>.
		/// </summary>
		/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the property value.</param>
		/// <param name="value">The property value to set.</param>
		internal static void SetGroupLabelMode(AvaloniaObject obj, RibbonGroupLabelMode value) {
			obj.SetValue(GroupLabelModeProperty, value);
		}

		/// <summary>
		/// Selects the first visible tab item when no tab item is selected.
		/// </summary>
		private void ApplySelectionState() {
			// An existing selection is kept. Searching "next" from index -1 starts at 0, so this
			// picks the first visible tab.
			if (this.SelectedIndex != -1)
				return;

			this.SelectNextVisibleTabItem(true);
		}

		/// <summary>
		/// Gets the minimum height of the items presenter.
		/// </summary>
		internal double ItemsPresenterMinHeight {
			get {
				// Normal is the default when no modern theme or theme definition is available.
				UserInterfaceDensity density = UserInterfaceDensity.Normal;
				if (ModernTheme.TryGetCurrent(out ModernTheme? modernTheme)) {
					if (modernTheme.Definition is not null)
						density = modernTheme.Definition.UserInterfaceDensity;
				}

				// Simplified layout uses 44, 48 or 52 for compact, normal and spacious density;
				// classic layout uses 106, 128 or 140.
				if (GetLayoutMode(this) == RibbonLayoutMode.Simplified) {
					switch (density) {
						case UserInterfaceDensity.Compact:
							return 44;
						case UserInterfaceDensity.Spacious:
							return 52;
						default:
							return 48;
					}
				}

				switch (density) {
					case UserInterfaceDensity.Compact:
						return 106;
					case UserInterfaceDensity.Spacious:
						return 140;
					default:
						return 128;
				}
			}
		}

		/// <summary>
		/// Gets the value of the <see cref="LayoutModeProperty"/>.
		/// </summary>
		/// <param name="obj">The <see cref="AvaloniaObject"/> from which the property value is read.</param>
		/// <returns>The <see cref="RibbonLayoutMode"/> for the <see cref="AvaloniaObject"/>.</returns>
		internal static RibbonLayoutMode GetLayoutMode(AvaloniaObject obj) {
			return obj.GetValue(LayoutModeProperty);
		}

		/// <summary>
		/// Sets the value of the <see cref="LayoutModeProperty"/>.
		/// </summary>
		/// <param name="obj">The <see cref="AvaloniaObject"/> on which to set the property value.</param>
		/// <param name="value">The property value to set.</param>
		internal static void SetLayoutMode(AvaloniaObject obj, RibbonLayoutMode value) {
			obj.SetValue(LayoutModeProperty, value);
		}

		/// <summary>
		/// Notifies the ribbon that a tab header has been focused.
		/// </summary>
		/// <param name="tabHeader">The tab header that has been focused.</param>
		internal void NotifyTabHeaderFocused(RibbonTabHeader tabHeader) {
			// Headers that do not belong to this ribbon map to -1 and leave the selection
			// unchanged.
			var index = this.tabHeaderItemsControl?.IndexFromContainer(tabHeader) ?? -1;
			if (index == -1)
				return;
			if (this.SelectedIndex != index)
				this.SelectedIndex = index;
		}

		/// <summary>
		/// Notifies the ribbon that a tab header has been selected.
		/// </summary>
		/// <param name="tabHeader">The tab header that has been selected.</param>
		/// <param name="clickCount">The click count on the header.</param>
		internal void NotifyTabHeaderSelected(RibbonTabHeader? tabHeader, int clickCount = 1) {
			// The backstage closes before the header is checked, so even a null or unknown header
			// closes it.
			this.IsBackstageOpen = false;

			var index = tabHeader is null
				? -1
				: this.tabHeaderItemsControl?.IndexFromContainer(tabHeader) ?? -1;
			if (index == -1)
				return;

			// Repeated clicks toggle minimized only on even counts: 2 toggles, 3 does nothing, 4
			// toggles again. A count of 0 also focuses the header, and negative counts only close
			// the backstage.
			if (clickCount > 1) {
				if (clickCount % 2 == 0)
					this.ToggleMinimized();
			}
			else if (clickCount >= 0) {
				// Clicking the already selected tab activates it instead of changing the
				// selection.
				if (this.SelectedIndex == index)
					this.ActivateSelectedTabHeader(clickCount == 0);
				else {
					this.SelectedIndex = index;

					// The header is brought into view and focused from the queue at input priority
					// rather than inline, so this runs after the new selection has been applied.
					Dispatcher.UIThread.InvokeAsync(() => this.FocusTabHeader(clickCount == 0), DispatcherPriority.Input);
				}
			}
		}

		/// <summary>
		/// Called when an item container has been prepared.
		/// </summary>
		private void OnItemContainerGenerator_ItemContainerPreparedForLoading(object sender, ContainerPreparedEventArgs e) {
			this.hasPreparedItemContainer = true;

			// IsMinimized is coerced before the selection is applied, and the header list is
			// rebuilt last so it sees the realized containers.
			this.CoerceValue(IsMinimizedProperty);
			this.ApplySelectionState();
			this.UpdateVisibleTabItems();
		}

		/// <summary>
		/// Called when the items source collection changes.
		/// </summary>
		private void OnItemsSource_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) {
			this.RequestUpdateContextualTabGroups();
		}

		/// <summary>
		/// Called when the value of the ItemsSource property changes.
		/// </summary>
		/// <param name="change">The event data.</param>
		private void OnItemsSourcePropertyChanged(AvaloniaPropertyChangedEventArgs change) {
			// The handler is detached from the old source so it stops raising updates for a source
			// no longer in use.
			var oldValue = change.OldValue as INotifyCollectionChanged;
			if (oldValue != null) {
				oldValue.CollectionChanged -= this.OnItemsSource_CollectionChanged;
			}
			var oldList = change.OldValue as IList;
			// A non-empty old or new list can change which contextual groups exist. Both requests
			// may fire, but RequestUpdateContextualTabGroups coalesces them into one queued
			// update.
			if (oldList?.Count > 0) {
				this.RequestUpdateContextualTabGroups();
			}

			var newValue = change.NewValue as INotifyCollectionChanged;
			if (newValue != null) {
				newValue.CollectionChanged += this.OnItemsSource_CollectionChanged;
			}
			var newList = change.NewValue as IList;
			if (newList?.Count > 0) {
				this.RequestUpdateContextualTabGroups();
			}
		}

		/// <summary>
		/// Called when the value of the FooterControl property changed.
		/// </summary>
		/// <param name="e">The event data.</param>
		private void OnFooterControl_PropertyChanged(AvaloniaPropertyChangedEventArgs e) {
			if (e.OldValue is RibbonFooterControl oldValue) {
				// DataContext is cleared only when UpdateFooterContent assigned it to a generated
				// footer control, so a footer supplied directly keeps its own.
				if (this.isFooterControlContainerGenerated)
					oldValue.DataContext = null;
			}
		}

		/// <summary>
		/// Refreshes the layout and state of the ribbon.
		/// </summary>
		private void OnLayoutUpdated() {
			this.ApplyCurrentLayout();
			this.UpdateTabItemStates();
			this.RefreshItemContainers();
			this.UpdateContextualTabGroupStates();
			this.UpdateVisualStates();
		}

		/// <summary>
		/// Called when the collection of tab items has changed.
		/// </summary>
		private void OnTabItem_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			// Added items fall to the default case and trigger no update here.
			switch (e.Action) {
				case NotifyCollectionChangedAction.Replace:
				case NotifyCollectionChangedAction.Reset:
					this.ApplySelectionState();
					return;

				case NotifyCollectionChangedAction.Move:
					// A move without an old index carries no position to check.
					if (e.OldStartingIndex == -1)
						return;

					// If we're going to affect a visible container
					if (this.ContainerFromIndex(e.OldStartingIndex) is not null) 
						this.UpdateVisibleTabItems();
					return;

				case NotifyCollectionChangedAction.Remove:
					this.ApplySelectionState();
					// After a removal the selection is repaired first, then the header list is
					// rebuilt below.
					break;

				default:
					return;
			}
			this.UpdateVisibleTabItems();
		}

		/// <summary>
		/// Called when a request to bring an element into view is raised.
		/// </summary>
		private void OnRequestBringIntoView(object sender, RequestBringIntoViewEventArgs e) {
			// Sent when the tab is selected, but we've already brought it into view when the item is clicked
			if (e.TargetObject is RibbonTabItem) {
				// Marking the request handled stops the tab item from scrolling again after
				// selection.
				e.Handled = true;

				return;
			}
		}

		/// <summary>
		/// Called when the selection changes.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The event data.</param>
		private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e) {
			// Only selection changes raised by this ribbon are handled, not ones bubbling up from
			// nested selectors.
			if (e.Source == this) {
				this.FocusTabHeader(false);
				this.AnimateTabSelectionIndicator();
				this.UpdateSelectedTabContent();

				if (this.tabHeaderItemsControl != null) {
					// The automation peer is told about the change so assistive technology sees
					// the new selected tab.
					QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonTabHeaderItemsControlAutomationPeer peer = ControlAutomationPeer.FromElement(this.tabHeaderItemsControl) as QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers.RibbonTabHeaderItemsControlAutomationPeer;
					peer?.NotifySelectionChanged();
				}
			}
		}

		/// <summary>
		/// Gets the primary content control.
		/// </summary>
		private Control? PrimaryContent {
			get => this.primaryContent;
			set => this.primaryContent = value!;
		}

		/// <summary>
		/// Gets the primary content host.
		/// </summary>
		private Decorator? PrimaryContentHost {
			get => this.primaryContentHost;
			set {
				if (this.primaryContentHost == value)
					return;
				this.primaryContentHost = value!;
			}
		}

		/// <summary>
		/// Requests an asynchronous update of the contextual tab groups.
		/// </summary>
		internal void RequestUpdateContextualTabGroups() {
			// While the flag is set, further requests are dropped, so many requests in one pass
			// queue a single update.
			if (this.isTabsUpdatePending)
				return;
			// Queued at render priority so the update runs outside the current measure instead of
			// forcing another measure pass.
			this.isTabsUpdatePending = true;

			// This event is usually called during an internal measure so would cause an additional pass of the measure cycle
			Dispatcher.UIThread.InvokeAsync(this.UpdateContextualTabGroups, DispatcherPriority.Render);
		}

		/// <summary>
		/// Selects the first tab available.
		/// </summary>
		internal void SelectFirstTab() {
			var count = this.Items.Count;
			for (var i = 0; i < count; i++) {
				if (this.ContainerFromIndex(i) is RibbonTabItem item) {
					if (item.IsVisible) {
						this.SelectedIndex = i;
						return;
					}
				}
			}

			// When no tab is visible, the selection is cleared.
			this.SelectedIndex = -1;
		}

		/// <summary>
		/// Selects the next or previous visible tab item.
		/// </summary>
		/// <param name="next">true to select the next tab item; otherwise, false to select the previous tab item.</param>
		private void SelectNextVisibleTabItem(bool next) {
			if (next) {
				var count = this.Items.Count;
				// The search does not wrap. If no later or earlier visible tab exists, the
				// selection is left unchanged.
				var i = this.SelectedIndex + 1;
				while (i < count) {
					if (this.ContainerFromIndex(i) is RibbonTabItem tabItem) {
						if (tabItem.IsVisible) {
							this.SelectedIndex = i;
							return;
						}
					}

					i++;
				}
			}
			else {
				// From index -1 or 0 the backward search finds nothing.
				var i = this.SelectedIndex - 1;
				while (i >= 0) {
					if (this.ContainerFromIndex(i) is RibbonTabItem tabItem) {
						if (tabItem.IsVisible) {
							this.SelectedIndex = i;
							return;
						}
					}

					i--;
				}
			}
		}

		/// <summary>
		/// Gets the currently selected tab item.
		/// </summary>
		internal RibbonTabItem? SelectedTabItem {
			get {
				var selectedIndex = this.SelectedIndex;
				// The index is range-checked because SelectedIndex can briefly exceed the item
				// count while items change.
				if (selectedIndex >= 0)
					if (selectedIndex < this.Items.Count)
						return (this.ContainerFromIndex(selectedIndex)) as RibbonTabItem;
				return null;
			}
		}

		/// <summary>
		/// Gets or sets the <see cref="RibbonTabHeaderItemsControl"/> being used.
		/// </summary>
		private RibbonTabHeaderItemsControl? TabHeaderItemsControl {
			get => this.tabHeaderItemsControl;
			set {
				if (this.tabHeaderItemsControl == value)
					return;

				if (this.tabHeaderItemsControl is not null) {
					BarsHelper.ClearCommonParentElementPropertyBindings(this.tabHeaderItemsControl);

					// ItemsSource is cleared only if it is the list this ribbon assigned, so a
					// source set by the caller is kept.
					if (this.tabHeaderItemsControl.ItemsSource == this.visibleTabItems)
						this.tabHeaderItemsControl.ItemsSource = null;
				}

				this.tabHeaderItemsControl = value!;
				if (this.tabHeaderItemsControl is null)
					return;

				BarsHelper.BindToCommonPropertiesFromParentElement(this.tabHeaderItemsControl, this);

				// An ItemsSource already set on the new control takes precedence over the ribbon's
				// list.
				if (this.tabHeaderItemsControl.ItemsSource is null)
					this.tabHeaderItemsControl.ItemsSource = this.visibleTabItems;
			}
		}

		/// <summary>
		/// Updates the visibility of the content container and the separators.
		/// </summary>
		private void UpdateElementVisibility() {
			var showTabHeaders = this.ShouldShowTabHeaders();

			// Example: if the ribbon is minimized, headers are hidden and the footer is visible,
			// the content container stays visible but both separators are hidden.
			this.IsQuickAccessToolBarSeparatorVisible = !this.IsMinimized && showTabHeaders;
			this.IsContentContainerVisible = !this.IsMinimized || showTabHeaders || this.IsFooterVisible;
			this.IsFooterSeparatorVisible = this.IsFooterVisible && (!this.IsMinimized || showTabHeaders);
		}

		/// <summary>
		/// Refreshes the item containers when a container template selector is used.
		/// </summary>
		private void RefreshItemContainers() {
			if (this.ItemContainerTemplateSelector is not null) {
				this.RefreshContainers();
			}
		}

		/// <summary>
		/// Updates which tab item is flagged as the last tab in a contextual tab group.
		/// </summary>
		private void UpdateLastTabInContextualTabGroup() {
			RibbonTabItem? lastTabItem = null;

			BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(
				this,
				item => {
					// Every tab is reset first, so at most one tab carries the flag afterwards.
					item.IsLastTabInContextualTabGroup = false;
					lastTabItem = item;
				}
			);

			// Apply to the last tab
			if (lastTabItem is not null)
				lastTabItem.IsLastTabInContextualTabGroup = !String.IsNullOrEmpty(lastTabItem.ContextualTabGroupKey);
		}

		/// <summary>
		/// Updates the presenter with the footer content.
		/// </summary>
		private void UpdateFooterContent() {
			var content = this.FooterContent;
			// The flag is reset on every update and set again only when a template produced the
			// footer control for this content.
			this.isFooterControlContainerGenerated = false;
			if (content is RibbonFooterControl footerControl) {
				this.FooterControl = footerControl;
			}
			else {
				var selector = this.ItemContainerTemplateSelector;
				// When there is no selector, or the selector yields nothing, the content itself is
				// used as the container.
				var container = (selector is not null ? BarsHelper.CreateItemsControlContainer(selector, this, content) : null) ?? content;

				if (container is RibbonFooterControl containerFooterControl) {
					// A generated footer control receives the footer content as its data context
					// so its template can bind to it.
					containerFooterControl.DataContext = content;
					this.isFooterControlContainerGenerated = true;
					this.FooterControl = containerFooterControl;
				}
				else if (container is null)
					this.FooterControl = null!;
				else
					this.FooterControl = new RibbonFooterControl() { Content = container };
			}

			if (this.FooterPresenter is not null) {
				this.FooterPresenter.Content = this.FooterControl;
				// Footer visibility follows whether the presenter ended up with content. Without a
				// presenter the footer is always hidden.
				this.IsFooterVisible = this.FooterPresenter.Content is not null;
			}
			else
				this.IsFooterVisible = false;
		}

		/// <summary>
		/// Updates the collection of tab items shown by the tab header region.
		/// </summary>
		private void UpdateVisibleTabItems() {
			var visibleItemCount = 0;
			var ribbonItemCount = this.Items.Count;
			for (var i = 0; i < ribbonItemCount; i++) {
				// The list is overwritten in place by its own index so existing entries are reused
				// instead of being rebuilt.
				var tabItem = (this.ContainerFromIndex(i)) as RibbonTabItem;
				if (tabItem is not null) {
					if (visibleItemCount < this.visibleTabItems.Count)
						this.visibleTabItems[visibleItemCount] = tabItem;
					else
						this.visibleTabItems.Add(tabItem);
					visibleItemCount++;
				}
			}

			for (var i = this.visibleTabItems.Count - 1; i >= visibleItemCount; i--) {
				this.visibleTabItems.RemoveAt(i);
			}
		}

		/// <summary>
		/// Gets or sets whether the tabs are visible.
		/// </summary>
		public bool AreTabsVisible {
			get => this.GetValue(AreTabsVisibleProperty);
			set => this.SetValue(AreTabsVisibleProperty, value);
		}

		/// <summary>
		/// Gets or sets whether the layout mode can be changed.
		/// </summary>
		public bool CanChangeLayoutMode {
			get => this.GetValue(CanChangeLayoutModeProperty);
			set => this.SetValue(CanChangeLayoutModeProperty, value);
		}

		/// <summary>
		/// Called when the specified container is being cleared from the items control.
		/// </summary>
		/// <param name="container">The container being cleared.</param>
		protected override void ClearContainerForItemOverride(Control container) {
			// Only the group label and layout mode bindings set on the container are removed,
			// before base cleanup runs.
			BarsHelper.ClearCommonParentElementPropertyBindings(container, GroupLabelModeProperty, LayoutModeProperty);

			if (container is RibbonTabItem item)
				item.ClearValue(KeyTipService.IsKeyTipBoundaryProperty);

			base.ClearContainerForItemOverride(container);
		}
	}
}
