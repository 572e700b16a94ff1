using System.Collections;
using System.Collections.Specialized;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia.Controls.Presenters;
using Avalonia.Threading;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Joins the pieces of the ribbon: its template parts, its containers, its property changes and the properties that
/// wrap its registered values.
/// </summary>
public partial class Ribbon {

	// ===============================
	// Static Members
	// ===============================

	/// <summary>
	/// Registers the class handlers of the properties whose changes the other pieces do not handle.
	/// </summary>
	private static void InitializeStaticMembers() {
		RegisterMinimizedStateClassHandlers();

		ApplicationButtonContentProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.UpdateApplicationButton());
		AreTabsVisibleProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.UpdateElementVisibility());
		BackstageContentProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.UpdateBackstage());
		IsBackstageOpenProperty.Changed.AddClassHandler<Ribbon>((x, e) => x.OnIsBackstageOpenChanged(e.GetNewValue<bool>()));
		IsMinimizableProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.CoerceValue(IsMinimizedProperty));
		IsMinimizedPopupOpenProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.OnIsMinimizedPopupOpenChanged());
		ItemsSourceProperty.Changed.AddClassHandler<Ribbon>((x, e) => x.OnItemsSourcePropertyChanged(e));
		QuickAccessToolBarLocationProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.UpdateQuickAccessToolBarForLocation());
		QuickAccessToolBarModeProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.UpdateQuickAccessToolBarForMode());
	}

	/// <summary>
	/// Overrides the defaults of inherited properties.
	/// </summary>
	private static void InitializeStaticOverrides() {
		// The tab items are laid over each other, and only the selected one shows its groups
		ItemsPanelProperty.OverrideDefaultValue<Ribbon>(new FuncTemplate<Panel?>(() => new RibbonPanel()));
	}

	/// <summary>
	/// Gives every ribbon its own application button when none is set; the button made the first time is kept.
	/// </summary>
	private static object OnApplicationButtonContentCoerce(AvaloniaObject obj, object value) => value ?? ((Ribbon)obj).ApplicationButton ?? new RibbonApplicationButton();

	/// <summary>
	/// Replaces a null command with the ribbon's own command, which clears the footer.
	/// </summary>
	private static ICommand OnClearFooterCommandCoerce(AvaloniaObject obj, ICommand value) => value ?? ((Ribbon)obj).clearFooterCommand;

	/// <summary>
	/// A ribbon is minimized only when it can be and has tabs; the value is coerced again as tabs arrive.
	/// </summary>
	private static bool OnIsMinimizedCoerce(AvaloniaObject obj, bool value) => value && (obj is Ribbon ribbon) && ribbon.IsMinimizable && (ribbon.ItemCount > 0);

	// ===============================
	// Properties
	// ===============================

	/// <summary>
	/// Gets the application button, made from <see cref="ApplicationButtonContent"/>.
	/// </summary>
	internal RibbonApplicationButton ApplicationButton {
		get => this.GetValue(ApplicationButtonProperty);
		private set => this.SetValue(ApplicationButtonProperty, value);
	}

	/// <summary>
	/// Gets or sets the content of the application button: a <see cref="RibbonApplicationButton"/>, or the content of one.
	/// </summary>
	public object ApplicationButtonContent {
		get => this.GetValue(ApplicationButtonContentProperty);
		set => this.SetValue(ApplicationButtonContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the theme of the application button.
	/// </summary>
	public ControlTheme ApplicationButtonTheme {
		get => this.GetValue(ApplicationButtonThemeProperty);
		set => this.SetValue(ApplicationButtonThemeProperty, value);
	}

	/// <summary>
	/// Gets the backstage, made from <see cref="BackstageContent"/>.
	/// </summary>
	internal RibbonBackstage Backstage {
		get => this.GetValue(BackstageProperty);
		private set => this.SetValue(BackstageProperty, value);
	}

	/// <summary>
	/// Gets or sets the command that clears <see cref="FooterContent"/>.
	/// </summary>
	public ICommand ClearFooterCommand {
		get => this.GetValue(ClearFooterCommandProperty);
		set => this.SetValue(ClearFooterCommandProperty, value);
	}

	/// <summary>
	/// Gets the service that clones controls into the quick access toolbar and into menus.
	/// </summary>
	internal ICloneService CloneService => this.cloneService ??= new BarsCloneService();

	/// <summary>
	/// Gets or sets the contextual tab groups, which tabs join through their <see cref="RibbonTabItem.ContextualTabGroupKey"/>.
	/// </summary>
	public IList ContextualTabGroups {
		get => this.GetValue(ContextualTabGroupsProperty);
		set => this.SetValue(ContextualTabGroupsProperty, value);
	}

	/// <summary>
	/// Gets or sets the content of the footer shown below the tabs, such as a message bar.
	/// </summary>
	public object FooterContent {
		get => this.GetValue(FooterContentProperty);
		set => this.SetValue(FooterContentProperty, value);
	}

	/// <summary>
	/// Gets or sets how the labels of the ribbon groups are shown.
	/// </summary>
	public RibbonGroupLabelMode GroupLabelMode {
		get => this.GetValue(GroupLabelModeProperty);
		set => this.SetValue(GroupLabelModeProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the ribbon animates its changes.
	/// </summary>
	public bool IsAnimationEnabled {
		get => this.GetValue(IsAnimationEnabledProperty);
		set => this.SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the backstage is open.
	/// </summary>
	public bool IsBackstageOpen {
		get => this.GetValue(IsBackstageOpenProperty);
		set => this.SetValue(IsBackstageOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the ribbon is collapsed, hiding it and its quick access toolbar.
	/// </summary>
	public bool IsCollapsed {
		get => this.GetValue(IsCollapsedProperty);
		set => this.SetValue(IsCollapsedProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the ribbon can be collapsed.
	/// </summary>
	public bool IsCollapsible {
		get => this.GetValue(IsCollapsibleProperty);
		set => this.SetValue(IsCollapsibleProperty, value);
	}

	/// <summary>
	/// Gets whether the container of the tab content and the footer is visible.
	/// </summary>
	public bool IsContentContainerVisible {
		get => this.GetValue(IsContentContainerVisibleProperty);
		private set => this.SetValue(IsContentContainerVisibleProperty, value);
	}

	/// <summary>
	/// Gets whether the separator above the footer is visible.
	/// </summary>
	public bool IsFooterSeparatorVisible {
		get => this.GetValue(IsFooterSeparatorVisibleProperty);
		private set => this.SetValue(IsFooterSeparatorVisibleProperty, value);
	}

	/// <summary>
	/// Gets whether the footer is visible.
	/// </summary>
	public bool IsFooterVisible {
		get => this.GetValue(IsFooterVisibleProperty);
		private set => this.SetValue(IsFooterVisibleProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the options button is visible.
	/// </summary>
	public bool IsOptionsButtonVisible {
		get => this.GetValue(IsOptionsButtonVisibleProperty);
		set => this.SetValue(IsOptionsButtonVisibleProperty, value);
	}

	/// <summary>
	/// Gets whether the template has been applied.
	/// </summary>
	private bool IsTemplateApplied { get; set; }

	/// <summary>
	/// Gets or sets the selector of the containers made for items of the ribbon and of its bars.
	/// </summary>
	public IItemContainerTemplateSelector ItemContainerTemplateSelector {
		get => this.GetValue(ItemContainerTemplateSelectorProperty);
		set => this.SetValue(ItemContainerTemplateSelectorProperty, value);
	}

	/// <summary>
	/// Gets or sets the layout of the ribbon.
	/// </summary>
	public RibbonLayoutMode LayoutMode {
		get => this.GetValue(LayoutModeProperty);
		set => this.SetValue(LayoutModeProperty, value);
	}

	/// <summary>
	/// Gets or sets the key tip text of the options button.
	/// </summary>
	public string OptionsButtonKeyTipText {
		get => this.GetValue(OptionsButtonKeyTipTextProperty);
		set => this.SetValue(OptionsButtonKeyTipTextProperty, value);
	}

	/// <summary>
	/// Gets or sets the label of the options button.
	/// </summary>
	public string OptionsButtonLabel {
		get => this.GetValue(OptionsButtonLabelProperty);
		set => this.SetValue(OptionsButtonLabelProperty, value);
	}

	/// <summary>
	/// Gets or sets the tool tip of the options button.
	/// </summary>
	public object OptionsButtonToolTip {
		get => this.GetValue(OptionsButtonToolTipProperty);
		set => this.SetValue(OptionsButtonToolTipProperty, value);
	}

	/// <summary>
	/// Gets the command that sets <see cref="LayoutMode"/> to its <see cref="RibbonLayoutMode"/> parameter.
	/// </summary>
	public ICommand SetLayoutModeCommand => this.changeLayoutModeCommand ??= new DelegateCommand<RibbonLayoutMode>(this.ExecuteSetLayoutModeCommand);

	/// <summary>
	/// Gets the title bar of the <see cref="RibbonWindow"/> that hosts the ribbon, if any.
	/// </summary>
	internal RibbonTitleBar? TitleBar => this.topLevel?.GetVisualDescendants().OfType<RibbonTitleBar>().FirstOrDefault();

	/// <summary>
	/// Gets whether a toolbar that the ribbon made from its content, and whose data context it set, is being replaced.
	/// </summary>
	private bool ShouldClearQuickAccessToolBarDataContext => this.isQuickAccessToolBarContainerGenerated;

	// ===============================
	// Template and Containers
	// ===============================

	/// <inheritdoc />
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		=> this.ItemContainerTemplateSelector?.CreateItemsControlContainer(this, item!) ?? new RibbonTabItem();

	/// <inheritdoc />
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		=> this.NeedsContainer<RibbonTabItem>(item, out recycleKey);

	/// <inheritdoc />
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		this.applicationButtonPresenter = e.NameScope.Find<ContentPresenter>("PART_ApplicationButtonPresenter");
		this.ContextualTabGroupItemsControl = e.NameScope.Find<RibbonContextualTabGroupItemsControl>("PART_ContextualTabGroupItemsControl");
		this.FooterPresenter = e.NameScope.Find<ContentPresenter>("PART_FooterPresenter");
		this.PrimaryContent = e.NameScope.Find<Control>("PART_PrimaryContent");
		this.PrimaryContentHost = e.NameScope.Find<Decorator>("PART_PrimaryContentHost");
		this.QatAbovePresenter = e.NameScope.Find<ContentPresenter>("PART_QatAbovePresenter");
		this.QatBelowPresenter = e.NameScope.Find<ContentPresenter>("PART_QatBelowPresenter");
		this.TabHeaderItemsControl = e.NameScope.Find<RibbonTabHeaderItemsControl>("PART_TabHeaderItemsControl");
		this.TabRowToolBarPresenter = e.NameScope.Find<ContentPresenter>("PART_TabRowToolBarPresenter");
		this.IsTemplateApplied = true;

		// The parts are filled from the current content
		if (this.ContextualTabGroupItemsControl is not null)
			this.ContextualTabGroupItemsControl.ItemsSource = this.ContextualTabGroups;
		this.UpdateApplicationButton();
		this.UpdateFooterContent();
		this.UpdateTabRowToolBar();
		this.UpdateQuickAccessToolBarHost(true);
		this.UpdateVisibleTabItems();
		this.OnLayoutUpdated();
	}

	/// <inheritdoc />
	protected override void OnAttachedToVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnAttachedToVisualTree(e);
		this.UpdateAncestorTopLevel();
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <inheritdoc />
	protected override AutomationPeer OnCreateAutomationPeer() => new RibbonAutomationPeer(this);

	/// <inheritdoc />
	protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
		base.OnDetachedFromVisualTree(e);
		this.IsBackstageOpen = false;
		this.ClearAncestorTopLevel();
		BarsFocusManager.NotifyRootBarControlVisualParentChanged(this);
		KeyTipService.UpdateIsActiveRootKeyTipScope(this);
	}

	/// <inheritdoc />
	protected override void OnKeyDown(KeyEventArgs e) {
		this.HandleKeyDown(e);
		if (!e.Handled)
			base.OnKeyDown(e);
	}

	/// <inheritdoc />
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		// The bindings and the key tip boundary are the ones ClearContainerForItemOverride removes
		BarsHelper.BindToCommonPropertiesFromParentElement(container, this, GroupLabelModeProperty, LayoutModeProperty);
		if (container is RibbonTabItem tabItem)
			KeyTipService.SetIsKeyTipBoundary(tabItem, true);

		base.PrepareContainerForItemOverride(container, item, index);
	}

	// ===============================
	// Change Handlers
	// ===============================

	private void OnContextualTabGroupsChanged(IList? oldValue, IList? newValue) {
		if (oldValue is INotifyCollectionChanged oldCollection)
			oldCollection.CollectionChanged -= this.OnContextualTabGroupsCollectionChanged;
		if (newValue is INotifyCollectionChanged newCollection)
			newCollection.CollectionChanged += this.OnContextualTabGroupsCollectionChanged;

		if (this.ContextualTabGroupItemsControl is not null)
			this.ContextualTabGroupItemsControl.ItemsSource = newValue;
		this.RequestUpdateContextualTabGroups();
	}

	private void OnContextualTabGroupsCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e) => this.RequestUpdateContextualTabGroups();

	/// <summary>
	/// Opens or closes the backstage over the window.
	/// </summary>
	private void OnIsBackstageOpenChanged(bool isOpen) {
		var backstage = this.Backstage;
		if (isOpen && ((backstage is null) || (this.topLevel is null))) {
			// There is nothing to open
			this.SetCurrentValue(IsBackstageOpenProperty, false);
			return;
		}

		if (backstage is not null) {
			backstage.SetCurrentValue(RibbonBackstage.IsOpenProperty, isOpen);
			if (isOpen) {
				if (this.backstageOverlayHost?.Content != backstage)
					this.backstageOverlayHost = new RibbonBackstageOverlayHost(backstage);
				WindowOverlayManager.Show(this.topLevel!, this.backstageOverlayHost);
			}
		}
		if (!isOpen && (this.backstageOverlayHost is not null) && (this.topLevel is not null))
			WindowOverlayManager.Hide(this.topLevel, this.backstageOverlayHost);

		this.UpdateQuickAccessToolBarState();
	}

	private void OnIsMinimizedPopupOpenChanged() {
		this.UpdateTabContentVisibility();

		// Focus moves into the popup once it has opened from the keyboard
		if (this.IsMinimizedPopupOpen && this.isFocusPending)
			Dispatcher.UIThread.Post(this.CompletePendingFocus, DispatcherPriority.Loaded);
	}

	private void OnItemContainerTemplateSelectorChanged() {
		// Everything made through the selector is made again
		this.RefreshContainers();
		this.UpdateFooterContent();
		this.UpdateQuickAccessToolBar();
		this.UpdateTabRowToolBar();
	}

	private void OnLayoutModeChanged(RibbonLayoutMode oldValue, RibbonLayoutMode newValue) {
		this.isLayoutModeChanging = true;
		try {
			// The height of the tab content depends on the layout
			this.ItemsPanelRoot?.InvalidateMeasure();
			this.UpdateVisualStates();
		}
		finally {
			this.isLayoutModeChanging = false;
		}
	}

	// ===============================
	// Updates
	// ===============================

	/// <summary>
	/// Activates the selected tab when its header is clicked again: a minimized ribbon opens or closes its popup.
	/// </summary>
	/// <param name="viaKeyboard">Whether the header was activated from the keyboard.</param>
	private void ActivateSelectedTabHeader(bool viaKeyboard) {
		if (this.IsMinimized) {
			this.isFocusPending = viaKeyboard && !this.IsMinimizedPopupOpen;
			this.TogglePopupFromKeyboard(viaKeyboard);
		}
		else
			this.FocusTabHeader(viaKeyboard);
	}

	/// <summary>
	/// Applies the state that depends on the layout, the minimized state and the footer.
	/// </summary>
	private void ApplyCurrentLayout() {
		this.UpdateElementVisibility();
		this.UpdateTabContentVisibility();
		this.UpdateMinimizedPopupContent();
	}

	/// <summary>
	/// Builds the title bar content for a minimized ribbon from the specified template.
	/// </summary>
	private void ApplyDelayLoadedTemplate(IDataTemplate? template) {
		if (this.TitleBar is RibbonTitleBar titleBar)
			titleBar.Content = template?.Build(this);
	}

	/// <summary>
	/// Moves focus into the content of the selected tab.
	/// </summary>
	private void FocusPendingElement() {
		if (this.SelectedTabItem?.GetFirstFocusableVisualDescendant() is InputElement element)
			element.Focus(NavigationMethod.Tab);
	}

	/// <summary>
	/// Handles the keys the ribbon acts on: Escape closes the minimized popup.
	/// </summary>
	private void HandleKeyDown(KeyEventArgs e) {
		if ((e.Key == global::Avalonia.Input.Key.Escape) && this.CloseMinimizedPopup(true))
			e.Handled = true;
	}

	/// <summary>
	/// Returns whether the tab headers are shown.
	/// </summary>
	private bool ShouldShowTabHeaders() => this.AreTabsVisible;

	/// <summary>
	/// Shows the application button made from <see cref="ApplicationButtonContent"/>.
	/// </summary>
	private void UpdateApplicationButton() {
		var oldButton = this.ApplicationButton;
		var content = this.ApplicationButtonContent;
		var button = (content as RibbonApplicationButton) ?? new RibbonApplicationButton() { Content = content };
		if (oldButton != button) {
			if (oldButton is not null) {
				BarsHelper.ClearCommonParentElementPropertyBindings(oldButton);
				oldButton.ClearValue(ThemeProperty);
			}
			BarsHelper.BindToCommonPropertiesFromParentElement(button, this);
			button.BindToProperty(ThemeProperty, this, ApplicationButtonThemeProperty, BindingMode.OneWay);
			this.ApplicationButton = button;
		}

		if (this.applicationButtonPresenter is not null)
			this.applicationButtonPresenter.Content = button;
	}

	/// <summary>
	/// Takes the backstage from <see cref="BackstageContent"/>.
	/// </summary>
	private void UpdateBackstage() {
		var content = this.BackstageContent;
		var selector = this.ItemContainerTemplateSelector;
		var backstage = (content as RibbonBackstage) ?? ((selector is not null) ? BarsHelper.CreateItemsControlContainer(selector, this, content) : null) as RibbonBackstage;

		var oldBackstage = this.Backstage;
		if (oldBackstage == backstage)
			return;

		if (oldBackstage is not null) {
			this.IsBackstageOpen = false;
			BarsHelper.ClearCommonParentElementPropertyBindings(oldBackstage);
			oldBackstage.ClearValue(ThemeProperty);
			oldBackstage.Ribbon = null;
		}
		if (backstage is not null) {
			if (backstage != content)
				backstage.DataContext = content;
			backstage.Ribbon = this;
			BarsHelper.BindToCommonPropertiesFromParentElement(backstage, this);
			backstage.BindToProperty(ThemeProperty, this, BackstageThemeProperty, BindingMode.OneWay);
		}
		this.Backstage = backstage!;
	}

	/// <summary>
	/// Resolves the contextual tab group of each tab from its key, after the tabs or the groups changed.
	/// </summary>
	private void UpdateContextualTabGroups() {
		this.isTabsUpdatePending = false;

		BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem => tabItem.UpdateContextualTabGroupFromKey());
		this.UpdateTabItemStates();
		this.UpdateContextualTabGroupStates();
	}

	/// <summary>
	/// Shows each tab only while its contextual tab group, if any, is visible.
	/// </summary>
	private void UpdateContextualTabGroupStates()
		=> BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem => tabItem.CoerceValue(IsVisibleProperty));

	/// <summary>
	/// The tab menu offers to add or remove the items, depending on the mode of the toolbar.
	/// </summary>
	private void UpdateQuickAccessToolBarModeState() {
		this.addToQuickAccessToolBarCommand?.RaiseCanExecuteChanged();
		this.removeFromQuickAccessToolBarCommand?.RaiseCanExecuteChanged();
	}

	/// <summary>
	/// The toolbar hides in the title bar while the backstage is open, so its visibility follows its location.
	/// </summary>
	private void UpdateQuickAccessToolBarLocationState() => this.QuickAccessToolBar?.CoerceValue(IsVisibleProperty);

	/// <summary>
	/// Refreshes the visibility and the active look of the toolbar.
	/// </summary>
	private void UpdateQuickAccessToolBarState() {
		this.QuickAccessToolBar?.CoerceValue(IsVisibleProperty);
		this.UpdateQuickAccessToolBarIsActive();
	}

	/// <summary>
	/// Shows the selected tab's content sliding in.
	/// </summary>
	private void UpdateSelectedTabContent() => this.AnimateSelectionTransform();

	/// <summary>
	/// Marks the first and the last tab of contextual tab groups.
	/// </summary>
	private void UpdateTabItemStates() {
		string? previousKey = null;
		BarsHelper.ExecuteOnItemsControlChildren<RibbonTabItem>(this, tabItem => {
			var key = tabItem.ContextualTabGroupKey;
			tabItem.IsFirstTabInContextualTabGroup = !string.IsNullOrEmpty(key) && (key != previousKey);
			previousKey = key;
		});
		this.UpdateLastTabInContextualTabGroup();
	}

	/// <summary>
	/// Updates the pseudo-classes.
	/// </summary>
	private void UpdateVisualStates() => this.UpdatePseudoClasses();
}
