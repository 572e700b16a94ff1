/*
 * Sets up the Ribbon control. The static constructor registers its styled and attached properties
 * and its routed events, then attaches class-level change handlers that send each property change
 * to an instance method. Those handlers must come after the registrations, because each one is
 * added to a property field assigned earlier in the same constructor. The instance constructor
 * builds the per-instance commands, gives certain properties their defaults through coercion, and
 * subscribes to item, selection, context and bring-into-view events. Custom keyboard navigation
 * keeps the search inside an enclosing popup and redirects moves into the selected tab, and two
 * helpers animate a selection change.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Windows.Input;
	using global::Avalonia;
	using global::Avalonia.Controls;
	using global::Avalonia.Controls.Metadata;
	using global::Avalonia.Controls.Presenters;
	using global::Avalonia.Controls.Primitives;
	using global::Avalonia.Data;
	using global::Avalonia.Input;
	using global::Avalonia.Interactivity;
	using global::Avalonia.Layout;
	using global::Avalonia.Media;
	using global::Avalonia.Styling;
	using global::Avalonia.VisualTree;
	using QuaneniaSoftware.Logging;
	using QuaneniaSoftware.Properties.Bars;
	using QuaneniaSoftware.UI.Avalonia.Animation;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation;
	using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
	using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
	using QuaneniaSoftware.UI.Avalonia.Input;
	using QuaneniaSoftware.UI.Avalonia.Themes;

	/// <summary>
	/// Represents a modern, rich, and dense user interface bar used across the top of a window.
	/// </summary>
	public partial class Ribbon : SelectingItemsControl, ICustomKeyboardNavigation, IRootBarControl {
		/// <summary>
		/// One runner per ribbon drives the slide-and-fade of the items presenter in
		/// AnimateSelectionTransform.
		/// </summary>
		private readonly AnimationRunner animationRunner = new();
		private readonly ObservableCollection<object> backstageCollection = new();

		// ===============================
		// Static Core Methods
		// ===============================

		/// <summary>
		/// Initializes static members of the <see cref="Ribbon"/> class.
		/// </summary>
		static Ribbon() {
			// Created once for the type, in the static constructor, so every Ribbon instance
			// shares this logger.
			logger = LoggerFactory.DefaultInstance.CreateLogger<Ribbon>();

			// Properties that default to true pass that default here. Those registered without one
			// take the type default: false for bool and null for reference types.
			AreTabsVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("AreTabsVisible", true);
			CanChangeLayoutModeProperty = AvaloniaProperty.Register<Ribbon, bool>("CanChangeLayoutMode", true);
			// A value set on this property passes through OnClearFooterCommandCoerce. A default
			// given in the registration would be one object shared by every ribbon, but the
			// command behind this default is created per instance in the constructor.
			ClearFooterCommandProperty = AvaloniaProperty.Register<Ribbon, ICommand>(
				"ClearFooterCommand",
				coerce: OnClearFooterCommandCoerce);
			ContextualTabGroupsProperty = AvaloniaProperty.Register<Ribbon, IList>("ContextualTabGroups");
			FooterContentProperty = AvaloniaProperty.Register<Ribbon, object>("FooterContent");
			FooterControlProperty = AvaloniaProperty.Register<Ribbon, RibbonFooterControl>("FooterControl");
			// Registered as attached on Visual and owned by Ribbon, so any visual can carry it. An
			// element with no value set reads RibbonGroupLabelMode.Default.
			GroupLabelModeProperty = AvaloniaProperty.RegisterAttached<Visual, RibbonGroupLabelMode>("GroupLabelMode", typeof(Ribbon), RibbonGroupLabelMode.Default);
			// AddOwner reuses the theme property itself rather than creating a new one, so Ribbon
			// reads and writes the same property that ThemeProperties defines.
			IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<Ribbon>();
			IsCollapsedProperty = AvaloniaProperty.Register<Ribbon, bool>("IsCollapsed");
			// The changed and opening events bubble, so handlers on any ancestor of the ribbon
			// receive them as well.
			IsCollapsedChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>("IsCollapsedChanged", RoutingStrategies.Bubble);
			IsCollapsibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsCollapsible", true);
			IsContentContainerVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsContentContainerVisible", true);
			IsOptionsButtonVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsOptionsButtonVisible", true);
			ItemContainerTemplateSelectorProperty = BarControlService.ItemContainerTemplateSelectorProperty.AddOwner<Ribbon>();

			AllowLabelsOnQuickAccessToolBarProperty = AvaloniaProperty.Register<Ribbon, bool>("AllowLabelsOnQuickAccessToolBar");
			IsFooterSeparatorVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsFooterSeparatorVisible");
			IsFooterVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsFooterVisible");

			ApplicationButtonProperty = AvaloniaProperty.Register<Ribbon, RibbonApplicationButton>("ApplicationButton");
			ApplicationButtonContentProperty = AvaloniaProperty.Register<Ribbon, object>(
				"ApplicationButtonContent",
				coerce: OnApplicationButtonContentCoerce);
			ApplicationButtonThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme>("ApplicationButtonTheme");
			BackstageProperty = AvaloniaProperty.Register<Ribbon, RibbonBackstage>("Backstage");
			BackstageContentProperty = AvaloniaProperty.Register<Ribbon, object>("BackstageContent");
			BackstageThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme>("BackstageTheme");
			IsBackstageOpenProperty = AvaloniaProperty.Register<Ribbon, bool>("IsBackstageOpen");
			IsApplicationButtonVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsApplicationButtonVisible", true);
			IsMinimizedChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>("IsMinimizedChanged", RoutingStrategies.Bubble);
			// Attached on Visual with Classic as its default. The handler added for it below fires
			// only when the changed object is a Ribbon.
			LayoutModeProperty = AvaloniaProperty.RegisterAttached<Visual, RibbonLayoutMode>("LayoutMode", typeof(Ribbon), RibbonLayoutMode.Classic);
			MenuOpeningEvent = RoutedEvent.Register<Ribbon, BarMenuEventArgs>("MenuOpening", RoutingStrategies.Bubble);
			IsMinimizableProperty = AvaloniaProperty.Register<Ribbon, bool>("IsMinimizable", true);
			// Every value set for IsMinimized passes through OnIsMinimizedCoerce first, and the
			// Changed handler then raises IsMinimizedChanged.
			IsMinimizedProperty = AvaloniaProperty.Register<Ribbon, bool>(
				"IsMinimized",
				coerce: OnIsMinimizedCoerce);
			IsMinimizedPopupOpenProperty = AvaloniaProperty.Register<Ribbon, bool>("IsMinimizedPopupOpen");
			OptionsButtonKeyTipTextProperty = AvaloniaProperty.Register<Ribbon, string>("OptionsButtonKeyTipText", "ZR");
			OptionsButtonLabelProperty = AvaloniaProperty.Register<Ribbon, string>("OptionsButtonLabel");
			OptionsButtonToolTipProperty = AvaloniaProperty.Register<Ribbon, object>("OptionsButtonToolTip");
			IsQuickAccessToolBarSeparatorVisibleProperty = AvaloniaProperty.Register<Ribbon, bool>("IsQuickAccessToolBarSeparatorVisible");
			// The constructor forces coercion of this property, so
			// InitializeAndCoerceQuickAccessToolBar runs for each instance even when no content is
			// ever set.
			QuickAccessToolBarContentProperty = AvaloniaProperty.Register<Ribbon, object>(
				"QuickAccessToolBarContent",
				coerce: InitializeAndCoerceQuickAccessToolBar);
			QuickAccessToolBarProperty = AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBar>("QuickAccessToolBar");
			QuickAccessToolBarItemAddingEvent = RoutedEvent.Register<Ribbon, RibbonQuickAccessToolBarItemAddingEventArgs>("QuickAccessToolBarItemAdding", RoutingStrategies.Bubble);
			QuickAccessToolBarItemAddedEvent = RoutedEvent.Register<Ribbon, RibbonQuickAccessToolBarItemAddedEventArgs>("QuickAccessToolBarItemAdded", RoutingStrategies.Bubble);
			QuickAccessToolBarLocationProperty = AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBarLocation>("QuickAccessToolBarLocation", RibbonQuickAccessToolBarLocation.Above);
			QuickAccessToolBarLocationChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>("QuickAccessToolBarLocationChanged", RoutingStrategies.Bubble);
			// Has both a default (Visible) and a coercion callback, so a value set here may differ
			// from the one finally stored.
			QuickAccessToolBarModeProperty = AvaloniaProperty.Register<Ribbon, RibbonQuickAccessToolBarMode>(
				"QuickAccessToolBarMode",
				RibbonQuickAccessToolBarMode.Visible,
				coerce: CoerceQuickAccessToolBarMode);
			QuickAccessToolBarModeChangedEvent = RoutedEvent.Register<Ribbon, RoutedEventArgs>("QuickAccessToolBarModeChanged", RoutingStrategies.Bubble);
			QuickAccessToolBarThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme>("QuickAccessToolBarTheme");
			TabRowToolBarContentProperty = AvaloniaProperty.Register<Ribbon, object>("TabRowToolBarContent");
			TabRowToolBarProperty = AvaloniaProperty.Register<Ribbon, RibbonTabRowToolBar>("TabRowToolBar");
			TabRowToolBarThemeProperty = AvaloniaProperty.Register<Ribbon, ControlTheme>("TabRowToolBarTheme");

			AllowExternalQuickAccessToolBarHostProperty = AvaloniaProperty.Register<Ribbon, bool>("AllowExternalQuickAccessToolBarHost");

			// These calls follow all the registrations above, so every property field is already
			// assigned when they run.
			InitializeStaticMembers();
			InitializeStaticOverrides();
			// Makes a Ribbon a root key tip scope by default. An instance can still set the
			// property to false.
			KeyTipService.IsRootKeyTipScopeProperty.OverrideDefaultValue<Ribbon>(true);

			// Class event handlers
			AllowExternalQuickAccessToolBarHostProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.UpdateExternalQuickAccessToolBarHost());
			// Passes both the old and the new list, cast to IList. A null value passes through the
			// cast as null.
			ContextualTabGroupsProperty.Changed.AddClassHandler<Ribbon>((d, e) => d.OnContextualTabGroupsChanged((IList)e.OldValue, (IList)e.NewValue));
			FooterContentProperty.Changed.AddClassHandler<Ribbon>((x, _) => x.UpdateFooterContent());
			FooterControlProperty.Changed.AddClassHandler<Ribbon>((x, e) => x.OnFooterControl_PropertyChanged(e));
			// No value is passed, so the handlers read the current value from the property itself.
			IsCollapsedProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.RaiseIsCollapsedChangedEvent());
			IsFooterVisibleProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.UpdateElementVisibility());
			IsMinimizedProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.RaiseIsMinimizedChangedEvent());
			ItemContainerTemplateSelectorProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.OnItemContainerTemplateSelectorChanged());
			// The old and new values are unboxed to RibbonLayoutMode. These values are never null,
			// because the property has a default.
			LayoutModeProperty.Changed.AddClassHandler<Ribbon>((x, e) => x.OnLayoutModeChanged((RibbonLayoutMode)e.OldValue, (RibbonLayoutMode)e.NewValue));
			QuickAccessToolBarContentProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.UpdateQuickAccessToolBar());
			// The location and mode handlers wrap the old and new values in event args that
			// already carry their ...ChangedEvent. The instance method therefore receives routed
			// args ready to raise.
			QuickAccessToolBarLocationProperty.Changed.AddClassHandler<Ribbon>((d, e) => d.OnQuickAccessToolBarLocationChanged(new BarQuickAccessToolBarLocationEventArgs(QuickAccessToolBarLocationChangedEvent, (RibbonQuickAccessToolBarLocation)e.OldValue, (RibbonQuickAccessToolBarLocation)e.NewValue)));
			QuickAccessToolBarModeProperty.Changed.AddClassHandler<Ribbon>((d, e) => d.OnQuickAccessToolBarModeChanged(new BarQuickAccessToolBarModeEventArgs(QuickAccessToolBarModeChangedEvent, (RibbonQuickAccessToolBarMode)e.OldValue, (RibbonQuickAccessToolBarMode)e.NewValue)));
			QuickAccessToolBarProperty.Changed.AddClassHandler<Ribbon>((x, e) => x.OnQuickAccessToolBarPropertyChanged(e));
			TabRowToolBarProperty.Changed.AddClassHandler<Ribbon>((x, e) => x.OnTabRowToolBarPropertyChanged(e));
			TabRowToolBarContentProperty.Changed.AddClassHandler<Ribbon>((d, _) => d.UpdateTabRowToolBar());
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="Ribbon"/> class.
		/// </summary>
		public Ribbon() {
			AssemblyInfo.Instance.ValidateLicense(this);

			// The commands behind the coerced defaults of ClearFooterCommand and the next-item command
			clearFooterCommand = new DelegateCommand<object>(this.ExecuteClearFooterContentCommand);
			// The command parameter is ignored, and each execution asks for the next visible tab
			// with true.
			nextItemCommand = new DelegateCommand<object>((_) => this.SelectNextVisibleTabItem(true));

			// Toggles IsMinimizedPopupOpen. SetCurrentValue leaves any binding on the property in
			// place instead of replacing it with a local value.
			minimizedPopupCommand = new DelegateCommand<object>((_) => {
				this.SetCurrentValue(IsMinimizedPopupOpenProperty, !IsMinimizedPopupOpen);
			});
			// Each ribbon gets its own collection rather than a shared default. Setting it fires
			// the ContextualTabGroups handler with a null old value, because the property was
			// registered without a default.
			this.SetCurrentValue(ContextualTabGroupsProperty, new ObservableCollection<object>());

			// Records this ribbon as its own root bar control.
			BarControlService.SetRootBarControl(this, this);

			// Coercion gives these properties their per-instance defaults: the clear command, an
			// application button and a quick access toolbar.
			this.CoerceValue(ClearFooterCommandProperty);
			this.CoerceValue(ApplicationButtonContentProperty);
			this.CoerceValue(QuickAccessToolBarContentProperty);

			// These subscriptions are made after the coercions above, so none of these handlers
			// runs during that setup.
			ContainerPrepared += OnItemContainerGenerator_ItemContainerPreparedForLoading;
			ContextRequested += OnContextRequested;
			Items.CollectionChanged += OnTabItem_CollectionChanged;
			SelectionChanged += OnSelectionChanged;

			// Listening on both Direct and Bubble means requests raised on the ribbon itself and
			// requests bubbling up from its descendants both reach OnRequestBringIntoView.
			AddHandler(RequestBringIntoViewEvent, OnRequestBringIntoView, RoutingStrategies.Direct | RoutingStrategies.Bubble);
		}



		// ===============================
		// Core Methods
		// ===============================

		/// <summary>
		/// Returns a keyboard navigation target to use starting from a particular element and a direction.
		/// </summary>
		/// <param name="element">The starting element.</param>
		/// <param name="direction">The direction to traverse.</param>
		/// <returns>
		/// A value tuple containing a flag indicating whether the result is custom and the desired result element.
		/// </returns>
		(bool handled, IInputElement? next) ICustomKeyboardNavigation.GetNext(IInputElement? element, NavigationDirection direction) {
			// Stays null unless the element is a Visual. In that case the result is (false, null).
			IInputElement? retValue = null;

			if (element is Visual candidate) {
				var root = (Visual)this;
				// The search does not include the candidate itself. If focus is inside a popup,
				// that popup becomes the search root, so navigation stays inside it instead of
				// moving across the whole ribbon.
				var popupRoot = candidate.FindAncestorOfType<PopupRoot>(false);
				if (popupRoot != null)
					root = popupRoot;

				retValue = KeyboardNavigationHelper.GetNext(element, direction, root);

				// Down from the tab-row toolbar goes to the groups of the selected tab, not past them to
				// what lies in line below
				if ((direction == NavigationDirection.Down) && (this.TabRowToolBar?.IsVisualAncestorOf(candidate) == true) && (SelectedTabItem is { } selectedTabItem))
					retValue = KeyboardNavigationHelper.GetNext(element, direction, selectedTabItem) ?? retValue;

				// When focus moves into the tab headers from outside of them, the selected tab item receives focus
				if (retValue is Visual nextVisual &&
					tabHeaderItemsControl.IsVisualAncestorOf(nextVisual) &&
					!tabHeaderItemsControl.IsVisualAncestorOf(candidate) &&
					SelectedTabItem != null)
						retValue = tabHeaderItemsControl?.ContainerFromItem(SelectedTabItem);
			}

			// handled is true only when a target was found. A non-Visual element, or a search
			// that finds nothing, yields (false, null) and leaves navigation to the default
			// handling.
			return (retValue != null, retValue);
		}

		/// <summary>
		/// Animates the selection transform in the <see cref="Ribbon"/>.
		/// </summary>
		private void AnimateSelectionTransform() {
			// Without an items panel, or without an ItemsPresenter parent, the method returns and
			// nothing is animated.
			var content = ItemsPanelRoot;
			var itemsPresenter = content is null
				? null
				: content.GetVisualParent<ItemsPresenter>();
			if (itemsPresenter is null) return;
#pragma warning disable 219 // Disable "variable assigned but never used" warning as the intent of the line is to invoke the setter
			var _ = itemsPresenter.RenderTransform; // Make sure RenderTransform has been allocated
#pragma warning restore 219

			// Animation runs only when it is enabled and the control is loaded. Otherwise
			// InstantDuration with no easing snaps the presenter straight to its final state.
			var animateEnter = (IsAnimationEnabled && IsLoaded);
			// The presenter moves from X -10 and opacity 0 to X 0 and opacity 1. The returned task
			// is not awaited, so the method returns before the animation finishes.
			animationRunner.RunAsync(
				itemsPresenter,
				[new Setter(TranslateTransform.XProperty, -10.0), new Setter(Visual.OpacityProperty, 0.0)],
				[new Setter(TranslateTransform.XProperty, 0.0), new Setter(Visual.OpacityProperty, 1.0)],
				animateEnter ? AnimationSettings.Instance.StandardExitDuration : AnimationSettings.Instance.InstantDuration,
				animateEnter ? AnimationSettings.Instance.StandardExitEasing : null);
		}

		/// <summary>
		/// Asks the tab header control to arrange its selection element, passing true. When there
		/// is no header control yet, the call does nothing.
		/// </summary>
		internal void AnimateTabSelectionIndicator() {
			tabHeaderItemsControl?.ArrangeSelectionElement(true);
		}
	}
}
