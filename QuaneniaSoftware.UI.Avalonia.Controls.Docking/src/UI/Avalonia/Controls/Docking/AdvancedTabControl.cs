using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.Internal;
using QuaneniaSoftware.Logging;
using QuaneniaSoftware.Properties.Docking;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.UI.Avalonia.Themes;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking;

/// <summary>
/// Represents an advanced tab control control.
/// </summary>
[PseudoClasses(":active", ":overflowed", ":left", ":top", ":right", ":bottom")]
[TemplatePart("PART_ButtonsPanel", typeof(Panel))]
[TemplatePart("PART_HeaderPresenter", typeof(ScrollableOverflowPresenter))]
[TemplatePart("PART_MenuButton", typeof(Button))]
[TemplatePart("PART_NewTabButton", typeof(NewTabButton))]
[TemplatePart("PART_SelectedContentPresenter", typeof(ContentPresenter))]
[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
public class AdvancedTabControl : TabControl
{
    #region Static Fields

    static readonly Logger ThisLogger = LoggerFactory.DefaultInstance.CreateLogger<AdvancedTabControl>();

    #endregion

    private readonly FadeAnimator embeddedTabButtonResources = new FadeAnimator();
    #region Private Fields

    private bool areScrollButtonsVisible;
    private AdvancedTabControl.AdvancedTabControlTemplateSettings? templateSettings;
    private ScrollableOverflowPresenter? tabHeaderPresenter;
    private Button? menuButton;
    private DelegateCommand<object>? requestNewTabCommand;
    private DelegateCommand<object>? selectItemCommand;
    private QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AdvancedTabPanel? tabPanel;
    private TabDragTracker? tabDragController;
    private Panel? buttonsPanel;
    private NewTabButton? newTabButton;

    #endregion

    #region Public Static Events

    /// <summary>
    /// Occurs when the advanced tab control's menu is opening.
    /// </summary>
    /// <remarks>
    /// You can assign a different <see cref="AdvancedTabControlMenuEventArgs.Menu">Menu</see> or set it to null to prevent a menu from being displayed.
    /// </remarks>
    public event EventHandler<AdvancedTabControlMenuEventArgs>? MenuOpening;

    private void OnMenuOpening(AdvancedTabControlMenuEventArgs e)
    {
        var eh = this.MenuOpening;
        if (eh == null)
            return;
        eh(this, e);
    }

    #endregion

    #region NewTabRequested Event

    /// <summary>
    /// Occurs when a new tab is requested.
    /// </summary>
    public event EventHandler? NewTabRequested;

    private void OnNewTabRequested()
    {
        this.NewTabRequested?.Invoke(this, EventArgs.Empty);
    }

    #endregion

    #region TabClosing Event

    /// <summary>
    /// Occurs when a tab item is closing.
    /// </summary>
    public event EventHandler<AdvancedTabItemEventArgs>? TabClosing;

    internal bool RaiseTabClosing(AdvancedTabItem tabItem)
    {
        // Returns false when nobody listens. Otherwise it returns whatever Cancel the handlers
        // leave.
        EventHandler<AdvancedTabItemEventArgs>? eh = this.TabClosing;
        if (eh == null)
            return false;
        AdvancedTabItemEventArgs e = new AdvancedTabItemEventArgs()
        {
            TabItem = tabItem,
        };
        eh.Invoke(this, e);
        return e.Cancel;
    }

    #endregion

    #region TabDragRequested Event

    internal event EventHandler<PointerDragEventArgs>? TabDragRequested;

    private PointerDragEventArgs? OnTabDragRequested(
      PointerPressedEventArgs sourcePointerPressedEventArgs,
      AdvancedTabItem tabItem,
      Vector offset,
      PixelPoint? startPosition)
    {
        // Returns null when nobody subscribes, and UpdateDrag then keeps reordering locally.
        EventHandler<PointerDragEventArgs>? tabDragRequested = this.TabDragRequested;
        if (tabDragRequested == null)
            return null;
        PointerDragEventArgs dragEventArgs = new PointerDragEventArgs()
        {
            DragOffset = offset,
            Anchor = startPosition,
            PointerPressed = sourcePointerPressedEventArgs,
            TabItem = tabItem,
        };
        tabDragRequested(this, dragEventArgs);
        return dragEventArgs;
    }

    #endregion

    #region TabDragReordered Event

    /// <summary>
    /// Occurs when a tab item was drag reordered.
    /// </summary>
    public event EventHandler<AdvancedTabItemEventArgs>? TabDragReordered;

    private void OnTabDragReordered(AdvancedTabItem tabItem)
    {
        EventHandler<AdvancedTabItemEventArgs>? eh = this.TabDragReordered;
        if (eh == null)
            return;
        eh(this, new AdvancedTabItemEventArgs()
        {
            TabItem = tabItem,
        });
    }

    #endregion

    #region Private Properties

    internal TabDragTracker? TabDragController => this.tabDragController;

    private ContentPresenter? TabControlContentPresenter { get; set; }

    internal AdvancedTabItem? SelectedTab
    {
        get => this.SelectedItem is object selectedItem ? this.ContainerFromItem(selectedItem) as AdvancedTabItem : (AdvancedTabItem?)null;
    }

    private ScrollableOverflowPresenter? HeaderPresenter
    {
        get => this.tabHeaderPresenter;
        set
        {
            if (this.tabHeaderPresenter == value)
                return;
            // The old binding is cleared before rebinding, so IsOverflowed never reflects a
            // presenter that has been detached.
            this.ClearValue<bool>(AdvancedTabControl.IsOverflowedProperty);
            if (this.tabHeaderPresenter != null)
                this.tabHeaderPresenter.ScrollOffsetChanged -= new EventHandler<RoutedEventArgs>(this.Presenter_ScrollOffsetChanged);
            this.tabHeaderPresenter = value;
            if (this.tabHeaderPresenter == null)
                return;
            this.BindToProperty(AdvancedTabControl.IsOverflowedProperty, this.tabHeaderPresenter, ScrollableOverflowPresenter.IsOverflowedProperty, BindingMode.OneWay);
            this.tabHeaderPresenter.ScrollOffsetChanged += new EventHandler<RoutedEventArgs>(this.Presenter_ScrollOffsetChanged);
        }
    }

    private Button? MenuButton
    {
        get => this.menuButton;
        set
        {
            // The handler is detached from the old flyout before the button is replaced, so a
            // discarded template does not keep calling back.
            if (this.menuButton?.Flyout is MenuFlyout oldMenuFlyout)
                oldMenuFlyout.Opening -= new EventHandler(this.MenuButton_FlyoutOpening);
            this.menuButton = value;
            if (this.menuButton == null)
                return;
            // The flyout starts with one placeholder item. Its real contents are rebuilt each time
            // it opens.
            MenuFlyout menuFlyout = MenuFactory.Current.CreateMenuFlyout(new MenuFactoryCreateMenuFlyoutOptions()
            {
                MenuItems = (IEnumerable<Control>)new SetterCollection<Control>(
                    MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions() { Name = "TEMPORARY" }))
            });
            menuFlyout.Opening += new EventHandler(this.MenuButton_FlyoutOpening);
            this.menuButton.Flyout = menuFlyout;
        }
    }

    #endregion

    #region Public Properties

    #region ActivateNextTabKeyGesture

    /// <summary>
    /// Identifies the ActivateNextKeyGesture property.
    /// </summary>
    public static readonly StyledProperty<KeyGesture?> ActivateNextTabKeyGestureProperty =
        AvaloniaProperty.Register<AdvancedTabControl, KeyGesture?>
        (nameof(ActivateNextTabKeyGesture),
        AdvancedTabControl.CreateNextTabKeyGesture());

    internal static KeyGesture? CreateNextTabKeyGesture()
    {
        // In a browser host the defaults use Ctrl+Alt+PageDown and Ctrl+Alt+PageUp instead of
        // Ctrl+Tab.
        return !OperatingSystem.IsBrowser()
            ? new KeyGesture(Key.Tab, KeyModifiers.Control)
            : new KeyGesture(Key.PageDown, KeyModifiers.Control | KeyModifiers.Alt);
    }

    /// <summary>
    /// Gets or sets a <see cref="KeyGesture"/> used when determining if the user is activating the next tab item.
    /// </summary>
    /// <value>
    /// A <see cref="KeyGesture"/> used when determining if the user is activating the next tab item; or <c>null</c> if tabs should not be selected using a keyboard shortcut.  The default
    /// value is "Ctrl+Tab" on desktop platforms and "Ctrl+Alt+PageDown" on the web.
    /// </value>
    public KeyGesture? ActivateNextTabKeyGesture
    {
        get => this.GetValue<KeyGesture?>(AdvancedTabControl.ActivateNextTabKeyGestureProperty);
        set => this.SetValue<KeyGesture?>(AdvancedTabControl.ActivateNextTabKeyGestureProperty, value);
    }

    #endregion

    #region ActivateNormalTabKeyModifiers

    /// <summary>
    /// Identifies the ActivateNormalTabKeyModifiers property.
    /// </summary>
    public static readonly StyledProperty<KeyModifiers> ActivateNormalTabKeyModifiersProperty =
        AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
            nameof(ActivateNormalTabKeyModifiers),
            KeyModifiers.Control);

    /// <summary>
    /// Gets or sets the key modifiers that can be used when activating a normal tab item.
    /// </summary>
    /// <value>
    /// The key modifiers that can be used when activating a normal tab item.  Default is <see cref="KeyModifiers.Control"/>.
    /// </value>
    public KeyModifiers ActivateNormalTabKeyModifiers
    {
        get => this.GetValue<KeyModifiers>(AdvancedTabControl.ActivateNormalTabKeyModifiersProperty);
        set => this.SetValue<KeyModifiers>(AdvancedTabControl.ActivateNormalTabKeyModifiersProperty, value);
    }

    #endregion

    #region ActivatePinnedTabKeyModifiers

    /// <summary>
    /// Identifies the ActivatePinnedTabKeyModifiers property.
    /// </summary>
    public static readonly StyledProperty<KeyModifiers> ActivatePinnedTabKeyModifiersProperty =
        AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
            nameof(ActivatePinnedTabKeyModifiers),
            KeyModifiers.Control | KeyModifiers.Alt);

    /// <summary>
    /// Gets or sets the key modifiers that can be used when activating a pinned tab item.
    /// </summary>
    /// <value>
    /// The key modifiers that can be used when activating a pinned tab item.  Default is <see cref="KeyModifiers.Control"/> + <see cref="KeyModifiers.Alt"/>.
    /// </value>
    public KeyModifiers ActivatePinnedTabKeyModifiers
    {
        get => this.GetValue<KeyModifiers>(AdvancedTabControl.ActivatePinnedTabKeyModifiersProperty);
        set => this.SetValue<KeyModifiers>(AdvancedTabControl.ActivatePinnedTabKeyModifiersProperty, value);
    }

    #endregion

    #region ActivatePreviewTabKeyModifiers

    /// <summary>
    /// Identifies the ActivatePreviewTabKeyModifiers property.
    /// </summary>
    public static readonly StyledProperty<KeyModifiers> ActivatePreviewTabKeyModifiersProperty =
        AvaloniaProperty.Register<AdvancedTabControl, KeyModifiers>(
            nameof(ActivatePreviewTabKeyModifiers),
            KeyModifiers.Control | KeyModifiers.Shift);

    /// <summary>
    /// Gets or sets the key modifiers that can be used when activating a preview tab item.
    /// </summary>
    /// <value>
    /// The key modifiers that can be used when activating a preview tab item.  Default is <see cref="KeyModifiers.Control"/> + <see cref="KeyModifiers.Shift"/>.
    /// </value>
    public KeyModifiers ActivatePreviewTabKeyModifiers
    {
        get => this.GetValue<KeyModifiers>(AdvancedTabControl.ActivatePreviewTabKeyModifiersProperty);
        set => this.SetValue<KeyModifiers>(AdvancedTabControl.ActivatePreviewTabKeyModifiersProperty, value);
    }

    #endregion

    #region ActivatePreviousTabKeyGesture

    /// <summary>
    /// Identifies the ActivatePreviousTabKeyGesture property.
    /// </summary>
    public static readonly StyledProperty<KeyGesture?> ActivatePreviousTabKeyGestureProperty =
        AvaloniaProperty.Register<AdvancedTabControl, KeyGesture?>
        (nameof(ActivatePreviousTabKeyGesture),
        AdvancedTabControl.CreatePreviousTabKeyGesture());

    internal static KeyGesture? CreatePreviousTabKeyGesture()
    {
        return !OperatingSystem.IsBrowser()
            ? new KeyGesture(Key.Tab, KeyModifiers.Control | KeyModifiers.Shift)
            : new KeyGesture(Key.PageUp, KeyModifiers.Control | KeyModifiers.Alt);
    }

    /// <summary>
    /// Gets or sets a <see cref="KeyGesture"/> used when determining if the user is activating the previous tab item.
    /// </summary>
    /// <value>
    /// A <see cref="KeyGesture"/> used when determining if the user is activating the previous tab item; or <c>null</c> if tabs should not be selected using a keyboard shortcut.  The default value
    /// is "Ctrl+Shift+Tab" on desktop platforms and "Ctrl+Alt+PageUp" on the web.
    /// </value>
    public KeyGesture? ActivatePreviousTabKeyGesture
    {
        get => this.GetValue<KeyGesture?>(AdvancedTabControl.ActivatePreviousTabKeyGestureProperty);
        set => this.SetValue<KeyGesture?>(AdvancedTabControl.ActivatePreviousTabKeyGestureProperty, value);
    }

    #endregion

    #region AreScrollButtonsVisible

    /// <summary>
    /// Identifies the AreScrollButtonsVisible property.
    /// </summary>
    public static readonly DirectProperty<AdvancedTabControl, bool> AreScrollButtonsVisibleProperty =
        AvaloniaProperty.RegisterDirect<AdvancedTabControl, bool>(
            nameof(AreScrollButtonsVisible),
            (Func<AdvancedTabControl, bool>)(o => o.AreScrollButtonsVisible));

    /// <summary>
    /// Gets a value indicating whether scroll buttons should be visible.
    /// </summary>
    /// <value>
    /// <c>true</c> if scroll buttons should be visible; otherwise, <c>false</c>.
    /// </value>
    public bool AreScrollButtonsVisible
    {
        get => this.areScrollButtonsVisible;
        private set => this.SetAndRaise<bool>(AdvancedTabControl.AreScrollButtonsVisibleProperty, ref this.areScrollButtonsVisible, value);
    }

    #endregion

    #region AreTabEmbeddedButtonsAlwaysVisible

    /// <summary>
    /// Identifies the AreTabEmbeddedButtonsAlwaysVisible property.
    /// </summary>
    public static readonly StyledProperty<bool> AreTabEmbeddedButtonsAlwaysVisibleProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(AreTabEmbeddedButtonsAlwaysVisible));

    /// <summary>
    /// Gets or sets a value indicating whether embedded buttons should always be visible within the tab.
    /// </summary>
    /// <value>
    /// <c>true</c> if embedded tab buttons should always be visible; otherwise, <c>false</c>.
    /// </value>
    public bool AreTabEmbeddedButtonsAlwaysVisible
    {
        get => this.GetValue<bool>(AdvancedTabControl.AreTabEmbeddedButtonsAlwaysVisibleProperty);
        set => this.SetValue<bool>(AdvancedTabControl.AreTabEmbeddedButtonsAlwaysVisibleProperty, value);
    }

    #endregion

    #region CanTabsCloseOnMiddleClick

    /// <summary>
    /// Identifies the CanTabsCloseOnMiddleClick property.
    /// </summary>
    public static readonly StyledProperty<bool> CanTabsCloseOnMiddleClickProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(CanTabsCloseOnMiddleClick));

    /// <summary>
    /// Gets or sets a value indicating whether tabs can be closed on a middle click event.
    /// </summary>
    /// <value>
    /// <c>true</c> if tabs can be closed on a middle click event; otherwise, <c>false</c>.
    /// </value>
    public bool CanTabsCloseOnMiddleClick
    {
        get => this.GetValue<bool>(AdvancedTabControl.CanTabsCloseOnMiddleClickProperty);
        set => this.SetValue<bool>(AdvancedTabControl.CanTabsCloseOnMiddleClickProperty, value);
    }

    #endregion

    #region CanTabsDrag

    /// <summary>
    /// Identifies the CanTabsDrag property.
    /// </summary>
    public static readonly StyledProperty<bool> CanTabsDragProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(CanTabsDrag));

    /// <summary>
    /// Gets or sets a value indicating whether tab items can be dragged with the mouse.
    /// </summary>
    /// <value>
    /// <c>true</c> if tab items can be dragged with the mouse; otherwise, <c>false</c>.
    /// </value>
    public bool CanTabsDrag
    {
        get => this.GetValue<bool>(AdvancedTabControl.CanTabsDragProperty);
        set => this.SetValue<bool>(AdvancedTabControl.CanTabsDragProperty, value);
    }

    #endregion

    #region CanTabsHighlightOnPointerOverWhenInactive

    /// <summary>
    /// Identifies the CanTabsHighlightOnPointerOverWhenInactive property.
    /// </summary>
    public static readonly StyledProperty<bool> CanTabsHighlightOnPointerOverWhenInactiveProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(CanTabsHighlightOnPointerOverWhenInactive));

    /// <summary>
    /// Gets or sets a value indicating whether tabs can highlight on a pointer over event when the <see cref="AdvancedTabControl"/> is inactive.
    /// </summary>
    /// <value>
    /// <c>true</c> if tabs can highlight on a pointer over event when the <see cref="AdvancedTabControl"/> is inactive; otherwise, <c>false</c>.
    /// </value>
    public bool CanTabsHighlightOnPointerOverWhenInactive
    {
        get => this.GetValue<bool>(AdvancedTabControl.CanTabsHighlightOnPointerOverWhenInactiveProperty);
        set => this.SetValue<bool>(AdvancedTabControl.CanTabsHighlightOnPointerOverWhenInactiveProperty, value);
    }

    #endregion

    #region CanTabsPin

    /// <summary>
    /// Identifies the CanTabsPin property.
    /// </summary>
    public static readonly StyledProperty<bool> CanTabsPinProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(nameof(CanTabsPin));

    /// <summary>
    /// Gets or sets a value indicating whether tab items can be pinned.
    /// </summary>
    /// <value>
    /// <c>true</c> if tab items can be pinned; otherwise, <c>false</c>.
    /// </value>
    public bool CanTabsPin
    {
        get => this.GetValue<bool>(AdvancedTabControl.CanTabsPinProperty);
        set => this.SetValue<bool>(AdvancedTabControl.CanTabsPinProperty, value);
    }

    #endregion

    #region CanTabsPromote

    /// <summary>
    /// Identifies the CanTabsPromote property.
    /// </summary>
    public static readonly StyledProperty<bool> CanTabsPromoteProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(CanTabsPromote),
            true);

    /// <summary>
    /// Gets or sets a value indicating whether tab items can be promoted via a double-click.
    /// </summary>
    /// <value>
    /// <c>true</c> if tab items can be promoted via a double-click; otherwise, <c>false</c>.
    /// </value>
    public bool CanTabsPromote
    {
        get => this.GetValue<bool>(AdvancedTabControl.CanTabsPromoteProperty);
        set => this.SetValue<bool>(AdvancedTabControl.CanTabsPromoteProperty, value);
    }

    #endregion

    #region TabFarSlantExtent

    /// <summary>
    /// Identifies the TabFarSlantExtent property.
    /// </summary>
    public static readonly StyledProperty<double> TabFarSlantExtentProperty =
        AvaloniaProperty.Register<AdvancedTabControl, double>(
            nameof(TabFarSlantExtent),
            0);

    /// <summary>
    /// Gets or sets the slant extent of the far end of the tab.
    /// </summary>
    /// <value>
    /// The slant extent of the far end of the tab.  Default is 0.
    /// </value>
    /// <remarks>
    /// A value of 0 for the near and far slant extent properties produces a rectangular tab with no angle.  A value of 8 for both properties produces a parallelogram for the tab (a slanted
    /// rectangle).
    /// </remarks>
    public double TabFarSlantExtent
    {
        get => this.GetValue<double>(AdvancedTabControl.TabFarSlantExtentProperty);
        set => this.SetValue<double>(AdvancedTabControl.TabFarSlantExtentProperty, value);
    }

    #endregion

    #region TabNearSlantExtent

    /// <summary>
    /// Identifies the TabNearSlantExtent property.
    /// </summary>
    public static readonly StyledProperty<double> TabNearSlantExtentProperty =
        AvaloniaProperty.Register<AdvancedTabControl, double>(
            nameof(TabNearSlantExtent),
            0);

    /// <summary>
    /// Gets or sets the slant extent of the near end of the tab.
    /// </summary>
    /// <value>
    /// The slant extent of the near end of the tab.  Default is 0.
    /// </value>
    /// <remarks>
    /// A value of 0 for the near and far slant extent properties produces a rectangular tab with no angle.  A value of 8 for both properties produces a parallelogram for the tab (a slanted
    /// rectangle).
    /// </remarks>
    public double TabNearSlantExtent
    {
        get => this.GetValue<double>(AdvancedTabControl.TabNearSlantExtentProperty);
        set => this.SetValue<double>(AdvancedTabControl.TabNearSlantExtentProperty, value);
    }

    #endregion

    #region TabOverflowBehavior

    /// <summary>
    /// Identifies the TabOverflowBehavior property.
    /// </summary>
    public static readonly StyledProperty<TabOverflowBehavior> TabOverflowBehaviorProperty =
        AvaloniaProperty.Register<AdvancedTabControl, TabOverflowBehavior>(
            nameof(TabOverflowBehavior),
            TabOverflowBehavior.Shrink);

    /// <summary>
    /// Gets or sets the behavior to use when there is more tab header content than the available space.
    /// </summary>
    /// <value>
    /// The behavior to use when there is more tab header content than the available space.  Default is <see cref="TabOverflowBehavior.Shrink"/>.
    /// </value>
    public TabOverflowBehavior TabOverflowBehavior
    {
        get => this.GetValue<TabOverflowBehavior>(AdvancedTabControl.TabOverflowBehaviorProperty);
        set => this.SetValue<TabOverflowBehavior>(AdvancedTabControl.TabOverflowBehaviorProperty, value);
    }

    #endregion

    #region TabPadding

    /// <summary>
    /// Identifies the TabPadding property.
    /// </summary>
    public static readonly StyledProperty<Thickness> TabPaddingProperty =
        AvaloniaProperty.Register<AdvancedTabControl, Thickness>(
            nameof(TabPadding),
            new Thickness(5.0, 2.0, 5.0, 2.0));

    /// <summary>
    /// Gets or sets the padding applied for each tab item.
    /// </summary>
    /// <value>
    /// The padding applied for each tab item.  Default is <c>5,2,5,2</c>.
    /// </value>
    public Thickness TabPadding
    {
        get => this.GetValue<Thickness>(AdvancedTabControl.TabPaddingProperty);
        set => this.SetValue<Thickness>(AdvancedTabControl.TabPaddingProperty, value);
    }

    #endregion

    #region TabSpacing

    /// <summary>
    /// Identifies the TabSpacing property.
    /// </summary>
    public static readonly StyledProperty<double> TabSpacingProperty =
        AvaloniaProperty.Register<AdvancedTabControl, double>(
            nameof(TabSpacing));

    /// <summary>
    /// Gets or sets the spacing between each tab.
    /// </summary>
    /// <value>The the spacing between each tab.  The default is 0.</value>
    public double TabSpacing
    {
        get => this.GetValue<double>(AdvancedTabControl.TabSpacingProperty);
        set => this.SetValue<double>(AdvancedTabControl.TabSpacingProperty, value);
    }

    #endregion

    #region ButtonsPanel (internal)

    #region ButtonsPanel Property

    internal Panel? ButtonsPanel
    {
        get => this.buttonsPanel;
        private set => this.buttonsPanel = value;
    }

    #endregion

    #endregion

    #region CanTabsSelectOnDragOver

    /// <summary>
    /// Identifies the CanTabsSelectOnDragOver StyledProperty.
    /// </summary>
    public static readonly StyledProperty<bool> CanTabsSelectOnDragOverProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(CanTabsSelectOnDragOver),
            true);

    /// <summary>
    /// Gets or sets a value indicating whether tabs can be selected while dragging tab items.
    /// </summary>
    /// <value>
    /// <c>true</c> if tabs can be selected while dragging tab items; otherwise, <c>false</c>.
    /// </value>
    public bool CanTabsSelectOnDragOver
    {
        get => this.GetValue<bool>(AdvancedTabControl.CanTabsSelectOnDragOverProperty);
        set => this.SetValue<bool>(AdvancedTabControl.CanTabsSelectOnDragOverProperty, value);
    }

    #endregion
    #region EmbeddedButtonTheme

    /// <summary>
    /// Identifies the EmbeddedButtonTheme StyledProperty.
    /// </summary>
    public static readonly StyledProperty<ControlTheme?> EmbeddedButtonThemeProperty =
        AvaloniaProperty.Register<AdvancedTabControl, ControlTheme?>(
            nameof(EmbeddedButtonTheme));

    /// <summary>
    /// Gets or sets the <see cref="ControlTheme"/> for the embedded buttons within tab items.
    /// </summary>
    /// <value>The <see cref="ControlTheme"/> for the embedded buttons within tab items.</value>
    public ControlTheme? EmbeddedButtonTheme
    {
        get => this.GetValue<ControlTheme?>(AdvancedTabControl.EmbeddedButtonThemeProperty);
        set => this.SetValue<ControlTheme?>(AdvancedTabControl.EmbeddedButtonThemeProperty, value);
    }

    #endregion

    #region HasNewTabButton

    /// <summary>
    /// Identifies the HasNewTabButton StyledProperty.
    /// </summary>
    public static readonly StyledProperty<bool> HasNewTabButtonProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(HasNewTabButton));

    /// <summary>
    /// Gets or sets a value indicating whether a new tab button should be displayed.
    /// </summary>
    /// <value><c>true</c> if a new tab button should be displayed; otherwise, <c>false</c>.</value>
    public bool HasNewTabButton
    {
        get => this.GetValue<bool>(AdvancedTabControl.HasNewTabButtonProperty);
        set => this.SetValue<bool>(AdvancedTabControl.HasNewTabButtonProperty, value);
    }

    #endregion
    #region HasTabCloseButtons

    /// <summary>
    /// Identifies the HasTabCloseButtons property.
    /// </summary>
    public static readonly StyledProperty<bool> HasTabCloseButtonsProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(HasTabCloseButtons));

    /// <summary>
    /// Gets or sets a value indicating whether the tabs have a close button.
    /// </summary>
    /// <value><c>true</c> if the tabs have a close button; otherwise, <c>false</c>.</value>
    public bool HasTabCloseButtons
    {
        get => this.GetValue<bool>(AdvancedTabControl.HasTabCloseButtonsProperty);
        set => this.SetValue<bool>(AdvancedTabControl.HasTabCloseButtonsProperty, value);
    }

    #endregion

    #region HasTabIcons

    /// <summary>
    /// Identifies the HasTabIcons property.
    /// </summary>
    public static readonly StyledProperty<bool> HasTabIconsProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(HasTabIcons));

    /// <summary>
    /// Gets or sets a value indicating whether the tabs have icons.
    /// </summary>
    /// <value><c>true</c> if the tabs have icons; otherwise, <c>false</c>.</value>
    public bool HasTabIcons
    {
        get => this.GetValue<bool>(AdvancedTabControl.HasTabIconsProperty);
        set => this.SetValue<bool>(AdvancedTabControl.HasTabIconsProperty, value);
    }

    #endregion
    #region HeaderBackground

    /// <summary>
    /// Identifies the HeaderBackground AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<IBrush?> HeaderBackgroundProperty =
        AvaloniaProperty.Register<AdvancedTabControl, IBrush?>(
            nameof(HeaderBackground));

    /// <summary>
    /// Gets or sets the <see cref="IBrush"/> used to paint the tab header background.
    /// </summary>
    /// <value>The <see cref="IBrush"/> used to paint the tab header background.</value>
    public IBrush? HeaderBackground
    {
        get => this.GetValue<IBrush?>(AdvancedTabControl.HeaderBackgroundProperty);
        set => this.SetValue<IBrush?>(AdvancedTabControl.HeaderBackgroundProperty, value);
    }

    #endregion

    #region HighlightBrush

    /// <summary>
    /// Identifies the HighlightBrush AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<IBrush?> HighlightBrushProperty =
        AvaloniaProperty.Register<AdvancedTabControl, IBrush?>(
            nameof(HighlightBrush),
            coerce: new Func<AvaloniaObject, IBrush?, IBrush?>(AdvancedTabControl.CoerceHighlightBrush));

    private static IBrush? CoerceHighlightBrush(AvaloniaObject obj, IBrush? value)
    {
        if (value != null)
            return value;
        AdvancedTabControl? advancedTabControl = obj as AdvancedTabControl;
        object? selectedItem = advancedTabControl?.SelectedItem;
        if (selectedItem == null)
            return value;
        // The selected item may be the container itself or a data item that needs a container
        // lookup.
        AdvancedTabItem? advancedTabItem = selectedItem as AdvancedTabItem ?? advancedTabControl!.ContainerFromItem(selectedItem) as AdvancedTabItem;
        // With no explicit brush set, the highlight takes the end color of the selected tab's
        // effective border brush. It stays null when nothing is selected.
        return advancedTabItem == null ? value : BrushTinter.GetEndColorBrush(advancedTabItem.EffectiveBorderBrush);
    }

    /// <summary>
    /// Gets or sets the <see cref="IBrush"/> used to paint the tab article highlight.
    /// </summary>
    /// <value>
    /// The <see cref="IBrush"/> used to paint the tab article highlight which defaults to the <see cref="AdvancedTabItem.BorderBrush"/> value for the currently selected tab.
    /// </value>
    public IBrush? HighlightBrush
    {
        get => this.GetValue<IBrush?>(AdvancedTabControl.HighlightBrushProperty);
        set => this.SetValue<IBrush?>(AdvancedTabControl.HighlightBrushProperty, value);
    }

    #endregion

    #region HighlightThickness

    /// <summary>
    /// Identifies the HighlightThickness AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<Thickness> HighlightThicknessProperty =
        AvaloniaProperty.Register<AdvancedTabControl, Thickness>(
            nameof(HighlightThickness));

    /// <summary>
    /// Gets or sets the <see cref="Thickness"/> used to control the tab article highlight as it's painted into the interior of the tab control.
    /// </summary>
    /// <value>
    /// The <see cref="T:Avalonia.Thickness" /> used to control the tab article highlight as it's painted into the interior of the tab control.
    /// The provided thickness is applied with the tab strip placement behavior in mind.
    /// Therefore, when using <see cref="F:Avalonia.Controls.Dock.Top" />, for example, only the bottom size of the thickness is utilized.
    /// </value>
    public Thickness HighlightThickness
    {
        get => this.GetValue<Thickness>(AdvancedTabControl.HighlightThicknessProperty);
        set => this.SetValue<Thickness>(AdvancedTabControl.HighlightThicknessProperty, value);
    }

    #endregion
    #region IsActive

    /// <summary>
    /// Identifies the IsActive property
    /// </summary>
    public static readonly StyledProperty<bool> IsActiveProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsActive));

    /// <summary>
    /// Gets or sets a value indicating whether the containing control is active.
    /// </summary>
    /// <value><c>true</c> if this instance is active; otherwise, <c>false</c>.</value>
    public bool IsActive
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsActiveProperty);
        set => this.SetValue<bool>(AdvancedTabControl.IsActiveProperty, value);
    }

    #endregion

    #region IsAnimationEnabled

    /// <summary>
    /// Identifies the <see cref="IsAnimationEnabled"/> styled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsAnimationEnabledProperty =
      ThemeProperties.IsAnimationEnabledProperty.AddOwner<AdvancedTabControl>();

    /// <summary>
    /// Gets or sets a value indicating whether load animations are enabled.
    /// </summary>
    /// <value><c>true</c> if load animations are enabled; otherwise, <c>false</c>.</value>
    public bool IsAnimationEnabled
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsAnimationEnabledProperty);
        set => this.SetValue<bool>(AdvancedTabControl.IsAnimationEnabledProperty, value);
    }

    #endregion

    #region IsMenuButtonVisible

    /// <summary>
    /// Identifies the IsMenuButtonVisible property
    /// </summary>
    public static readonly StyledProperty<bool> IsMenuButtonVisibleProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsMenuButtonVisible));

    /// <summary>
    /// Gets a value indicating whether the menu button should be visible.
    /// </summary>
    /// <value><c>true</c> if the menu button should be visible; otherwise, <c>false</c>.</value>
    public bool IsMenuButtonVisible
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsMenuButtonVisibleProperty);
        private set => this.SetValue<bool>(AdvancedTabControl.IsMenuButtonVisibleProperty, value);
    }

    #endregion

    #region IsOverflowed

    /// <summary>
    /// Identifies the IsOverflowed property.
    /// </summary>
    public static readonly StyledProperty<bool> IsOverflowedProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsOverflowed));

    /// <summary>
    /// Gets a value indicating whether the tab headers are overflowing.
    /// </summary>
    /// <value><c>true</c> if tab headers are overflowing; otherwise, <c>false</c>.</value>
    public bool IsOverflowed
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsOverflowedProperty);
        private set => this.SetValue<bool>(AdvancedTabControl.IsOverflowedProperty, value);
    }

    #endregion

    #region IsTabContentHorizontal

    /// <summary>
    /// Identifies the IsTabContentHorizontal property.
    /// </summary>
    public static readonly StyledProperty<bool> IsTabContentHorizontalProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsTabContentHorizontal),
            true);

    /// <summary>
    /// Gets or sets a value indicating whether the content in each tab is horizontal or rotated vertically.
    /// </summary>
    /// <value><c>true</c> if the tab content is horizontal; otherwise, <c>false</c>.</value>
    public bool IsTabContentHorizontal
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsTabContentHorizontalProperty);
        set => this.SetValue<bool>(AdvancedTabControl.IsTabContentHorizontalProperty, value);
    }

    #endregion

    #region IsTabKeyboardAccessEnabled

    /// <summary>
    /// Identifies the IsTabKeyboardAccessEnabled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsTabKeyboardAccessEnabledProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsTabKeyboardAccessEnabled),
            true);

    /// <summary>
    /// Gets or sets a value indicating whether tabs can be selected with the keyboard via the number keys combined with
    /// <see cref="AdvancedTabControl.ActivateNormalTabKeyModifiers"/>, <see cref="AdvancedTabControl.ActivatePinnedTabKeyModifiers"/> or <see cref="AdvancedTabControl.ActivatePreviewTabKeyModifiers"/>.
    /// </summary>
    /// <value><c>true</c> if tabs can be selected with the keyboard; otherwise, <c>false</c>.</value>
    public bool IsTabKeyboardAccessEnabled
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsTabKeyboardAccessEnabledProperty);
        set => this.SetValue<bool>(AdvancedTabControl.IsTabKeyboardAccessEnabledProperty, value);
    }

    #endregion

    #region IsTabKeyboardSwitchingEnabled

    /// <summary>
    /// Identifies the IsTabKeyboardSwitchingEnabled property.
    /// </summary>
    public static readonly StyledProperty<bool> IsTabKeyboardSwitchingEnabledProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsTabKeyboardSwitchingEnabled),
            true);

    /// <summary>
    /// Gets or sets a value indicating whether the tabs in the tab panel respond to keyboard input to cycle between tab items.
    /// </summary>
    /// <value>
    /// <c>true</c> if the tabs in the tab panel respond to keyboard input to cycle between tab items; otherwise, <c>false</c>.
    /// </value>
    public bool IsTabKeyboardSwitchingEnabled
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsTabKeyboardSwitchingEnabledProperty);
        set => this.SetValue<bool>(AdvancedTabControl.IsTabKeyboardSwitchingEnabledProperty, value);
    }

    #endregion

    #region IsTabStripVisible

    /// <summary>
    /// Identifies the IsTabStripVisible property.
    /// </summary>
    public static readonly StyledProperty<bool> IsTabStripVisibleProperty =
        AvaloniaProperty.Register<AdvancedTabControl, bool>(
            nameof(IsTabStripVisible),
            true);

    /// <summary>
    /// Gets or sets a value indicating whether the tab strip is visible.
    /// </summary>
    /// <value><c>true</c> if the tab strip is visible; otherwise, <c>false</c>.</value>
    public bool IsTabStripVisible
    {
        get => this.GetValue<bool>(AdvancedTabControl.IsTabStripVisibleProperty);
        set => this.SetValue<bool>(AdvancedTabControl.IsTabStripVisibleProperty, value);
    }

    #endregion
    #region MaxTabExtent

    /// <summary>
    /// Identifies the MaxTabExtent property.
    /// </summary>
    public static readonly StyledProperty<double> MaxTabExtentProperty =
        AvaloniaProperty.Register<AdvancedTabControl, double>(
            nameof(MaxTabExtent),
            260.0);

    /// <summary>
    /// Gets or sets the maximum tab extent.
    /// </summary>
    /// <value>The maximum tab extent.  Default is 260.</value>
    public double MaxTabExtent
    {
        get => this.GetValue<double>(AdvancedTabControl.MaxTabExtentProperty);
        set => this.SetValue<double>(AdvancedTabControl.MaxTabExtentProperty, value);
    }

    #endregion
    #region MenuButtonContentTemplate

    /// <summary>
    /// Identifies the MenuButtonContentTemplate AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> MenuButtonContentTemplateProperty =
        AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
            nameof(MenuButtonContentTemplate));

    /// <summary>
    /// Gets or sets the <see cref="IDataTemplate"/> used to display the content of the menu button.
    /// </summary>
    /// <value>The <see cref="IDataTemplate"/> used to display the content of the menu button.</value>
    public IDataTemplate? MenuButtonContentTemplate
    {
        get => this.GetValue<IDataTemplate?>(AdvancedTabControl.MenuButtonContentTemplateProperty);
        set => this.SetValue<IDataTemplate?>(AdvancedTabControl.MenuButtonContentTemplateProperty, value);
    }

    #endregion

    #region MinTabExtent

    /// <summary>
    /// Identifies the MinTabExtent property.
    /// </summary>
    public static readonly StyledProperty<double> MinTabExtentProperty =
        AvaloniaProperty.Register<AdvancedTabControl, double>(
            nameof(MinTabExtent),
            30.0);

    /// <summary>
    /// Gets or sets the minimum tab extent.
    /// </summary>
    /// <value>The minimum tab extent.  Default is 30.</value>
    public double MinTabExtent
    {
        get => this.GetValue<double>(AdvancedTabControl.MinTabExtentProperty);
        set => this.SetValue<double>(AdvancedTabControl.MinTabExtentProperty, value);
    }

    #endregion
    #region OverflowMenuButtonContentTemplate

    /// <summary>
    /// Identifies the OverflowMenuButtonContentTemplate AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> OverflowMenuButtonContentTemplateProperty =
        AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
            nameof(OverflowMenuButtonContentTemplate));

    /// <summary>
    /// Gets or sets the <see cref="IDataTemplate"/> used to display the content of the overflow menu button.
    /// </summary>
    /// <value>The <see cref="IDataTemplate"/> used to display the content of the overflow menu button.</value>
    public IDataTemplate? OverflowMenuButtonContentTemplate
    {
        get => this.GetValue<IDataTemplate?>(AdvancedTabControl.OverflowMenuButtonContentTemplateProperty);
        set => this.SetValue<IDataTemplate?>(AdvancedTabControl.OverflowMenuButtonContentTemplateProperty, value);
    }

    #endregion

    #region NewTabButtonTheme

    /// <summary>
    /// Identifies the NewTabButtonTheme StyledProperty.
    /// </summary>
    public static readonly StyledProperty<ControlTheme?> NewTabButtonThemeProperty =
        AvaloniaProperty.Register<AdvancedTabControl, ControlTheme?>(
            nameof(NewTabButtonTheme));

    /// <summary>
    /// Gets or sets the <see cref="ControlTheme"/> for the new tab button.
    /// </summary>
    /// <value>The <see cref="ControlTheme"/> for the new tab button.</value>
    public ControlTheme? NewTabButtonTheme
    {
        get => this.GetValue<ControlTheme?>(AdvancedTabControl.NewTabButtonThemeProperty);
        set => this.SetValue<ControlTheme?>(AdvancedTabControl.NewTabButtonThemeProperty, value);
    }

    #endregion

    #region NewTabButton (internal)

    #region NewTabButton Property

    /// <summary>
    /// Gets the new tab button.
    /// </summary>
    /// <value>The new tab button.</value>
    internal NewTabButton? NewTabButton
    {
        get => this.newTabButton;
        private set => this.newTabButton = value;
    }

    #endregion

    #endregion

    #region RequestNewTabCommand

    /// <summary>
    /// Gets the command that requests a new tab.
    /// </summary>
    /// <value>The command that requests a new tab.</value>
    public ICommand RequestNewTabCommand =>
        this.requestNewTabCommand ?? (this.requestNewTabCommand = new DelegateCommand<object>(new Action<object>(this.OnRequestNewTabCommandExecute)));

    #endregion

    #region ScrollBackwardButtonContentTemplate

    /// <summary>
    /// Identifies the <see cref="ScrollBackwardButtonContentTemplate"/> AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> ScrollBackwardButtonContentTemplateProperty =
        AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
            nameof(ScrollBackwardButtonContentTemplate));

    /// <summary>
    /// Gets or sets the <see cref="IDataTemplate"/> used to display the content of the scroll backward button.
    /// </summary>
    /// <value>The <see cref="IDataTemplate"/> used to display the content of the scroll backward button.</value>
    public IDataTemplate? ScrollBackwardButtonContentTemplate
    {
        get => this.GetValue<IDataTemplate?>(AdvancedTabControl.ScrollBackwardButtonContentTemplateProperty);
        set => this.SetValue<IDataTemplate?>(AdvancedTabControl.ScrollBackwardButtonContentTemplateProperty, value);
    }

    #endregion

    #region ScrollForwardButtonContentTemplate

    /// <summary>
    /// Identifies the <see cref="ScrollForwardButtonContentTemplate"/> AvaloniaProperty.
    /// </summary>
    public static readonly StyledProperty<IDataTemplate?> ScrollForwardButtonContentTemplateProperty =
        AvaloniaProperty.Register<AdvancedTabControl, IDataTemplate?>(
            nameof(ScrollForwardButtonContentTemplate));

    /// <summary>
    /// Gets or sets the <see cref="IDataTemplate"/> used to display the content of the scroll forward button.
    /// </summary>
    /// <value>The <see cref="IDataTemplate"/> used to display the content of the scroll forward button.</value>
    public IDataTemplate? ScrollForwardButtonContentTemplate
    {
        get => this.GetValue<IDataTemplate?>(AdvancedTabControl.ScrollForwardButtonContentTemplateProperty);
        set => this.SetValue<IDataTemplate?>(AdvancedTabControl.ScrollForwardButtonContentTemplateProperty, value);
    }

    #endregion

    #region SelectItemCommand

    /// <summary>
    /// Gets the command that selects the item passed as the command parameter.
    /// </summary>
    /// <value>The command that selects the item passed as the command parameter.</value>
    public ICommand SelectItemCommand =>
        this.selectItemCommand ?? (this.selectItemCommand = new DelegateCommand<object>(new Action<object>(this.OnSelectItemCommandExecute)));

    #endregion

    #region TabCornerRadius

    /// <summary>
    /// Identifies the TabCornerRadius StyledProperty.
    /// </summary>
    public static readonly StyledProperty<CornerRadius> TabCornerRadiusProperty =
        AvaloniaProperty.Register<AdvancedTabControl, CornerRadius>(
            nameof(TabCornerRadius));

    /// <summary>
    /// Gets or sets the corner radius applied with each tab item.
    /// </summary>
    /// <value>The corner radius applied with each tab item.</value>
    public CornerRadius TabCornerRadius
    {
        get => this.GetValue<CornerRadius>(AdvancedTabControl.TabCornerRadiusProperty);
        set => this.SetValue<CornerRadius>(AdvancedTabControl.TabCornerRadiusProperty, value);
    }

    #endregion
    #region TemplateSettings

    /// <summary>
    /// Gets the settings that are used by the control template.
    /// </summary>
    /// <value>The settings that are used by the control template.</value>
    public AdvancedTabControlTemplateSettings TemplateSettings =>
        this.templateSettings ?? (this.templateSettings = new AdvancedTabControlTemplateSettings(this));

    #endregion

    #endregion

    #region Constructors

    static AdvancedTabControl()
    {
        // Properties that affect tab sizing only invalidate the panel measure. The others refresh
        // the matching parts of the control.
        HasNewTabButtonProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabPanelPropertyChanged());
        MaxTabExtentProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabPanelPropertyChanged());
        MinTabExtentProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabPanelPropertyChanged());
        TabPaddingProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabPanelPropertyChanged());
        TabSpacingProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.OnTabPanelPropertyChanged());
        HasTabCloseButtonsProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.RefreshTabCloseButtons());
        HasTabIconsProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.RefreshTabIcons());
        IsActiveProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdateIsActiveState());
        IsOverflowedProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdatePseudoClasses());
        IsTabStripVisibleProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdateSquareCorners());
        TabOverflowBehaviorProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdateForTabOverflowBehavior());
        TabControl.TabStripPlacementProperty.Changed.AddClassHandler<AdvancedTabControl>((x, e) => x.UpdateForTabStripPlacement());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AdvancedTabControl"/> class.
    /// </summary>
    public AdvancedTabControl()
    {
      AssemblyInfo.Instance.ValidateLicense(this);
      this.SelectionChanged += new EventHandler<SelectionChangedEventArgs>(this.OwnerControl_SelectionChanged);
      this.UpdatePseudoClasses();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Activates the next tab item, wrapping around to the first one.
    /// </summary>
    /// <returns><c>true</c> if a tab item was activated; otherwise, <c>false</c>.</returns>
    public bool ActivateNextTab() => this.ActivateRelativeTab(true);

    /// <summary>
    /// Activates the previous tab item, wrapping around to the last one.
    /// </summary>
    /// <returns><c>true</c> if a tab item was activated; otherwise, <c>false</c>.</returns>
    public bool ActivatePreviousTab() => this.ActivateRelativeTab(false);

    #endregion

    #region Private Methods

    private bool ActivateRelativeTab(bool isNext)
    {
        AdvancedTabItem? advancedTab = this.SelectedTab;
        // The index counts the tabs as they show (pinned first), the order ActivateTabAt picks from.
        int selectedIndex = advancedTab != null ? this.tabPanel?.GetTabItemElements(null).ToList().IndexOf(advancedTab) ?? -1 : -1;
        // Returns false when there is no selection or the selected container is not found.
        if (selectedIndex == -1)
            return false;
        int index = selectedIndex + (isNext ? 1 : -1);
        // Wraps around at both ends. Example: with 5 items, next from index 4 goes to 0 and
        // previous from 0 goes to 4.
        if (index >= this.Items.Count)
            index = 0;
        else if (index < 0)
            index = this.Items.Count - 1;
        return this.ActivateTabAt(index);
    }

    private bool ActivateTabAt(int index, TabLayoutKind? tabLayoutKind = null)
    {
        // Indexes count within the given layout kind, or across all tabs when the kind is null.
        AdvancedTabItem[]? array = this.tabPanel?.GetTabItemElements(tabLayoutKind)?.ToArray<AdvancedTabItem>();
        if (array == null || array.Length == 0)
            return false;
        AdvancedTabItem tab;
        if (index >= 0 && index < array.Length)
            tab = array[index];
        else
            tab = index != int.MaxValue && index >= 0 ? array[0] : array[array.Length - 1];
        // A hidden tab is never activated, and the method returns false in that case.
        if (!tab.IsVisible)
            return false;
        tab.Activate();
        return true;
    }

    private void AnimateNewTabButtonOpacity(double newOpacity)
    {
        NewTabButton? button = this.NewTabButton;
        if (button == null)
            return;
        // Animates from the current opacity so an interrupted fade continues smoothly. The target
        // is clamped to 0..1.
        this.embeddedTabButtonResources.AnimateSetters(
            button,
            new SetterCollection<Setter>(new Setter(Visual.OpacityProperty, button.Opacity)),
            new SetterCollection<Setter>(new Setter(Visual.OpacityProperty, newOpacity.ClampToRange(0.0, 1.0))),
            AnimationSettings.Instance.StandardEnterDuration,
            AnimationSettings.Instance.StandardEnterEasing,
            default(TimeSpan?));
    }

    internal void ActivateItem(object? item)
    {
        if (item == null)
            return;
        // Items that are not in the list are ignored.
        int index = this.Items.IndexOf(item);
        if (index == -1)
            return;
        AdvancedTabItem? tabItem = this.GetTabItemAt(index);
        if (tabItem == null)
            return;
        this.BringTabIntoView(tabItem);
    }

    internal void BringTabIntoView(AdvancedTabItem? tabItem)
    {
        if (tabItem == null)
            return;
        tabItem.BringIntoView();
    }

    internal void FocusSelectedTab()
    {
        ContentPresenter? contentPresenter = this.TabControlContentPresenter;
        if (contentPresenter == null)
            return;
        InputElement? focusElement = this.SelectedTab?.GetFocusElement() as InputElement;
        // Focus falls back to the content presenter when the tab has no focusable element inside
        // the presenter or focusing it fails.
        if (focusElement == null || !contentPresenter.IsVisualAncestorOf(focusElement) || !focusElement.Focus(NavigationMethod.Unspecified, KeyModifiers.None))
            FocusNavigation.FocusInto(contentPresenter);
    }

    internal AdvancedTabItem? GetTabItemAt(int index)
    {
        if (index < 0 || index >= this.Items.Count)
            return null;
        // Prefers the item when it is itself a tab, otherwise the realized container. Returns null
        // for an unrealized container or an out-of-range index.
        return this.Items[index] as AdvancedTabItem ?? this.ContainerFromIndex(index) as AdvancedTabItem;
    }

    private void UpdateTabPanelLayout(bool forceUpdate = false)
    {
        AdvancedTabPanel? panel = this.TabPanel;
        if (panel == null)
            return;
        // Arrange alone is enough for drag movement. forceUpdate also runs layout synchronously.
        panel.InvalidateArrange();
        if (forceUpdate)
            panel.UpdateLayout();
    }

    private void InvalidateTabPanelMeasure()
    {
        this.TabPanel?.InvalidateMeasure();
    }

    internal void ShowTabContextMenu(AdvancedTabItem tabItem, Point? position)
    {
        FlyoutBase? contextFlyout = tabItem.ContextFlyout;
        MenuFlyout? menuFlyout = contextFlyout as MenuFlyout;
        // A context flyout that is not a MenuFlyout is left to the tab itself.
        if (contextFlyout != null && menuFlyout == null)
            return;
        AdvancedTabControlMenuEventArgs eventArgs = new AdvancedTabControlMenuEventArgs()
        {
            Menu = menuFlyout,
            TabItem = tabItem,
        };
        this.OnMenuOpening(eventArgs);
        MenuFlyout? menu = eventArgs.Menu;
        // Handlers may null out the menu or leave it empty. In both cases nothing is shown.
        if (menu == null || !menu.Items.Any())
            return;
        // A known pointer position opens the menu at the pointer. Otherwise, as when invoked by
        // keyboard, it opens below the tab.
        menu.Placement = position.HasValue ? PlacementMode.Pointer : PlacementMode.Bottom;
        menu.ShowAt(tabItem);
    }

    internal static void BeginTabDrag(AdvancedTabItem tabItem, PointerPressedEventArgs e) => TabDragTracker.BeginDrag(tabItem, e);

    internal void RefreshHighlightBrush() => this.CoerceValue(AdvancedTabControl.HighlightBrushProperty);

    private void RefreshTabCloseButtons()
    {
        // Goes through every index, and GetTabItemAt skips indexes without an AdvancedTabItem.
        for (int index = this.Items.Count - 1; index >= 0; index--)
            this.GetTabItemAt(index)?.RefreshCloseButton();
    }

    private void RefreshTabIcons()
    {
        for (int index = this.Items.Count - 1; index >= 0; index--)
            this.GetTabItemAt(index)?.RefreshIcon();
    }

    private void Presenter_ScrollOffsetChanged(object? sender, RoutedEventArgs e) => this.UpdateSquareCorners();

    private void UpdateIsActiveState()
    {
        object? selectedItem = this.SelectedItem;
        if (selectedItem != null && this.ContainerFromItem(selectedItem) is AdvancedTabItem tabItem)
            tabItem.RefreshActiveState();
        this.UpdatePseudoClasses();
    }

    private void OnTabPanelPropertyChanged() => this.InvalidateTabPanelMeasure();

    private void MenuButton_FlyoutOpening(object? sender, EventArgs e)
    {
        if (!(sender is MenuFlyout flyout))
            return;
        // The list is rebuilt on every opening, so it always reflects the current tabs and
        // selection.
        flyout.Items.Clear();
        for (int index = 0; index < this.Items.Count; index++)
        {
            AdvancedTabItem? tabItem = this.GetTabItemAt(index);
            if (tabItem == null)
                continue;
            MenuItem menuItem = MenuFactory.Current.CreateMenuItem(new MenuFactoryCreateMenuItemOptions()
            {
                Name = string.Format("SelectItem{0}DockingMenuItem", index + 1),
                Text = tabItem.Header?.ToString(),
                AllowAccessKey = false,
                Icon = tabItem.Icon,
                IconTemplate = tabItem.IconTemplate,
                Command = this.SelectItemCommand,
                CommandParameter = this.Items[index],
                IsChecked = tabItem.IsSelected,
                Owner = tabItem,
            });
            flyout.Items.Add(menuItem);
        }
        AdvancedTabControlMenuEventArgs eh = new AdvancedTabControlMenuEventArgs()
        {
            Menu = flyout,
        };
        this.OnMenuOpening(eh);
        // When a handler has swapped in a different menu, the built-in flyout's opening is
        // cancelled and the replacement is shown on the button. A null replacement shows nothing.
        if (eh.Menu == flyout)
            return;
        Button? button = this.MenuButton;
        if (button == null || !(e is CancelEventArgs cancelEventArgs))
            return;
        cancelEventArgs.Cancel = true;
        eh.Menu?.ShowAt(button);
    }

    private void UpdateForTabOverflowBehavior()
    {
        this.UpdateOverflowButtonsVisibility();
        this.UpdateSquareCorners();
        this.InvalidateTabPanelMeasure();
    }

    private void OwnerControl_SelectionChanged(object? sender, SelectionChangedEventArgs e) => this.OnSelectionChanged(e);

    private void UpdateForTabStripPlacement()
    {
        this.UpdatePseudoClasses();
        this.BindTemplateSettings();
        this.UpdateOverflowButtonsVisibility();
        this.InvalidateTabPanelMeasure();
    }

    internal void ShowMenuFlyout()
    {
        // Does nothing when there is no menu button flyout or it is already open.
        MenuFlyout? menuFlyout = this.MenuButton?.Flyout as MenuFlyout;
        if (menuFlyout == null || menuFlyout.IsOpen)
            return;
        menuFlyout.ShowAt(this.MenuButton!);
    }

    private void RequestNewTab()
    {
        // Focus moves into the control before the event is raised, unless it is already inside.
        if (!this.IsKeyboardFocusWithin)
            this.FocusSelectedTab();
        this.OnNewTabRequested();
    }

    private void OnRequestNewTabCommandExecute(object? parameter) => this.RequestNewTab();

    private void OnSelectItemCommandExecute(object? parameter)
    {
        // The parameter must be in Items. Reselecting the current item only brings it into view,
        // and focus always moves to the selected tab afterwards.
        if (this.Items.IndexOf(parameter) == -1)
            return;
        if (this.SelectedItem != parameter)
            this.SelectedItem = parameter;
        else if (parameter != null)
            this.ActivateItem(parameter);
        this.FocusSelectedTab();
    }

    #endregion

#region Protected Methods

protected override Size ArrangeOverride(Size finalSize)
{
    Size size = base.ArrangeOverride(finalSize);
    // Runs after each arrange because tab positions and scroll state decide the square corners.
    this.UpdateSquareCorners();
    return size;
}

protected override void ClearContainerForItemOverride(Control element)
{
    if (element is AdvancedTabItem tabItem)
    {
        // When IsReordering reports true the values are kept, matching the early return in
        // PrepareContainerForItemOverride.
        if (tabItem.IsReordering())
            return;
        tabItem.ClearValue<CornerRadius>(TemplatedControl.CornerRadiusProperty);
        tabItem.ClearValue<object>(AdvancedTabItem.ContextContentProperty);
        tabItem.ClearValue<bool>(AdvancedTabItem.IsContentHorizontalProperty);
        tabItem.ClearValue<bool>(AdvancedTabItem.CanPromoteProperty);
        tabItem.ClearValue<bool>(AdvancedTabItem.CanPinProperty);
        tabItem.ClearValue<bool>(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty);
        tabItem.ClearValue<ControlTheme>(AdvancedTabItem.EmbeddedButtonThemeProperty);
        tabItem.ClearValue<bool>(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty);
        tabItem.ClearValue<double>(AdvancedTabItem.NearSlantExtentProperty);
        tabItem.ClearValue<Thickness>(TemplatedControl.PaddingProperty);
        tabItem.ClearValue<double>(AdvancedTabItem.FarSlantExtentProperty);
    }
    element.DataContext = null;
    base.ClearContainerForItemOverride(element);
}

protected override Control CreateContainerForItemOverride(
  object? item,
  int index,
  object? recycleKey)
{
    return new AdvancedTabItem();
}

protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
{
    return this.NeedsContainer<AdvancedTabItem>(item, out recycleKey);
}

    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
      base.OnApplyTemplate(e);
      // The panel reference is reset on each template change. The new panel sets it again.
      this.TabPanel = null;
      this.ButtonsPanel = e.NameScope.Find<Panel>("PART_ButtonsPanel");
      this.HeaderPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_HeaderPresenter");
      this.MenuButton = e.NameScope.Find<Button>("PART_MenuButton");
      this.NewTabButton = e.NameScope.Find<NewTabButton>("PART_NewTabButton");
      this.TabControlContentPresenter = e.NameScope.Find<ContentPresenter>("PART_SelectedContentPresenter");
      // Template settings are bound after the template parts are found, because the converter
      // captures the current strip placement.
      this.BindTemplateSettings();
      this.RefreshHighlightBrush();
    }

  protected override AutomationPeer OnCreateAutomationPeer()
  {
    return (AutomationPeer) new AdvancedTabControlAutomationPeer(this);
  }

  [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
  protected override void OnKeyDown(KeyEventArgs e)
  {
      if (!e.Handled)
      {
          // Next and previous gestures are tested before the digit shortcuts, so a gesture that
          // also uses a digit goes to switching.
          if (this.IsTabKeyboardSwitchingEnabled && (this.ActivateNextTabKeyGesture?.Matches(e) ?? false))
          {
              e.Handled = this.ActivateNextTab();
          }
          else if (this.IsTabKeyboardSwitchingEnabled && (this.ActivatePreviousTabKeyGesture?.Matches(e) ?? false))
          {
              e.Handled = this.ActivatePreviousTab();
          }
          else if (this.IsTabKeyboardAccessEnabled && e.KeyModifiers != KeyModifiers.None)
          {
              int startIndex;
              switch (e.Key)
              {
                  case Key.D1:
                      startIndex = 0;
                      break;
                  case Key.D2:
                      startIndex = 1;
                      break;
                  case Key.D3:
                      startIndex = 2;
                      break;
                  case Key.D4:
                      startIndex = 3;
                      break;
                  case Key.D5:
                      startIndex = 4;
                      break;
                  case Key.D6:
                      startIndex = 5;
                      break;
                  case Key.D7:
                      startIndex = 6;
                      break;
                  case Key.D8:
                      startIndex = 7;
                      break;
                  case Key.D9:
                      // Digit 9 always means the last tab rather than the ninth.
                      startIndex = int.MaxValue;
                      break;
                  default:
                      startIndex = -1;
                      break;
              }

              if (startIndex != -1)
              {
                  TabLayoutKind? tabLayoutKind = null;
                  // The modifiers must match one set exactly. Extra modifiers select no layout
                  // kind, and the key is left unhandled.
                  if (e.KeyModifiers == this.ActivateNormalTabKeyModifiers)
                      tabLayoutKind = TabLayoutKind.Normal;
                  else if (e.KeyModifiers == this.ActivatePinnedTabKeyModifiers)
                      tabLayoutKind = TabLayoutKind.Pinned;
                  else if (e.KeyModifiers == this.ActivatePreviewTabKeyModifiers)
                      tabLayoutKind = TabLayoutKind.Preview;

                  if (tabLayoutKind.HasValue)
                      e.Handled = this.ActivateTabAt(startIndex, tabLayoutKind.Value);
              }
          }
      }

      // Only unhandled keys reach the base class, so activation shortcuts do not also drive the
      // default TabControl handling.
      if (!e.Handled)
          base.OnKeyDown(e);
  }

    protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      // Recomputed on every selection change because the default highlight brush follows the
      // selected tab's border brush.
      this.RefreshHighlightBrush();
      object? selectedItem = this.SelectedItem;
      if (selectedItem == null)
        return;
      // Bringing the tab into view waits until input-priority work has run, so the new container
      // has been arranged. It is skipped when the selection changed again in the meantime.
      Dispatcher.UIThread.InvokeAsync(() =>
      {
        if (selectedItem == this.SelectedItem)
          this.ActivateItem(selectedItem);
      }, DispatcherPriority.Input);
    }

    protected override void OnSizeChanged(SizeChangedEventArgs e)
    {
      base.OnSizeChanged(e);
      // When overflowed and the control shrinks along the strip, the selected tab is brought back
      // into view.
      if (!this.IsOverflowed)
        return;
      AdvancedTabItem? selectedTab = this.SelectedTab;
      if (selectedTab == null)
        return;
      if (this.GetTabOrientation() == Orientation.Horizontal)
      {
        if (e.NewSize.Width < e.PreviousSize.Width)
          this.BringTabIntoView(selectedTab);
      }
      else if (e.NewSize.Height < e.PreviousSize.Height)
        this.BringTabIntoView(selectedTab);
    }

    /// <summary>
    /// The selected content presenter is reported as registered without passing it to the base
    /// class. Other presenters go through the normal path.
    /// </summary>
    protected override bool RegisterContentPresenter(ContentPresenter presenter)
    {
      if (presenter.Name != "PART_SelectedContentPresenter")
        return base.RegisterContentPresenter(presenter);
      return true;
    }

    protected override void PrepareContainerForItemOverride(
      Control element,
      object? item,
      int index)
    {
        base.PrepareContainerForItemOverride(element, item, index);
        // DataContext is the item so container templates bind to it, unless the item is the
        // container itself. It is reset to null when the container is cleared.
        if (!object.ReferenceEquals(element, item))
            element.DataContext = item;
        if (!(element is AdvancedTabItem container))
            return;
        // A tab item used directly as an item is left unconfigured when IsReordering reports true.
        // ClearContainerForItemOverride skips the same case.
        if (object.ReferenceEquals(container, item) && container.IsReordering())
            return;
        container.RefreshCloseButton();
        container.RefreshIcon();
        if (this.IsAnimationEnabled)
            container.IsLoadAnimationEnabled = true;
        container.BindToProperty(AdvancedTabItem.AreEmbeddedButtonsAlwaysVisibleProperty, this, AdvancedTabControl.AreTabEmbeddedButtonsAlwaysVisibleProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.CanHighlightOnPointerOverWhenInactiveProperty, this, AdvancedTabControl.CanTabsHighlightOnPointerOverWhenInactiveProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.CanPinProperty, this, AdvancedTabControl.CanTabsPinProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.CanPromoteProperty, this, AdvancedTabControl.CanTabsPromoteProperty, BindingMode.OneWay);
        container.BindToProperty(TemplatedControl.CornerRadiusProperty, this, AdvancedTabControl.TabCornerRadiusProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.IsContentHorizontalProperty, this, AdvancedTabControl.IsTabContentHorizontalProperty, BindingMode.OneWay);
        container.BindToProperty(TemplatedControl.PaddingProperty, this, AdvancedTabControl.TabPaddingProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.FarSlantExtentProperty, this, AdvancedTabControl.TabFarSlantExtentProperty, BindingMode.OneWay);
        container.BindToProperty(AdvancedTabItem.NearSlantExtentProperty, this, AdvancedTabControl.TabNearSlantExtentProperty, BindingMode.OneWay);
        // Only a StyledElement item supplies its own DataContext as the tab's context content.
        if (item is StyledElement styledElement)
            container.BindToProperty(AdvancedTabItem.ContextContentProperty, styledElement, StyledElement.DataContextProperty, BindingMode.OneWay, new NonVisualConverter(), null);
        // The selection marks the container once it is prepared: an IsSelected set here would be
        // taken as a click on the selected tab, which deselects it.
    }
#endregion

    #region Internal Properties

    internal QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives.AdvancedTabPanel? TabPanel
    {
      get => this.tabPanel;
      set
      {
        if (this.tabPanel == value)
          return;
        this.tabPanel?.ClearValue<Orientation>(AdvancedTabPanel.OrientationProperty);
        this.tabPanel = value;
        if (this.tabPanel == null)
          return;
        // The panel's orientation follows the strip placement through a converter, so Top and
        // Bottom give a horizontal panel.
        DockOrientationConverter converter = new DockOrientationConverter() { IsFlipped = true };
        this.tabPanel.BindToProperty(AdvancedTabPanel.OrientationProperty, this, TabControl.TabStripPlacementProperty, BindingMode.OneWay, converter, null);
      }
    }

    internal Orientation GetTabOrientation()
    {
        Dock tabStripPlacement = this.TabStripPlacement;
        return tabStripPlacement == Dock.Bottom || tabStripPlacement == Dock.Top ? Orientation.Horizontal : Orientation.Vertical;
    }

    #endregion

    #region Private Methods

    private void UpdateOverflowButtonsVisibility()
    {
        TabOverflowBehavior tabOverflowBehavior = this.TabOverflowBehavior;
        // Scroll buttons show only for the two scroll behaviors. The menu button shows for every
        // behavior ending in Menu and for Menu itself.
        this.AreScrollButtonsVisible = tabOverflowBehavior == TabOverflowBehavior.Scroll || tabOverflowBehavior == TabOverflowBehavior.ScrollWithMenu;
        switch (this.TabOverflowBehavior)
        {
            case TabOverflowBehavior.Menu:
            case TabOverflowBehavior.ShrinkWithMenu:
            case TabOverflowBehavior.ScrollWithMenu:
                this.IsMenuButtonVisible = true;
                break;
            default:
                this.IsMenuButtonVisible = false;
                break;
        }
    }

    internal void UpdatePseudoClasses()
    {
        this.PseudoClasses.Set(":active", this.IsActive);
        this.PseudoClasses.Set(":overflowed", this.IsOverflowed);
        Dock tabStripPlacement = this.TabStripPlacement;
        this.PseudoClasses.Set(":left", tabStripPlacement == Dock.Left);
        this.PseudoClasses.Set(":top", tabStripPlacement == Dock.Top);
        this.PseudoClasses.Set(":right", tabStripPlacement == Dock.Right);
        this.PseudoClasses.Set(":bottom", tabStripPlacement == Dock.Bottom);
    }

    private void BindTemplateSettings()
    {
        // The converter holds the placement at bind time, so UpdateForTabStripPlacement binds
        // again when the placement changes.
        TabStripPlacementThicknessConverter converter = new TabStripPlacementThicknessConverter() { TabStripPlacement = this.TabStripPlacement };
        this.TemplateSettings.BindToProperty(AdvancedTabControl.AdvancedTabControlTemplateSettings.RotatedBorderThicknessProperty, this, TemplatedControl.BorderThicknessProperty, BindingMode.OneWay, converter, null);
        this.TemplateSettings.BindToProperty(AdvancedTabControl.AdvancedTabControlTemplateSettings.RotatedCornerRadiusProperty, this, TemplatedControl.CornerRadiusProperty, BindingMode.OneWay);
        this.TemplateSettings.BindToProperty(AdvancedTabControl.AdvancedTabControlTemplateSettings.RotatedHighlightThicknessProperty, this, AdvancedTabControl.HighlightThicknessProperty, BindingMode.OneWay, converter, null);
        this.TemplateSettings.BindToProperty(AdvancedTabControl.AdvancedTabControlTemplateSettings.RotatedPaddingProperty, this, TemplatedControl.PaddingProperty, BindingMode.OneWay, converter, null);
    }

    internal void UpdateSquareCorners()
    {
        bool requiresNearSquareCorner = false;
        bool requiresFarSquareCorner = false;
        // Both flags stay false unless the strip is visible and the presenter and panel exist, so
        // the corners are then left rounded.
        if (this.IsTabStripVisible && this.tabHeaderPresenter != null && this.tabPanel != null)
        {
            Matrix? panelTransform = this.tabPanel.TransformToVisual(this.tabHeaderPresenter);
            if (panelTransform.HasValue)
            {
                Matrix matrix = panelTransform.GetValueOrDefault();
                AdvancedTabItem? firstTab = this.tabPanel.GetTabItemElements(null).FirstOrDefault<AdvancedTabItem>();
                if (firstTab != null)
                {
                    Point firstTabNearCorner = matrix.Transform(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase.GetArrangeBounds(firstTab).TopLeft);
                    switch (this.TabStripPlacement)
                    {
                        case Dock.Left:
                            // The near corner turns square when the first tab's start sits within
                            // the control's corner radius of the presenter edge, which happens
                            // when the strip is not scrolled away. Example: a tab at X=2 with a
                            // radius of 4 gives 2 - 4 <= 0, so the corner is square.
                            requiresNearSquareCorner = firstTabNearCorner.Y - this.CornerRadius.TopLeft <= 0.0;
                            break;
                        case Dock.Top:
                            requiresNearSquareCorner = firstTabNearCorner.X - this.CornerRadius.TopLeft <= 0.0;
                            break;
                        case Dock.Right:
                            requiresNearSquareCorner = firstTabNearCorner.Y - this.CornerRadius.TopRight <= 0.0;
                            break;
                        default:
                            requiresNearSquareCorner = firstTabNearCorner.X - this.CornerRadius.BottomLeft <= 0.0;
                            break;
                    }
                    requiresNearSquareCorner = requiresNearSquareCorner && firstTab.CanSquareTabControlCorner();
                }
                // The far corner is checked only when there is no new-tab button and the overflow
                // behavior is Menu or Shrink. Other settings put buttons or scrolling at the far
                // end.
                if (!this.HasNewTabButton)
                {
                    switch (this.TabOverflowBehavior)
                    {
                        case TabOverflowBehavior.Menu:
                        case TabOverflowBehavior.Shrink:
                            AdvancedTabItem? lastTab = this.tabPanel.GetTabItemElements(null).LastOrDefault<AdvancedTabItem>();
                            if (lastTab != null)
                            {
                                // The panel's far corner in presenter coordinates is the limit the
                                // last tab is compared against.
                                Point panelFarCorner = matrix.Transform(new Point(this.tabPanel.Bounds.Size.Width, this.tabPanel.Bounds.Size.Height));
                                Point lastTabFarCorner = matrix.Transform(QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase.GetArrangeBounds(lastTab).BottomRight);
                                switch (this.TabStripPlacement)
                                {
                                    case Dock.Left:
                                        // The far corner turns square when the last tab reaches
                                        // within the corner radius of the panel's far edge.
                                        requiresFarSquareCorner = lastTabFarCorner.Y + this.CornerRadius.BottomLeft >= panelFarCorner.Y;
                                        break;
                                    case Dock.Top:
                                        requiresFarSquareCorner = lastTabFarCorner.X + this.CornerRadius.TopRight >= panelFarCorner.X;
                                        break;
                                    case Dock.Right:
                                        requiresFarSquareCorner = lastTabFarCorner.Y + this.CornerRadius.BottomRight >= panelFarCorner.Y;
                                        break;
                                    default:
                                        requiresFarSquareCorner = lastTabFarCorner.X + this.CornerRadius.BottomRight >= panelFarCorner.X;
                                        break;
                                }
                                requiresFarSquareCorner = requiresFarSquareCorner && lastTab.CanSquareTabControlCorner();
                            }
                            break;
                    }
                }
            }
        }
        // Both values are written every time, so a flag cleared above also clears any earlier
        // square corner.
        this.TemplateSettings.RequiresNearTabSquareCorner = requiresNearSquareCorner;
        this.TemplateSettings.RequiresFarTabSquareCorner = requiresFarSquareCorner;
    }
#endregion

    #region Nested Types

    /// <summary>
    /// Tracks a pointer drag of a tab item within the tab panel.
    /// </summary>
    internal class TabDragTracker
    {
        private IPointer? pointer;
        private PointerPressedEventArgs? pointerPressedEventArgs;
        private PixelPoint? startScreenPosition;
        private AdvancedTabItem? draggedTabItem;
        private double dragOffset;
        private Point startPosition;
        private Point pointerOffset;
        private bool isDragging;
        private bool hasLeftTabPanel;
        private Visual? relativeTo;
        private InputElement? captureTarget;
        private readonly AdvancedTabControl tabControl;
        private readonly AdvancedTabPanel tabPanel;

        private TabDragTracker(AdvancedTabControl tabControl, AdvancedTabPanel tabPanel, AdvancedTabItem draggedTabItem)
        {
            this.tabControl = tabControl ?? throw new ArgumentNullException(nameof(tabControl));
            this.tabPanel = tabPanel ?? throw new ArgumentNullException(nameof(tabPanel));
            this.draggedTabItem = draggedTabItem ?? throw new ArgumentNullException(nameof(draggedTabItem));
        }

        private bool CanReorder
        {
            get
            {
                if (!this.tabControl.CanTabsDrag)
                    return false;
                // With no ItemsSource the Items collection is edited directly. A bound source must
                // be a resizable, writable IList to allow reordering.
                if (this.tabControl.ItemsSource == null)
                    return true;
                return this.tabControl.ItemsSource is IList sourceList && !sourceList.IsFixedSize && !sourceList.IsReadOnly;
            }
        }

        private void StartTracking(PointerPressedEventArgs e)
        {
            this.pointerPressedEventArgs = e;
            // Capture goes to the top level when there is one, so moves and the release are still
            // received after the pointer leaves the control.
            InputElement target = (InputElement?)TopLevel.GetTopLevel(this.tabControl) ?? this.tabControl;
            if (e.Source is Visual source && TopLevel.GetTopLevel(source) is TopLevel topLevel)
            {
                Point position = e.GetPosition(null);
                // The screen position of the press is kept for a possible hand-off. It stays null
                // when the source has no top level.
                this.startScreenPosition = topLevel.PointToScreen(position);
            }
            this.pointer = e.Pointer;
            this.pointer.Capture(target);
            this.captureTarget = target;
            target.PointerCaptureLost += new EventHandler<PointerCaptureLostEventArgs>(this.OnPointerCaptureLost);
            target.PointerMoved += new EventHandler<PointerEventArgs>(this.OnPointerMoved);
            target.PointerReleased += new EventHandler<PointerReleasedEventArgs>(this.OnPointerReleased);
        }

        private void ApplyReorder(IList<AdvancedTabItem> tabItems, AdvancedTabItem tabItem)
        {
            int index = tabItems.IndexOf(tabItem);
            if (index == -1)
                return;

            IEnumerable? itemsSource = this.tabControl.ItemsSource;
            if (itemsSource != null)
            {
                // A bound source that is not an IList cannot be reordered, so the drop leaves the
                // order unchanged.
                if (!(itemsSource is IList list))
                    return;
                object? previousItem = index > 0 ? this.tabControl.ItemFromContainer(tabItems[index - 1]) : null;
                object? item = this.tabControl.ItemFromContainer(tabItem);
                if (item == null)
                    return;
                int oldIndex = list.IndexOf(item);
                // The item is placed right after the tab that now precedes it visually, or at
                // index 0 when it is first.
                int newIndex = previousItem != null ? list.IndexOf(previousItem) + 1 : 0;
                if (oldIndex == -1 || newIndex == -1 || oldIndex == newIndex)
                    return;
                tabItem.IsLoadAnimationEnabled = false;
                // Removing the item first shifts every later index down by one. Example: the item
                // is at 1 and the previous item is at 3, so newIndex 4 becomes 3 after the
                // RemoveAt.
                newIndex += newIndex > oldIndex ? -1 : 0;
                list.RemoveAt(oldIndex);
                list.Insert(newIndex, item);
                // The new container keeps the sort order the drag gave the old one, so the layout
                // does not snap back.
                if (this.tabControl.ContainerFromIndex(newIndex) is AdvancedTabItem newContainer)
                    newContainer.DragSortOrder = tabItem.DragSortOrder;
                // Reinserting the item makes a new container, so the selection is set again and
                // focus is restored.
                this.tabControl.SelectedItem = item;
                this.tabControl.FocusSelectedTab();
            }
            else if (this.tabControl.Items.Count > 0)
            {
                object? previousItem = index > 0 ? this.tabControl.ItemFromContainer(tabItems[index - 1]) : null;
                object? item = this.tabControl.ItemFromContainer(tabItem);
                if (item == null)
                    return;
                int oldIndex = this.tabControl.Items.IndexOf(item);
                int newIndex = previousItem != null ? this.tabControl.Items.IndexOf(previousItem) + 1 : 0;
                if (oldIndex == -1 || newIndex == -1 || oldIndex == newIndex)
                    return;
                // The tab is marked as reordering around the remove and insert and unmarked afterwards.
                // The two calls must stay paired across the move.
                tabItem.SetIsReordering(true);
                tabItem.IsLoadAnimationEnabled = false;
                newIndex += newIndex > oldIndex ? -1 : 0;
                this.tabControl.Items.RemoveAt(oldIndex);
                this.tabControl.Items.Insert(newIndex, item);
                if (this.tabControl.ContainerFromIndex(newIndex) is AdvancedTabItem newContainer)
                    newContainer.DragSortOrder = tabItem.DragSortOrder;
                this.tabControl.SelectedItem = item;
                this.tabControl.FocusSelectedTab();
                tabItem.SetIsReordering(false);
            }
        }

        private void Release()
        {
            this.StopTracking(true);
            this.tabControl.AnimateNewTabButtonOpacity(1.0);
            this.tabControl.tabDragController = null;
        }

        private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
        {
            this.EndDrag(false, true);
        }

        private void OnPointerMoved(object? sender, PointerEventArgs e)
        {
            this.UpdateDrag(e);
        }

        private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            this.EndDrag(false, true);
        }

        private void UpdateDrag(PointerEventArgs e)
        {
            AdvancedTabItem? draggedTab = this.draggedTabItem;
            if (draggedTab == null)
                return;

            Point position = e.GetPosition(this.relativeTo ?? this.tabPanel);
            Point delta = position - this.startPosition;
            // A drag only starts after the pointer moves more than 10 px on either axis, and only
            // when reordering is allowed. A plain click never detaches the tab.
            if (!this.isDragging && this.CanReorder && (Math.Abs(delta.X) > 10.0 || Math.Abs(delta.Y) > 10.0))
            {
                this.isDragging = true;
                // The new-tab button fades out while a tab is dragged. Release fades it back to 1.
                this.tabControl.AnimateNewTabButtonOpacity(0.0);
            }
            if (!this.isDragging)
                return;

            // The threshold is measured against the root visual, which stays put while the panel
            // rearranges. Layout math needs panel coordinates, so the position is re-read here.
            if (this.relativeTo != this.tabPanel)
                position = e.GetPosition(this.tabPanel);

            // The hand-off request is raised at most once per drag, because hasLeftTabPanel
            // latches.
            if (!this.hasLeftTabPanel)
            {
                // With a single tab there is nothing to reorder, so any detached drag asks for a
                // hand-off right away.
                bool requestDrag = this.tabControl.Items.Count == 1;
                if (!requestDrag)
                {
                    // The panel bounds grow by 10 px on every side, so small overshoots past the
                    // strip do not count as leaving it.
                    Rect hitBounds = new Rect(-10.0, -10.0, this.tabPanel.Bounds.Width + 20.0, this.tabPanel.Bounds.Height + 20.0);
                    requestDrag = !hitBounds.Contains(position);
                }
                if (requestDrag)
                {
                    this.hasLeftTabPanel = true;
                    PointerDragEventArgs? dragEventArgs = this.tabControl.OnTabDragRequested(this.pointerPressedEventArgs!, draggedTab, (Vector)delta, this.startScreenPosition);
                    // A hand-off counts only when a handler cancels and also supplies a completion
                    // callback. Without both, local reordering continues.
                    if (dragEventArgs != null && dragEventArgs.Cancel)
                    {
                        Action? completionCallback = dragEventArgs.CompletionCallback;
                        if (completionCallback != null)
                        {
                            // The drag ends as handed off, so no local reorder is applied. The
                            // callback runs only after tracking stops and the controller has been
                            // released.
                            this.EndDrag(true, dragEventArgs.IsEnabled);
                            completionCallback();
                            return;
                        }
                    }
                }
            }

            Orientation orientation = this.tabControl.GetTabOrientation();
            // The offset is the pointer position minus where the pointer sat inside the tab at
            // press. The tab's edge therefore follows the pointer without jumping.
            this.dragOffset = orientation == Orientation.Horizontal ? position.X - this.pointerOffset.X : position.Y - this.pointerOffset.Y;
            Tuple<double, double> extentRange = this.tabPanel.GetKindRange(draggedTab.LayoutKind);
            double draggedExtent = orientation != Orientation.Horizontal ? draggedTab.Bounds.Height : draggedTab.Bounds.Width;
            // Keeps the dragged tab inside the range its layout kind occupies. Example: a range of
            // (0, 300) with a tab 80 wide clamps the offset to 0..220.
            this.dragOffset = Math.Max(extentRange.Item1, Math.Min(extentRange.Item2 - draggedExtent, this.dragOffset));

            AdvancedTabItem[] tabItems = this.tabPanel.GetTabItemElements(draggedTab.LayoutKind).ToArray<AdvancedTabItem>();
            for (int index = 0; index < tabItems.Length; index++)
            {
                AdvancedTabItem tabItem = tabItems[index];
                if (tabItem == draggedTab)
                    continue;

                Rect tabBounds = QuaneniaSoftware.UI.Avalonia.Controls.Primitives.AnimatedPanelBase.GetArrangeBounds(tabItem);
                bool isOverTab;
                bool isInNearPart;
                if (orientation == Orientation.Horizontal)
                {
                    // A tab that sorts at or after this one is tested with its leading edge. One
                    // that sorts before is tested with its trailing edge, so the edge that faces
                    // the neighbour decides the hit.
                    if (draggedTab.DragSortOrder >= tabItem.DragSortOrder)
                    {
                        position = position.WithX(this.dragOffset);
                        isOverTab = tabBounds.Contains(position);
                        // Leading-edge tests use 40% of the neighbour's extent as the near part.
                        // Example: a neighbour at X=100 with width 50 has its near part below
                        // X=120.
                        isInNearPart = position.X < tabBounds.X + tabBounds.Width * 0.4;
                    }
                    else
                    {
                        position = position.WithX(this.dragOffset + draggedTab.Bounds.Width);
                        isOverTab = tabBounds.Contains(position);
                        // Trailing-edge tests use 60% of the neighbour's extent, so a swap needs
                        // the edge to cross past the middle in either direction. Example: X=100,
                        // width 50 gives a near part below X=130.
                        isInNearPart = position.X < tabBounds.X + tabBounds.Width * 0.6;
                    }
                }
                else
                {
                    if (draggedTab.DragSortOrder >= tabItem.DragSortOrder)
                    {
                        position = position.WithY(this.dragOffset);
                        isOverTab = tabBounds.Contains(position);
                        isInNearPart = position.Y < tabBounds.Y + tabBounds.Height * 0.4;
                    }
                    else
                    {
                        position = position.WithY(this.dragOffset + draggedTab.Bounds.Height);
                        isOverTab = tabBounds.Contains(position);
                        isInNearPart = position.Y < tabBounds.Y + tabBounds.Height * 0.6;
                    }
                }

                if (!isOverTab)
                    continue;

                int fromOrder = draggedTab.DragSortOrder;
                bool isMovingForward = fromOrder < tabItem.DragSortOrder;
                // Target order for the dragged tab. Moving forward, it lands just before the
                // hovered tab while in its near part, otherwise on it. Moving backward, it lands
                // on the hovered tab while in its near part, otherwise just after it. Example
                // forward: dragged order 1, hovered order 3. In the near part toOrder is 2, past
                // it toOrder is 3. Example backward: dragged order 4, hovered order 1. In the near
                // part toOrder is 1, past it toOrder is 2.
                int toOrder = tabItem.DragSortOrder + (isMovingForward ? (isInNearPart ? -1 : 0) : (!isInNearPart ? 1 : 0));
                if (fromOrder == toOrder)
                    continue;

                // Shifts the tabs between the old and new slots by one so the sort orders stay a
                // permutation without duplicates. The loop position stands in for the current sort
                // order. Example: moving from 1 to 3 sets the dragged tab to 3 and decrements the
                // entries at 2 and 3 to 1 and 2.
                for (int orderIndex = 0; orderIndex < tabItems.Length; orderIndex++)
                {
                    if (orderIndex == fromOrder)
                        tabItems[orderIndex].DragSortOrder = toOrder;
                    else if (isMovingForward)
                    {
                        if (orderIndex > fromOrder && orderIndex <= toOrder)
                            tabItems[orderIndex].DragSortOrder--;
                    }
                    else if (orderIndex >= toOrder && orderIndex < fromOrder)
                        tabItems[orderIndex].DragSortOrder++;
                }
                // At most one swap is applied per pointer move. The next move event re-evaluates
                // against the new orders.
                break;
            }

            this.tabControl.UpdateTabPanelLayout(false);
        }

        private void StopTracking(bool releaseCapture = true)
        {
            this.pointerPressedEventArgs = null;
            this.startScreenPosition = null;
            if (this.pointer == null)
                return;
            // Handlers are detached from the element they were attached to.
            IInputElement? captured = this.captureTarget;
            this.captureTarget = null;
            if (captured != null)
            {
                if (captured is InputElement inputElement)
                    inputElement.PointerCaptureLost -= new EventHandler<PointerCaptureLostEventArgs>(this.OnPointerCaptureLost);
                captured.PointerMoved -= new EventHandler<PointerEventArgs>(this.OnPointerMoved);
                captured.PointerReleased -= new EventHandler<PointerReleasedEventArgs>(this.OnPointerReleased);
            }
            // Capture is left in place when the caller asks, for example when it has already been
            // lost.
            if (releaseCapture)
                this.pointer.Capture(null);
            this.pointer = null;
        }

        private void EndDrag(bool isHandedOff, bool releaseCapture = true)
        {
            AdvancedTabItem? reorderedTabItem = null;
            if (this.draggedTabItem != null)
            {
                // Read before the flags are cleared, since DetachedTab is only non-null while
                // isDragging is true.
                AdvancedTabItem? detachedTab = this.DetachedTab;
                // The visual order is captured before the state reset. ApplyReorder derives the
                // new position from this order.
                AdvancedTabItem[] tabItems = this.tabPanel.GetTabItemElements(null).ToArray<AdvancedTabItem>();
                this.draggedTabItem = null;
                this.startPosition = default(Point);
                this.isDragging = false;
                this.relativeTo = null;
                if (detachedTab != null)
                {
                    if (!isHandedOff)
                    {
                        this.ApplyReorder(tabItems, detachedTab);
                        reorderedTabItem = detachedTab;
                    }
                    // Forces a synchronous layout so the tab has its final bounds before it is
                    // brought into view.
                    this.tabControl.UpdateTabPanelLayout(true);
                    this.tabControl.BringTabIntoView(detachedTab);
                }
                this.StopTracking(releaseCapture);
            }
            // Release runs whether or not a tab was being dragged, so the controller reference is
            // always dropped.
            this.Release();
            // The reordered event is raised last, after capture and controller state are gone, so
            // handlers see a settled control.
            if (reorderedTabItem != null)
                this.tabControl.OnTabDragReordered(reorderedTabItem);
        }

        /// <summary>
        /// Gets the tab item that is being dragged, if a drag is in progress.
        /// </summary>
        public AdvancedTabItem? DetachedTab => this.isDragging ? this.draggedTabItem : null;

        public double GetDragOffset() => this.dragOffset;

        public bool IsDetached() => this.isDragging;

        public static TabDragTracker? BeginDrag(AdvancedTabItem tabItem, PointerPressedEventArgs e)
        {
            AdvancedTabControl? tabControl = tabItem.GetTabControl();
            if (tabControl == null)
                return null;
            // Only one drag controller may be live per control, so any earlier one is released
            // first.
            tabControl.tabDragController?.Release();
            AdvancedTabPanel? panel = tabControl.TabPanel;
            if (panel == null)
                return null;
            TabDragTracker controller = new TabDragTracker(tabControl, panel, tabItem);
            // The start point is measured relative to the visual root, so later panel rearranges
            // do not skew the threshold.
            controller.relativeTo = panel.GetVisualRoot() as Visual ?? panel;
            controller.startPosition = e.GetPosition(controller.relativeTo);
            controller.pointerOffset = e.GetPosition(tabItem);
            controller.StartTracking(e);
            tabControl.tabDragController = controller;
            // The method always returns null. Callers reach the controller through the
            // TabDragController property.
            return null;
        }
    }

    /// <summary>
    /// Provides settings used by the control template of an <see cref="AdvancedTabControl"/>.
    /// </summary>
    public class AdvancedTabControlTemplateSettings : AvaloniaObject
    {
        internal static readonly StyledProperty<bool> RequiresFarTabSquareCornerProperty =
            AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, bool>("RequiresFarTabSquareCorner");

        internal static readonly StyledProperty<bool> RequiresNearTabSquareCornerProperty =
            AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, bool>("RequiresNearTabSquareCorner");

        /// <summary>
        /// Identifies the RotatedBorderThickness property.
        /// </summary>
        public static readonly StyledProperty<Thickness> RotatedBorderThicknessProperty =
            AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedBorderThickness));

        /// <summary>
        /// Identifies the RotatedCornerRadius property.
        /// </summary>
        public static readonly StyledProperty<CornerRadius> RotatedCornerRadiusProperty =
            AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, CornerRadius>(
                nameof(RotatedCornerRadius),
                coerce: new Func<AvaloniaObject, CornerRadius, CornerRadius>(AdvancedTabControlTemplateSettings.CoerceRotatedCornerRadius));

        /// <summary>
        /// Identifies the RotatedHighlightThickness property.
        /// </summary>
        public static readonly StyledProperty<Thickness> RotatedHighlightThicknessProperty =
            AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedHighlightThickness));

        /// <summary>
        /// Identifies the RotatedPadding property.
        /// </summary>
        public static readonly StyledProperty<Thickness> RotatedPaddingProperty =
            AvaloniaProperty.Register<AdvancedTabControlTemplateSettings, Thickness>(nameof(RotatedPadding));

        private readonly AdvancedTabControl owner;

        static AdvancedTabControlTemplateSettings()
        {
            // The corner radius is coerced again whenever any input to CoerceRotatedCornerRadius
            // changes.
            RequiresFarTabSquareCornerProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, e) => x.CoerceValue(RotatedCornerRadiusProperty));
            RequiresNearTabSquareCornerProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, e) => x.CoerceValue(RotatedCornerRadiusProperty));
            RotatedHighlightThicknessProperty.Changed.AddClassHandler<AdvancedTabControlTemplateSettings>((x, e) => x.CoerceValue(RotatedCornerRadiusProperty));
        }

        internal AdvancedTabControlTemplateSettings(AdvancedTabControl tabControl)
        {
            this.owner = tabControl;
        }

        private static CornerRadius CoerceRotatedCornerRadius(AvaloniaObject obj, CornerRadius value)
        {
            if (!(obj is AdvancedTabControlTemplateSettings settings))
                return value;

            // The near and far tab corners map to different physical corners for each strip
            // placement. Example: with Top, near is TopLeft and far is TopRight.
            switch (settings.owner.TabStripPlacement)
            {
                case Dock.Left:
                    if (settings.RequiresNearTabSquareCorner)
                        value = new CornerRadius(0.0, value.TopRight, value.BottomRight, value.BottomLeft);
                    if (settings.RequiresFarTabSquareCorner)
                        value = new CornerRadius(value.TopLeft, value.TopRight, value.BottomRight, 0.0);
                    break;
                case Dock.Right:
                    if (settings.RequiresNearTabSquareCorner)
                        value = new CornerRadius(value.TopLeft, 0.0, value.BottomRight, value.BottomLeft);
                    if (settings.RequiresFarTabSquareCorner)
                        value = new CornerRadius(value.TopLeft, value.TopRight, 0.0, value.BottomLeft);
                    break;
                case Dock.Top:
                    if (settings.RequiresNearTabSquareCorner)
                        value = new CornerRadius(0.0, value.TopRight, value.BottomRight, value.BottomLeft);
                    if (settings.RequiresFarTabSquareCorner)
                        value = new CornerRadius(value.TopLeft, 0.0, value.BottomRight, value.BottomLeft);
                    break;
                // The default branch covers Bottom, where near is BottomLeft and far is
                // BottomRight.
                default:
                    if (settings.RequiresNearTabSquareCorner)
                        value = new CornerRadius(value.TopLeft, value.TopRight, value.BottomRight, 0.0);
                    if (settings.RequiresFarTabSquareCorner)
                        value = new CornerRadius(value.TopLeft, value.TopRight, 0.0, value.BottomLeft);
                    break;
            }

            // A highlight on any side squares both corners on that side, whatever the
            // square-corner flags say.
            Thickness highlightThickness = settings.RotatedHighlightThickness;
            if (highlightThickness.Left > 0.0)
                value = new CornerRadius(0.0, value.TopRight, value.BottomRight, 0.0);
            if (highlightThickness.Top > 0.0)
                value = new CornerRadius(0.0, 0.0, value.BottomRight, value.BottomLeft);
            if (highlightThickness.Right > 0.0)
                value = new CornerRadius(value.TopLeft, 0.0, 0.0, value.BottomLeft);
            if (highlightThickness.Bottom > 0.0)
                value = new CornerRadius(value.TopLeft, value.TopRight, 0.0, 0.0);
            return value;
        }

        internal bool RequiresFarTabSquareCorner
        {
            get => this.GetValue<bool>(RequiresFarTabSquareCornerProperty);
            set => this.SetValue<bool>(RequiresFarTabSquareCornerProperty, value);
        }

        internal bool RequiresNearTabSquareCorner
        {
            get => this.GetValue<bool>(RequiresNearTabSquareCornerProperty);
            set => this.SetValue<bool>(RequiresNearTabSquareCornerProperty, value);
        }

        /// <summary>
        /// Gets or sets the border thickness, rotated for the tab strip placement.
        /// </summary>
        /// <value>The border thickness, rotated for the tab strip placement.</value>
        public Thickness RotatedBorderThickness
        {
            get => this.GetValue<Thickness>(RotatedBorderThicknessProperty);
            set => this.SetValue<Thickness>(RotatedBorderThicknessProperty, value);
        }

        /// <summary>
        /// Gets or sets the corner radius, adjusted for square tab corners and the highlight thickness.
        /// </summary>
        /// <value>The corner radius, adjusted for square tab corners and the highlight thickness.</value>
        public CornerRadius RotatedCornerRadius
        {
            get => this.GetValue<CornerRadius>(RotatedCornerRadiusProperty);
            set => this.SetValue<CornerRadius>(RotatedCornerRadiusProperty, value);
        }

        /// <summary>
        /// Gets or sets the highlight thickness, rotated for the tab strip placement.
        /// </summary>
        /// <value>The highlight thickness, rotated for the tab strip placement.</value>
        public Thickness RotatedHighlightThickness
        {
            get => this.GetValue<Thickness>(RotatedHighlightThicknessProperty);
            set => this.SetValue<Thickness>(RotatedHighlightThicknessProperty, value);
        }

        /// <summary>
        /// Gets or sets the padding, rotated for the tab strip placement.
        /// </summary>
        /// <value>The padding, rotated for the tab strip placement.</value>
        public Thickness RotatedPadding
        {
            get => this.GetValue<Thickness>(RotatedPaddingProperty);
            set => this.SetValue<Thickness>(RotatedPaddingProperty, value);
        }
    }

    #endregion
}
