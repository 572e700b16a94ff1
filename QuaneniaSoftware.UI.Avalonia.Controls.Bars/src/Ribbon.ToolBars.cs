/*
 * Resolves the quick access toolbar and the tab row toolbar from their content properties and
 * places each in the ribbon's presenters, or places the quick access toolbar in a host found
 * elsewhere in the window. A content value that is already the right toolbar type is used as is.
 * Otherwise the ItemContainerTemplateSelector is asked to generate a container, and that container
 * is used only if it has the right type. UpdateQuickAccessToolBarHost puts the quick access
 * toolbar into at most one of three hosts and empties the others. The ancestor top level is
 * tracked so that window activation and external host discovery stay current, and the public
 * commands are created lazily around the add, remove, location and mode members.
 */
using System;
using System.Linq;
using System.Windows.Input;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Converters;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents a unit that breaks out a program's features into easy-to-find tabs.
/// </summary>
public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {
	/// <summary>
	/// Rehosting runs before the state refreshes. This differs from UpdateQuickAccessToolBarForMode
	/// only in the last call.
	/// </summary>
	private void UpdateQuickAccessToolBarForLocation() {
		this.UpdateQuickAccessToolBarHost(true);
		this.UpdateQuickAccessToolBarState();
		this.UpdateQuickAccessToolBarLocationState();
	}

	private void UpdateQuickAccessToolBarForMode() {
		this.UpdateQuickAccessToolBarHost(true);
		this.UpdateQuickAccessToolBarState();
		this.UpdateQuickAccessToolBarModeState();
	}

	private ContentPresenter QatAbovePresenter {
		get {
			return this.qatAbovePresenter;
		}
		set {
			this.qatAbovePresenter = value;
		}
	}

	private ContentPresenter QatBelowPresenter {
		get {
			return this.qatBelowPresenter;
		}
		set {
			this.qatBelowPresenter = value;
		}
	}

	internal RibbonQuickAccessToolBar QuickAccessToolBar {
		get {
			return base.GetValue(Ribbon.QuickAccessToolBarProperty);
		}
		private set {
			base.SetValue(Ribbon.QuickAccessToolBarProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	/// Takes the first RibbonQuickAccessToolBarHost among the top level's visual descendants, but
	/// only while external hosting is allowed. Otherwise host stays null, and assigning null
	/// detaches any current external host.
	/// </summary>
	private void UpdateExternalQuickAccessToolBarHost() {
		RibbonQuickAccessToolBarHost host = null;
		if (this.AncestorTopLevel != null && this.AllowExternalQuickAccessToolBarHost)
			host = this.AncestorTopLevel.GetVisualDescendants().OfType<RibbonQuickAccessToolBarHost>().FirstOrDefault();

		// Returning early when the host is unchanged skips rehosting.
		if (host == this.ExternalQuickAccessToolBarHost)
			return;

		this.ExternalQuickAccessToolBarHost = host;
		// Rehosting runs again only for AboveTabRow, which is a location that can use the external
		// host.
		if (this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.AboveTabRow)
			this.UpdateQuickAccessToolBarHost(true);
	}

	/// <summary>
	/// Resolves QuickAccessToolBarContent to a toolbar. Content that is neither a toolbar nor
	/// turned into one by the selector leaves QuickAccessToolBar null, and that empties every host.
	/// </summary>
	private void UpdateQuickAccessToolBar() {
		object content = this.QuickAccessToolBarContent;
		// Reset before each resolution, so a toolbar that was supplied directly is never marked as
		// generated.
		this.isQuickAccessToolBarContainerGenerated = false;

		if (content is RibbonQuickAccessToolBar quickAccessToolBar) {
			this.QuickAccessToolBar = quickAccessToolBar;
		}
		else {
			IItemContainerTemplateSelector selector = this.ItemContainerTemplateSelector;
			Control container = (selector != null) ? BarsHelper.CreateItemsControlContainer(selector, this, content) : null;
			if (container is RibbonQuickAccessToolBar generatedQuickAccessToolBar) {
				// A generated container gets the source content as its DataContext so its bindings
				// resolve against the item.
				generatedQuickAccessToolBar.DataContext = content;
				this.isQuickAccessToolBarContainerGenerated = true;
				this.QuickAccessToolBar = generatedQuickAccessToolBar;
			}
			else {
				this.QuickAccessToolBar = null;
			}
		}

		this.UpdateQuickAccessToolBarHost(true);
	}

	/// <summary>
	/// Passing canShow as false forces target to null, which strips the toolbar from every host.
	/// The ExternalQuickAccessToolBarHost setter relies on this to release the old host before it
	/// swaps the field.
	/// </summary>
	private void UpdateQuickAccessToolBarHost(bool canShow = true) {
		RibbonQuickAccessToolBar quickAccessToolBar = this.QuickAccessToolBar;
		Control target = null;
		if (canShow && quickAccessToolBar != null && this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Visible) {
			// Example: with Location Below and Mode Visible, target is QatBelowPresenter, and the
			// external host and the above presenter are both emptied below. Any other location
			// prefers the external host and falls back to the above presenter.
			if (this.QuickAccessToolBarLocation == RibbonQuickAccessToolBarLocation.Below) {
				target = this.QatBelowPresenter;
			}
			else {
				target = this.ExternalQuickAccessToolBarHost;
				if (target == null)
					target = this.QatAbovePresenter;
			}
		}

		// Each non-target host has IsVisible set to false, its child or content removed, and then
		// its local IsVisible value cleared.
		if (this.ExternalQuickAccessToolBarHost != null && this.ExternalQuickAccessToolBarHost != target) {
			this.ExternalQuickAccessToolBarHost.IsVisible = false;
			this.ExternalQuickAccessToolBarHost.Child = null;
			this.ExternalQuickAccessToolBarHost.ClearValue(Visual.IsVisibleProperty);
		}

		if (this.QatAbovePresenter != null && this.QatAbovePresenter != target) {
			this.QatAbovePresenter.IsVisible = false;
			this.QatAbovePresenter.Content = null;
			this.QatAbovePresenter.ClearValue(Visual.IsVisibleProperty);
		}

		if (this.QatBelowPresenter != null && this.QatBelowPresenter != target) {
			this.QatBelowPresenter.IsVisible = false;
			this.QatBelowPresenter.Content = null;
			this.QatBelowPresenter.ClearValue(Visual.IsVisibleProperty);
		}

		// A null target means the toolbar is hidden, missing or suppressed, so the hosts stay
		// empty.
		if (target == null)
			return;

		// Hosts that are neither a Decorator nor a ContentPresenter leave needsUpdate false, so
		// nothing is assigned to them.
		bool needsUpdate = false;
		if (target is Decorator currentDecorator)
			needsUpdate = currentDecorator.Child != quickAccessToolBar;
		else if (target is ContentPresenter currentPresenter)
			needsUpdate = currentPresenter.Content != quickAccessToolBar;

		// If the target already holds the toolbar, the flag, the active state and the visibility
		// binding are not reapplied.
		if (!needsUpdate)
			return;

		if (quickAccessToolBar != null) {
			// The flag is set first because UpdateQuickAccessToolBarIsActive returns without
			// acting unless IsInWindowTitleBar is true.
			quickAccessToolBar.IsInWindowTitleBar = target == this.ExternalQuickAccessToolBarHost;
			this.UpdateQuickAccessToolBarIsActive();
		}

		if (target is Decorator decorator)
			decorator.Child = quickAccessToolBar;
		else if (target is ContentPresenter presenter)
			presenter.Content = quickAccessToolBar;

		// The host is visible while IsCollapsed is not true. For example, IsCollapsed true makes
		// the converter yield false and the host is hidden.
		target.BindToProperty(Visual.IsVisibleProperty, this, IsCollapsedProperty, BindingMode.OneWay, new ComparisonConverter {
			Operator = ComparisonConverterOperator.NotEqualTo,
			CompareTo = true
		}, null);
	}

	/// <summary>
	/// Passing true to TryAddElement performs the add. When the add succeeds on a hidden toolbar,
	/// the mode switches to Visible through SetCurrentValue, which keeps any binding on the mode
	/// property.
	/// </summary>
	public void AddToQuickAccessToolBar(AvaloniaObject element) {
		RibbonQuickAccessToolBar quickAccessToolBar = this.QuickAccessToolBar;
		bool added = quickAccessToolBar != null && quickAccessToolBar.TryAddElement(element, true);
		if (added && this.QuickAccessToolBarMode == RibbonQuickAccessToolBarMode.Hidden)
			base.SetCurrentValue(Ribbon.QuickAccessToolBarModeProperty, RibbonQuickAccessToolBarMode.Visible);
	}

	/// <summary>
	/// Created on first access and cached in its field, so every read returns the same command
	/// instance.
	/// </summary>
	public ICommand AddToQuickAccessToolBarCommand {
		get {
			return this.addToQuickAccessToolBarCommand ??= new DelegateCommand<AvaloniaObject>(this.OnAddToQuickAccessToolBarExecute, this.CanExecuteAddToQuickAccessToolBar);
		}
	}

	public bool AllowExternalQuickAccessToolBarHost {
		get {
			return base.GetValue(Ribbon.AllowExternalQuickAccessToolBarHostProperty);
		}
		set {
			base.SetValue(Ribbon.AllowExternalQuickAccessToolBarHostProperty, value, BindingPriority.LocalValue);
		}
	}

	public bool AllowLabelsOnQuickAccessToolBar {
		get {
			return base.GetValue(Ribbon.AllowLabelsOnQuickAccessToolBarProperty);
		}
		set {
			base.SetValue(Ribbon.AllowLabelsOnQuickAccessToolBarProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	/// Makes the same TryAddElement call with false as its second argument, and returns false when
	/// no toolbar exists.
	/// </summary>
	public virtual bool CanAddToQuickAccessToolBar(AvaloniaObject element) {
		return this.QuickAccessToolBar?.TryAddElement(element, false) ?? false;
	}

	public virtual bool CanRemoveFromQuickAccessToolBar(AvaloniaObject element) {
		return this.QuickAccessToolBar?.TryRemoveElement(element, false) ?? false;
	}

	/// <summary>
	/// Only this class sets this value, through the private setter.
	/// </summary>
	public bool IsQuickAccessToolBarSeparatorVisible {
		get {
			return base.GetValue(Ribbon.IsQuickAccessToolBarSeparatorVisibleProperty);
		}
		private set {
			base.SetValue(Ribbon.IsQuickAccessToolBarSeparatorVisibleProperty, value, BindingPriority.LocalValue);
		}
	}

	public object QuickAccessToolBarContent {
		get {
			return base.GetValue(Ribbon.QuickAccessToolBarContentProperty);
		}
		set {
			base.SetValue(Ribbon.QuickAccessToolBarContentProperty, value, BindingPriority.LocalValue);
		}
	}

	public RibbonQuickAccessToolBarLocation QuickAccessToolBarLocation {
		get {
			return base.GetValue(Ribbon.QuickAccessToolBarLocationProperty);
		}
		set {
			base.SetValue(Ribbon.QuickAccessToolBarLocationProperty, value, BindingPriority.LocalValue);
		}
	}

	public RibbonQuickAccessToolBarMode QuickAccessToolBarMode {
		get {
			return base.GetValue(Ribbon.QuickAccessToolBarModeProperty);
		}
		set {
			base.SetValue(Ribbon.QuickAccessToolBarModeProperty, value, BindingPriority.LocalValue);
		}
	}

	public ControlTheme QuickAccessToolBarTheme {
		get {
			return base.GetValue(Ribbon.QuickAccessToolBarThemeProperty);
		}
		set {
			base.SetValue(Ribbon.QuickAccessToolBarThemeProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	/// Does nothing without a toolbar. Unlike the add path, it never changes
	/// QuickAccessToolBarMode.
	/// </summary>
	public void RemoveFromQuickAccessToolBar(AvaloniaObject element) {
		RibbonQuickAccessToolBar quickAccessToolBar = this.QuickAccessToolBar;
		if (quickAccessToolBar != null)
			quickAccessToolBar.TryRemoveElement(element, true);
	}

	public ICommand RemoveFromQuickAccessToolBarCommand {
		get {
			return this.removeFromQuickAccessToolBarCommand ??= new DelegateCommand<AvaloniaObject>(this.OnRemoveFromQuickAccessToolBarExecute, this.CanExecuteRemoveFromQuickAccessToolBar);
		}
	}

	public ICommand SetQuickAccessToolBarLocationCommand {
		get {
			return this.setQuickAccessToolBarLocationCommand ??= new DelegateCommand<RibbonQuickAccessToolBarLocation>(this.SetQuickAccessToolBarLocation);
		}
	}

	public ICommand SetQuickAccessToolBarModeCommand {
		get {
			return this.setQuickAccessToolBarModeCommand ??= new DelegateCommand<RibbonQuickAccessToolBarMode>(this.SetQuickAccessToolBarMode);
		}
	}

	public ICommand ToggleAllowLabelsOnQuickAccessToolBarCommand {
		get {
			return this.toggleAllowLabelsOnQuickAccessToolBarCommand ??= new DelegateCommand<object>(this.OnToggleAllowLabelsOnQuickAccessToolBarExecute);
		}
	}

	/// <summary>
	/// The outgoing toolbar loses the shared parent bindings and its theme. The incoming one binds
	/// one way to TabRowToolBarTheme, so later theme changes on the ribbon reach it.
	/// </summary>
	private void OnTabRowToolBarPropertyChanged(AvaloniaPropertyChangedEventArgs e) {
		if (e.OldValue is RibbonTabRowToolBar oldToolBar) {
			BarsHelper.ClearCommonParentElementPropertyBindings(oldToolBar);
			if (this.isTabRowToolBarContainerGenerated)
				oldToolBar.DataContext = null;
			oldToolBar.ClearValue(StyledElement.ThemeProperty);
		}

		if (e.NewValue is RibbonTabRowToolBar newToolBar) {
			BarsHelper.BindToCommonPropertiesFromParentElement(newToolBar, this);
			newToolBar.BindToProperty(StyledElement.ThemeProperty, this, TabRowToolBarThemeProperty, BindingMode.OneWay);
		}
	}

	internal RibbonTabRowToolBar TabRowToolBar {
		get {
			return base.GetValue(Ribbon.TabRowToolBarProperty);
		}
		private set {
			base.SetValue(Ribbon.TabRowToolBarProperty, value, BindingPriority.LocalValue);
		}
	}

	internal ContentPresenter TabRowToolBarPresenter {
		get {
			return this.tabRowToolBarPresenter;
		}
		private set {
			this.tabRowToolBarPresenter = value;
		}
	}

	/// <summary>
	/// Resolves TabRowToolBarContent the same way the quick access toolbar is resolved, but there
	/// is no location or mode choice.
	/// </summary>
	private void UpdateTabRowToolBar() {
		object content = this.TabRowToolBarContent;
		this.isTabRowToolBarContainerGenerated = false;

		if (content is RibbonTabRowToolBar tabRowToolBar) {
			this.TabRowToolBar = tabRowToolBar;
		}
		else {
			IItemContainerTemplateSelector selector = this.ItemContainerTemplateSelector;
			Control container = (selector != null) ? BarsHelper.CreateItemsControlContainer(selector, this, content) : null;
			if (container is RibbonTabRowToolBar generatedTabRowToolBar) {
				generatedTabRowToolBar.DataContext = content;
				this.isTabRowToolBarContainerGenerated = true;
				this.TabRowToolBar = generatedTabRowToolBar;
			}
			else {
				this.TabRowToolBar = null;
			}
		}

		// When no toolbar results, the raw content is shown instead. Nothing is displayed until
		// the presenter has been assigned.
		ContentPresenter presenter = this.TabRowToolBarPresenter;
		if (presenter != null)
			presenter.Content = this.TabRowToolBar ?? content;
	}

	public object TabRowToolBarContent {
		get {
			return base.GetValue(Ribbon.TabRowToolBarContentProperty);
		}
		set {
			base.SetValue(Ribbon.TabRowToolBarContentProperty, value, BindingPriority.LocalValue);
		}
	}

	public ControlTheme TabRowToolBarTheme {
		get {
			return base.GetValue(Ribbon.TabRowToolBarThemeProperty);
		}
		set {
			base.SetValue(Ribbon.TabRowToolBarThemeProperty, value, BindingPriority.LocalValue);
		}
	}

	/// <summary>
	/// Moves the activation handlers from the old window to the new one, so a detached window no
	/// longer drives the toolbar's active state.
	/// </summary>
	internal TopLevel AncestorTopLevel {
		get {
			return this.topLevel;
		}
		private set {
			if (this.topLevel == value)
				return;

			if (this.topLevel is WindowBase oldWindow) {
				oldWindow.Activated -= this.OnAncestorWindowActivationChanged;
				oldWindow.Deactivated -= this.OnAncestorWindowActivationChanged;
			}

			this.topLevel = value;

			if (this.topLevel is WindowBase newWindow) {
				newWindow.Activated += this.OnAncestorWindowActivationChanged;
				newWindow.Deactivated += this.OnAncestorWindowActivationChanged;
				// Uses Style priority, so a local value the application sets for
				// AllowExternalQuickAccessToolBarHost still takes precedence.
				if (newWindow is RibbonWindow)
					base.SetValue(Ribbon.AllowExternalQuickAccessToolBarHostProperty, true, BindingPriority.Style);
			}

			this.UpdateExternalQuickAccessToolBarHost();
		}
	}

	/// <summary>
	/// Handlers and the DataContext binding follow the host. The old host is emptied while the
	/// field still refers to it, and the toolbar is then rehosted with the new value in place.
	/// </summary>
	internal RibbonQuickAccessToolBarHost ExternalQuickAccessToolBarHost {
		get {
			return this.externalQuickAccessToolBarHost;
		}
		set {
			if (this.externalQuickAccessToolBarHost == value)
				return;

			if (this.externalQuickAccessToolBarHost != null) {
				this.externalQuickAccessToolBarHost.ClearValue(StyledElement.DataContextProperty);
				this.externalQuickAccessToolBarHost.ContextRequested -= this.OnExternalQuickAccessToolBarHostContextRequested;
				this.externalQuickAccessToolBarHost.KeyDown -= this.OnExternalQuickAccessToolBarHostKeyDown;
			}

			this.UpdateQuickAccessToolBarHost(false);
			this.externalQuickAccessToolBarHost = value;
			this.UpdateQuickAccessToolBarHost(true);

			if (this.externalQuickAccessToolBarHost != null) {
				// The external host inherits the ribbon's DataContext one way. Its context menu
				// requests and key presses are routed to the ribbon.
				this.externalQuickAccessToolBarHost.BindToProperty(StyledElement.DataContextProperty, this, StyledElement.DataContextProperty, BindingMode.OneWay);
				this.externalQuickAccessToolBarHost.ContextRequested += this.OnExternalQuickAccessToolBarHostContextRequested;
				this.externalQuickAccessToolBarHost.KeyDown += this.OnExternalQuickAccessToolBarHostKeyDown;
			}
		}
	}

	private void OnAncestorWindowActivationChanged(object sender, EventArgs e) {
		this.UpdateQuickAccessToolBarIsActive();
	}

	/// <summary>
	/// Events that are already handled are left alone. The event is marked handled only when a menu
	/// actually opened for the source control.
	/// </summary>
	private void OnExternalQuickAccessToolBarHostContextRequested(object sender, ContextRequestedEventArgs e) {
		if (e.Handled)
			return;

		if (e.Source is Control control)
			e.Handled = this.OpenContextMenuForElement(control);
	}

	private void OnExternalQuickAccessToolBarHostKeyDown(object sender, KeyEventArgs e) {
		this.HandleKeyDown(e);
	}

	/// <summary>
	/// Applies only to a toolbar placed in the title bar. If the top level is not a WindowBase, the
	/// active state is false.
	/// </summary>
	private void UpdateQuickAccessToolBarIsActive() {
		RibbonQuickAccessToolBar quickAccessToolBar = this.QuickAccessToolBar;
		if (quickAccessToolBar == null || !quickAccessToolBar.IsInWindowTitleBar)
			return;

		WindowBase window = this.AncestorTopLevel as WindowBase;
		ThemeProperties.SetIsActive(quickAccessToolBar, window != null && window.IsActive);
	}

	private void ExecuteClearFooterContentCommand(object parameter) {
		this.FooterContent = null;
	}

	/// <summary>
	/// Clears the pending flag after focusing the element.
	/// </summary>
	private void CompletePendingFocus() {
		this.FocusPendingElement();
		this.isFocusPending = false;
	}

	/// <summary>
	/// The top level comes from the visual tree, and the setter does the event rewiring and the
	/// external host refresh.
	/// </summary>
	private void UpdateAncestorTopLevel() {
		this.AncestorTopLevel = TopLevel.GetTopLevel(this);
	}

	/// <summary>
	/// Assigning null unsubscribes the window events and detaches the external host.
	/// </summary>
	private void ClearAncestorTopLevel() {
		this.AncestorTopLevel = null;
	}

	private void ExecuteSetLayoutModeCommand(RibbonLayoutMode layoutMode) {
		this.LayoutMode = layoutMode;
	}
}
