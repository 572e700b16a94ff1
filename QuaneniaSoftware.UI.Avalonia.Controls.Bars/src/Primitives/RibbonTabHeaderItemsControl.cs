namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

using Animation;
using Automation.Peers;
using global::Avalonia;
using global::Avalonia.Automation;
using global::Avalonia.Automation.Peers;
using global::Avalonia.Collections;
using global::Avalonia.Controls;
using global::Avalonia.Controls.Metadata;
using global::Avalonia.Controls.Presenters;
using global::Avalonia.Controls.Primitives;
using global::Avalonia.Controls.Templates;
using global::Avalonia.Data;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;
using global::Avalonia.Layout;
using global::Avalonia.LogicalTree;
using global::Avalonia.Media;
using global::Avalonia.Styling;
using global::Avalonia.Threading;
using Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

/// <summary>
/// Represents a list of headers for tabs in a <see cref="Ribbon"/> control.
/// </summary>
[ToolboxItem(false)]
[TemplatePart("PART_TabSelectionElement", typeof(Control))]
[TemplatePart("PART_MinimizedPopup", typeof(Popup))]
[TemplatePart("PART_OverflowPresenter", typeof(ScrollableOverflowPresenter))]
public class RibbonTabHeaderItemsControl : ItemsControl {
	private readonly AnimationRunner animationRunner = new AnimationRunner();
	private ScrollableOverflowPresenter? overflowPresenter;
	private static readonly Logger? logger = LoggerFactory.DefaultInstance.CreateLogger<RibbonTabHeaderItemsControl>();

	/// <summary>
	/// Identifies the <c>IsTabContentVisible</c> attached property.
	/// </summary>
	public static readonly AttachedProperty<bool> IsTabContentVisibleProperty = AvaloniaProperty.RegisterAttached<Visual, bool>(
		"IsTabContentVisible",
		typeof(RibbonTabHeaderItemsControl),
		true);

	private Control? tabSelectionElement;

	/// <summary>
	/// Identifies the <see cref="IsMinimizedPopupOpen"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsMinimizedPopupOpenProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, bool>(nameof(IsMinimizedPopupOpen));

	/// <summary>
	/// Identifies the <see cref="MinimizedPopupBackground"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> MinimizedPopupBackgroundProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, IBrush?>(nameof(MinimizedPopupBackground));

	/// <summary>
	/// Identifies the <see cref="MinimizedPopupContent"/> property.
	/// </summary>
	public static readonly StyledProperty<object?> MinimizedPopupContentProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, object?>(nameof(MinimizedPopupContent));

	/// <summary>
	/// Identifies the <see cref="MinimizedPopupCornerRadius"/> property.
	/// </summary>
	public static readonly StyledProperty<CornerRadius> MinimizedPopupCornerRadiusProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, CornerRadius>(nameof(MinimizedPopupCornerRadius));

	/// <summary>
	/// Identifies the <see cref="MinimizedPopupForeground"/> property.
	/// </summary>
	public static readonly StyledProperty<IBrush?> MinimizedPopupForegroundProperty = AvaloniaProperty.Register<RibbonTabHeaderItemsControl, IBrush?>(nameof(MinimizedPopupForeground));

	private Popup? minimizedPopup;
	private bool wasPopupOpenedWithKeyboard;

	/// <summary>
	/// Initializes the <see cref="RibbonTabHeaderItemsControl"/> class.
	/// </summary>
	static RibbonTabHeaderItemsControl() => OnStaticConstructor();

	/// <summary>
	/// Arranges the selection element below the header of the selected tab.
	/// </summary>
	/// <param name="animate"><see langword="true"/> to animate the change; otherwise, <see langword="false"/>.</param>
	internal void ArrangeSelectionElement(bool animate) {
		if (this.Presenter == null)
			return;

		// Bail if overflow presenter and tab selection element are missing
		if (this.OverflowPresenter == null)
			return;

		var tabSelectionElement = this.TabSelectionElement;
		if (tabSelectionElement == null)
			return;

		// Locate the header of the selected tab
		Ribbon? ribbon = this.TemplatedParent as Ribbon;
		RibbonTabItem? selectedTabItem = ribbon == null ? null : ribbon.SelectedTabItem;
		RibbonTabHeader? header = selectedTabItem == null ? null : this.ContainerFromItem(selectedTabItem) as RibbonTabHeader;

		// Hide the selection element when there is no selected header that is a logical child of ourselves (not a child of a contextual group)
		if ((header == null) || (!this.IsLogicalAncestorOf(header))) {
			tabSelectionElement.Opacity = 0d;
			return;
		}

		// Declare helper variables
		double selectionX = 0d;

		// The X position is measured against the items presenter, so it includes the current
		// overflow scroll offset. This is why a scroll change calls this method again.
		var transform = header.TransformToVisual(this.Presenter);
		if (transform != null)
			selectionX += transform.GetValueOrDefault().Transform(new Point()).X;

		var headerSelectionElement = header.SelectionElement;
		// The bar is lifted by the header selection element's bottom margin, so that margin
		// controls the vertical offset. With no selection element the offset is 0.
		double selectionY = headerSelectionElement == null ? 0d : -headerSelectionElement.Margin.Bottom;
		double selectionWidth = header.Bounds.Width;

		// Fit within the header border and padding unless the header is hovered
		if (!header.IsPointerOver) {
			selectionX += header.BorderThickness.Left + header.Padding.Left;
			selectionWidth = Math.Max(0d, selectionWidth - header.BorderThickness.Left - header.Padding.Left - header.Padding.Right - header.BorderThickness.Right);
		}

		tabSelectionElement.Opacity = 1d;

		// Start selection element animation (both horizontal and vertical movement)
		var renderTransform = tabSelectionElement.RenderTransform;
		// The bar animates from wherever its render transform currently places it (M31/M32 are the
		// X/Y translation), so an interrupted move resumes from mid-flight instead of snapping
		// back. If there is no render transform it starts from 0,0. The start width is the
		// element's current Width, which is NaN until the first run sets it.
		this.animationRunner.RunAsync(
			tabSelectionElement,
			new Setter[] {
				new Setter(TranslateTransform.XProperty, renderTransform != null ? renderTransform.Value.M31 : 0d),
				new Setter(TranslateTransform.YProperty, renderTransform != null ? renderTransform.Value.M32 : 0d),
				new Setter(WidthProperty, tabSelectionElement.Width),
			},
			new Setter[] {
				new Setter(TranslateTransform.XProperty, selectionX),
				new Setter(TranslateTransform.YProperty, selectionY),
				new Setter(WidthProperty, selectionWidth),
			},
			animate ? AnimationSettings.Instance.StandardMoveDuration : AnimationSettings.Instance.InstantDuration,
			animate ? AnimationSettings.Instance.StandardMoveEasing : null); // NOTE: Use no easing when jumping to a tab
	}

	/// <summary>
	/// Scrolling the overflow area moves headers under the bar, so the bar is animated to the
	/// header's new position.
	/// </summary>
	private void OnOverflowPresenterScrollOffsetChanged(object? sender, RoutedEventArgs e) => this.ArrangeSelectionElement(true);

	/// <summary>
	/// Gets the <see cref="ScrollableOverflowPresenter"/> within the visual tree.
	/// </summary>
	/// <value>
	/// A <see cref="ScrollableOverflowPresenter"/> within the visual tree.
	/// </value>
	internal ScrollableOverflowPresenter? OverflowPresenter {
		get => this.overflowPresenter;
		// The scroll handler is moved from the old presenter to the new one, so a re-applied
		// template never leaves a handler on a discarded presenter and never subscribes twice.
		private set {
			if (this.overflowPresenter == value)
				return;

			if (this.overflowPresenter != null)
				this.overflowPresenter.ScrollOffsetChanged -= this.OnOverflowPresenterScrollOffsetChanged;

			this.overflowPresenter = value;

			if (this.overflowPresenter != null)
				this.overflowPresenter.ScrollOffsetChanged += this.OnOverflowPresenterScrollOffsetChanged;
		}
	}

	private Control? TabSelectionElement {
		get => this.tabSelectionElement;
		set => this.tabSelectionElement = value;
	}

	/// <summary>
	/// Clears the specified container so that it can be reused to display another item.
	/// </summary>
	/// <param name="container">The container to clear.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		if (container is RibbonTabHeader ribbonTabHeader) {
			// Clear specific property values
			ribbonTabHeader.ClearValue(RibbonTabHeader.ContextualTabGroupProperty);
			ribbonTabHeader.ClearValue(RibbonTabHeader.IsFirstTabInContextualTabGroupProperty);
			ribbonTabHeader.ClearValue(RibbonTabHeader.IsLastTabInContextualTabGroupProperty);
			ribbonTabHeader.ClearValue(RibbonTabHeader.KeyProperty);
			ribbonTabHeader.ClearValue(RibbonTabHeader.KeyTipTextProperty);

			// Clear common property bindings
			BarsHelper.ClearCommonParentElementPropertyBindings(ribbonTabHeader,
				BarControlService.LabelProperty,
				BarControlService.TitleProperty,
				SelectingItemsControl.IsSelectedProperty,
				InputElement.IsEnabledProperty,
				Visual.IsVisibleProperty);

			// Clear property bindings
			BarsHelper.ClearCommonParentElementPropertyBindings(ribbonTabHeader, IsTabContentVisibleProperty);
			ribbonTabHeader.ClearValue(ToolTip.TipProperty);
			ribbonTabHeader.ClearValue(DataContextProperty);
			ribbonTabHeader.ClearValue(AutomationProperties.AutomationIdProperty);
		}

		// Call the base method
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates or identifies the element that is used to display the given item.
	/// </summary>
	/// <param name="item">The item.</param>
	/// <param name="index">The index.</param>
	/// <param name="recycleKey">The recycle key.</param>
	/// <returns>The element that is used to display the given item.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new RibbonTabHeader();

	/// <summary>
	/// Gets or sets whether the content for the tab is visible.
	/// </summary>
	public bool IsTabContentVisible {
		get => this.GetValue(IsTabContentVisibleProperty);
		set => this.SetValue(IsTabContentVisibleProperty, value);
	}

	/// <summary>
	/// Gets the value of the <see cref="IsTabContentVisibleProperty"/> attached property for a control.
	/// </summary>
	/// <param name="obj">The control from which the property value is read.</param>
	/// <returns>
	/// Gets the <see cref="IsTabContentVisibleProperty"/> property value.
	/// </returns>
	public static bool GetIsTabContentVisible(AvaloniaObject obj) => obj.GetValue(IsTabContentVisibleProperty);

	/// <summary>
	/// Sets the value of the <see cref="IsTabContentVisibleProperty"/> attached property to a control.
	/// </summary>
	/// <param name="obj">The control to which the attached property is written.</param>
	/// <param name="value">The <see cref="bool"/> value to set.</param>
	public static void SetIsTabContentVisible(AvaloniaObject obj, bool value) => obj.SetValue(IsTabContentVisibleProperty, value);

	/// <summary>
	/// Gets whether the item is (or is eligable to be) its own container.
	/// </summary>
	/// <param name="item">The item to check.</param>
	/// <param name="index">The index of the item.</param>
	/// <param name="recycleKey">The recycle key for the item.</param>
	/// <returns>
	/// <see langword="true"/> if the item is (or is eligible to be) its own container; otherwise, <see langword="false"/>.
	/// </returns>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
		// A RibbonTabHeader item is used as its own container. It gets no recycle key, so it never
		// goes into the recycle pool.
		if (item is RibbonTabHeader) {
			recycleKey = null;
			return false;
		}

		recycleKey = DefaultRecycleKey;
		return true;
	}

	/// <summary>
	/// Initialize the ribbon tab header items control.
	/// </summary>
	/// <param name="e">Event args.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		// Call the base method
		base.OnApplyTemplate(e);

		// Store the popup instance
		this.MinimizedPopup = e.NameScope.Get<Popup>("PART_MinimizedPopup");

		// Locate and store the overflow presenter
		this.OverflowPresenter = e.NameScope.Get<ScrollableOverflowPresenter>("PART_OverflowPresenter");

		// Locate and store the tab selection element
		this.TabSelectionElement = e.NameScope.Get<Control>("PART_TabSelectionElement");
	}

	/// <summary>
	/// Returns a class implementing <see cref="AutomationPeer"/> to expose the control to automation
	/// providers.
	/// </summary>
	/// <returns>
	/// A class implementing <see cref="AutomationPeer"/> to expose the control to automation
	/// providers.
	/// </returns>
	protected override AutomationPeer? OnCreateAutomationPeer() => new RibbonTabHeaderItemsControlAutomationPeer(this);

	/// <summary>
	/// Resets the selection element in response to the loaded event.
	/// </summary>
	/// <param name="e">An <see cref="RoutedEventArgs"/> that contains the event data.</param>
	protected override void OnLoaded(RoutedEventArgs e) {
		// Call the base method
		base.OnLoaded(e);

		// Resets the location of the selection element, but without animation
		this.ArrangeSelectionElement(false);
	}

	/// <summary>
	/// Prepares the specified container to display the specified item.
	/// </summary>
	/// <param name="container">The container that is used to display the given item.</param>
	/// <param name="item">The item to be displayed.</param>
	/// <param name="index">The position of the item in the items control.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		if (container is RibbonTabHeader ribbonTabHeader) {
			// Only RibbonTabItem items are bound. Any other item that still gets a RibbonTabHeader
			// is left unbound.
			if (item is RibbonTabItem ribbonTabItem) {
				// IMPORTANT NOTE: Bindings originate from TabContainer and NOT its header and are oneway (and this is intentional)
				ribbonTabHeader.BindToProperty(RibbonTabHeader.ContextualTabGroupProperty, ribbonTabItem, RibbonTabItem.ContextualTabGroupProperty, BindingMode.OneWay);
				ribbonTabHeader.BindToProperty(RibbonTabHeader.IsFirstTabInContextualTabGroupProperty, ribbonTabItem, RibbonTabItem.IsFirstTabInContextualTabGroupProperty, BindingMode.OneWay);
				ribbonTabHeader.BindToProperty(RibbonTabHeader.IsLastTabInContextualTabGroupProperty, ribbonTabItem, RibbonTabItem.IsLastTabInContextualTabGroupProperty, BindingMode.OneWay);
				ribbonTabHeader.BindToProperty(RibbonTabHeader.KeyProperty, ribbonTabItem, RibbonTabItem.KeyProperty, BindingMode.OneWay);
				ribbonTabHeader.BindToProperty(RibbonTabHeader.KeyTipTextProperty, ribbonTabItem, RibbonTabItem.KeyTipTextProperty, BindingMode.OneWay);

				// Bind to the common properties defined by BarControlService
				BarsHelper.BindToCommonPropertiesFromParentElement(ribbonTabHeader, ribbonTabItem, BarControlService.LabelProperty, BarControlService.TitleProperty, SelectingItemsControl.IsSelectedProperty, InputElement.IsEnabledProperty, Visual.IsVisibleProperty);
				ribbonTabHeader.BindToProperty(AutomationProperties.AutomationIdProperty, ribbonTabItem, AutomationProperties.AutomationIdProperty, BindingMode.OneWay);

				// Bind common property(ies)
				BarsHelper.BindToPropertiesFromParentElement(ribbonTabHeader, this, IsTabContentVisibleProperty);

				// Bind to the header tooltip of the tab item
				ribbonTabHeader.BindToProperty(ToolTip.TipProperty, ribbonTabItem, RibbonTabItem.HeaderToolTipProperty, BindingMode.OneWay);

				// Propagate the DataContext
				ribbonTabHeader.SetCurrentValue(DataContextProperty, item);
			}
		}

		// Notify the base class for the container preparation
		base.PrepareContainerForItemOverride(container, item, index);
	}

	/// <summary>
	/// Returns a string representation of the tabs contained in the ribbon.
	/// </summary>
	/// <returns>
	/// Returns a string representation of the tabs contained in the ribbon.
	/// </returns>
	public override string ToString() {
		return $"{this.GetType().FullName}[{this.Items.Count} tabs]";
	}

	/// <summary>
	/// Initializes static members of the <see cref="RibbonTabHeaderItemsControl"/> class.
	/// </summary>
	private static void OnStaticConstructor() {
		// Register for when the IsMinimizedPopupOpen property changes
		IsMinimizedPopupOpenProperty.Changed.AddClassHandler<RibbonTabHeaderItemsControl>((x, e) => x.OnIsMinimizedPopupOpenChanged());
	}

	/// <summary>
	/// Called when the minimized popup is opened/closed.
	/// </summary>
	private void OnIsMinimizedPopupOpenChanged() {
		using var logScope = logger?.BeginScope();

		if (this.IsMinimizedPopupOpen) {
			// The size and placement target are set before Open so the popup lays out against the
			// ribbon on its first show.
			this.UpdateMinimizedPopup();
			this.MinimizedPopup?.Open();

			// Focus the popup content once it has loaded
			Dispatcher.UIThread.InvokeAsync(this.FocusMinimizedPopupChild, DispatcherPriority.Loaded);
		}
		else {
			this.MinimizedPopup?.Close();
		}
	}

	private void FocusMinimizedPopupChild() => this.TryFocusMinimizedPopupChild();

	private InputElement? TryFocusMinimizedPopupChild() {
		var popup = this.MinimizedPopup;
		// The popup is assumed to have a Child once it exists. Only a missing popup is guarded, so
		// a popup whose Child is null would throw here.
		var focusableElement = popup == null ? null : popup.Child!.GetFirstFocusableVisualDescendant();
		if ((focusableElement != null) && (focusableElement.Focus()))
			return focusableElement;

		return null;
	}

	private Popup? MinimizedPopup {
		get => this.minimizedPopup;
		set {
			if (this.minimizedPopup != null)
				this.minimizedPopup.Closed -= this.OnMinimizedPopupClosed;
			this.minimizedPopup = value;
			if (this.minimizedPopup != null)
				this.minimizedPopup.Closed += this.OnMinimizedPopupClosed;
		}
	}

	/// <summary>
	/// A popup that closes itself, such as on a click outside of it, is no longer open.
	/// </summary>
	private void OnMinimizedPopupClosed(object? sender, EventArgs e) => this.SetCurrentValue(IsMinimizedPopupOpenProperty, false);

	private void UpdateMinimizedPopup() {
		using var logScope = logger?.BeginScope();

		var popup = this.MinimizedPopup;
		if (popup != null) {
			// Change the width of the item container so that the header height matches up correctly with the content below it
			var panel = this.Parent as Panel;
			if (panel != null) {
				Thickness margin = default;
				if (panel.TemplatedParent is Ribbon templatedParentRibbon) {
					margin = new Thickness(templatedParentRibbon.Margin.Left, 0d, templatedParentRibbon.Margin.Right, 0d);

					// Connect the ribbon instance to the popup
					popup.PlacementTarget = templatedParentRibbon;
				}

				var contentElement = popup.Child;
				if (contentElement != null)
					contentElement.Width = margin.Left + panel.Bounds.Width + margin.Right;
			}
		}
	}

	/// <summary>
	/// Gets or sets a value indicating whether the popup indicating the ribbon is minimized is open.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the popup indicating the ribbon is minimized is open; otherwise, <see langword="false"/>.
	/// </value>
	public bool IsMinimizedPopupOpen {
		get => this.GetValue(IsMinimizedPopupOpenProperty);
		set => this.SetValue(IsMinimizedPopupOpenProperty, value);
	}

	/// <summary>
	/// Gets or sets the background brush to apply to the popup indicating the ribbon is minimized.
	/// </summary>
	/// <value>
	/// The background brush to apply to the popup indicating the ribbon is minimized.
	/// </value>
	public IBrush? MinimizedPopupBackground {
		get => this.GetValue(MinimizedPopupBackgroundProperty);
		set => this.SetValue(MinimizedPopupBackgroundProperty, value);
	}

	/// <summary>
	/// Gets or sets the content of the popup indicating the ribbon is minimized.
	/// </summary>
	/// <value>
	/// The content of the popup indicating the ribbon is minimized.
	/// </value>
	public object? MinimizedPopupContent {
		get => this.GetValue(MinimizedPopupContentProperty);
		set => this.SetValue(MinimizedPopupContentProperty, value);
	}

	/// <summary>
	/// Gets or sets the corner radius to apply to the popup indicating the ribbon is minimized.
	/// </summary>
	/// <value>
	/// The corner radius to apply to the popup indicating the ribbon is minimized.
	/// </value>
	public CornerRadius MinimizedPopupCornerRadius {
		get => this.GetValue(MinimizedPopupCornerRadiusProperty);
		set => this.SetValue(MinimizedPopupCornerRadiusProperty, value);
	}

	/// <summary>
	/// Gets or sets the foreground brush to apply to the popup indicating the ribbon is minimized.
	/// </summary>
	/// <value>
	/// The foreground brush to apply to the popup indicating the ribbon is minimized.
	/// </value>
	public IBrush? MinimizedPopupForeground {
		get => this.GetValue(MinimizedPopupForegroundProperty);
		set => this.SetValue(MinimizedPopupForegroundProperty, value);
	}

	/// <summary>
	/// Gets or sets whether the popup was opened using a keyboard interaction.
	/// </summary>
	/// <value>
	/// <see langword="true"/> if the popup was opened using a keyboard interaction; otherwise, <see langword="false"/>.
	/// </value>
	internal bool WasPopupOpenedWithKeyboard {
		get => this.wasPopupOpenedWithKeyboard;
		set => this.wasPopupOpenedWithKeyboard = value;
	}
}
