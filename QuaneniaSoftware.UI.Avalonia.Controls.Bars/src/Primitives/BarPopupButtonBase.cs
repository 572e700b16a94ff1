using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;
using Avalonia;
using Avalonia.Automation;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia;
using QuaneniaSoftware.UI.Avalonia.Input;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// Defines a base class for a control that has a <see cref="BarMenuGallery"/> for its <see cref="MenuBase.Items"/> with a drop-down popup and an optional keyboard shortcut label.
/// </summary>
[PseudoClasses(":pressed", ":pointerover-indicator", ":flyout-open", ":layout-mode-classic",
  ":layout-mode-simplified")]
[TemplatePart("PART_Popup", typeof(Popup))]
[TemplatePart("PART_PopupToggle", typeof(IInputElement))]
public abstract class BarPopupButtonBase : MenuBase, ICommandSource
{
  /// <summary>
  /// Identifies the <see cref="CanEffectivelyExecute"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<bool> CanEffectivelyExecuteProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(CanEffectivelyExecute),
      defaultValue: true);

  /// <summary>
  /// Identifies the <see cref="CanEffectivelyOpenPopup"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<bool> CanEffectivelyOpenPopupProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(CanEffectivelyOpenPopup),
      defaultValue: true);

  /// <summary>
  /// Identifies the <see cref="Command"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<ICommand?> CommandProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, ICommand?>(nameof(Command), enableDataValidation: true);

  /// <summary>
  /// Identifies the <see cref="CommandParameter"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<object?> CommandParameterProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, object?>(nameof(CommandParameter));

  private readonly static QuaneniaSoftware.Logging.Logger logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(typeof(BarPopupButtonBase));

  /// <summary>
  /// Identifies the <see cref="HasLabel"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<bool> HasLabelProperty
    = BarControlService.HasLabelProperty.AddOwner<BarPopupButtonBase>();

  /// <summary>
  /// Identifies the <see cref="IsPointerOverPopupToggle"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<bool> IsPointerOverPopupToggleProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, bool>(nameof(IsPointerOverPopupToggle));

  /// <summary>
  /// Identifies the <see cref="IsPressed"/> dependency property.
  /// </summary>
  public static readonly DirectProperty<BarPopupButtonBase, bool> IsPressedProperty =
    AvaloniaProperty.RegisterDirect<BarPopupButtonBase, bool>(nameof(IsPressed), b => b.IsPressed);

  /// <summary>
  /// Identifies the <see cref="KeyTipText"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<string?> KeyTipTextProperty
    = KeyTipService.KeyTipTextProperty.AddOwner<BarPopupButtonBase>();

  /// <summary>
  /// Identifies the <see cref="Label"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<string?> LabelProperty
    = BarControlService.LabelProperty.AddOwner<BarPopupButtonBase>();

  /// <summary>
  /// Identifies the <see cref="ParentGalleryMinWidth"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<double> ParentGalleryMinWidthProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, double>(nameof(ParentGalleryMinWidth));

  /// <summary>
  /// Identifies the <see cref="PopupIndicatorTemplate"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<IDataTemplate?> PopupIndicatorTemplateProperty
    = AvaloniaProperty.Register<BarPopupButtonBase, IDataTemplate?>(nameof(PopupIndicatorTemplate));

  /// <summary>
  /// Identifies the <see cref="PopupOpeningCommand"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<ICommand?> PopupOpeningCommandProperty =
    AvaloniaProperty.Register<BarPopupButtonBase, ICommand?>(nameof(PopupOpeningCommand), enableDataValidation: true);

  /// <summary>
  /// Identifies the <see cref="Opening"/> routed event.
  /// </summary>
  public static readonly RoutedEvent<CancelRoutedEventArgs> OpeningEvent
    = RoutedEvent.Register<BarPopupButtonBase, CancelRoutedEventArgs>(nameof(Opening), RoutingStrategies.Bubble);

  /// <summary>
  /// Occurs just before the popup is shown.
  /// </summary>
  public event EventHandler<CancelRoutedEventArgs> Opening {
    add {
      this.AddHandler(BarPopupButtonBase.OpeningEvent, value);
    }
    remove {
      this.RemoveHandler(BarPopupButtonBase.OpeningEvent, value);
    }
  }

  private IDisposable? popupTogglePointerOverSubscription;
  private bool isPressed;
  private IInputElement? popupToggle;
  private DateTime? lastClosedAt;
  private Popup? popup;
  internal bool WasPopupOpenedWithKeyboard { get; set; } = false;

  /// <summary>
  /// Initializes static members of the <see cref="BarPopupButtonBase"/> class.
  /// </summary>
  static BarPopupButtonBase() {
    // Focusable by default so keyboard handling in OnKeyDown and OnKeyUp can reach the button.
    FocusableProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

    BarControlService.IsMenuItemHostProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

    ItemsPanelProperty.OverrideDefaultValue<BarPopupButtonBase>(
      new FuncTemplate<Panel?>(() => new BarMenuPanel()));

    // CanExecuteChanged subscriptions follow Command changes; a CommandParameter change reruns the
    // can-execute check because the result may depend on the parameter.
    CommandProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.CommandPropertyCore(e);
    });
    CommandParameterProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.CanExecuteChanged(x, EventArgs.Empty);
    });

    // Either effective flag feeds IsEnabledCore, so a change to either must refresh the enabled
    // state.
    CanEffectivelyExecuteProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.UpdateIsEffectivelyEnabled();
    });

    CanEffectivelyOpenPopupProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.UpdateIsEffectivelyEnabled();
    });

    // Open and close also trigger focus and automation updates through OnIsOpenChanged.
    IsOpenProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.OnIsOpenChanged();
    });

    IsPointerOverPopupToggleProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.SetupPseudoClasses();
    });

    IsPressedProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.SetupPseudoClasses();
    });

    // Galleries size their panels from this width, so their layouts are invalidated when it
    // changes.
    ParentGalleryMinWidthProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      BarsHelper.ExecuteOnItemsControlChildren<BarMenuGallery>(x, gallery => {
        gallery.InvalidateItemsHostPanelLayouts();
      });
    });

    PopupOpeningCommandProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.PopupOpeningCommandPropertyCore(e);
    });

    // The layout-mode pseudo classes follow the ribbon layout mode.
    Ribbon.LayoutModeProperty.Changed.AddClassHandler<BarPopupButtonBase>(delegate (BarPopupButtonBase x, AvaloniaPropertyChangedEventArgs e) {
      x.SetupPseudoClasses();
    });

    KeyTipService.KeyTipInvokedEvent.AddClassHandler<BarPopupButtonBase>(KeyTipInvokedHandler);
    KeyTipService.KeyTipOpeningEvent.AddClassHandler<BarPopupButtonBase>(KeyTipOpeningHandler);

    // Always visible
    BarControlService.IsLabelVisibleProperty.OverrideDefaultValue<BarPopupButtonBase>(true);

    // Helps with accessibility
    AutomationProperties.AccessibilityViewProperty.OverrideDefaultValue<BarPopupButtonBase>(AccessibilityView.Control);
    // Reported to assistive technology as a button and kept in the control view.
    AutomationProperties.ControlTypeOverrideProperty.OverrideDefaultValue<BarPopupButtonBase>(AutomationControlType.Button);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="BarPopupButtonBase"/> class.
  /// </summary>
  protected BarPopupButtonBase() {
    QuaneniaSoftware.Properties.Bars.AssemblyInfo.Instance.ValidateLicense(this);
  }

  void ICommandSource.CanExecuteChanged(object? sender, EventArgs e)
    => this.CanExecuteChanged(sender, e);

  /// <summary>
  /// Does nothing unless the popup is open. Search order: the first focusable, visible, enabled
  /// menu item or non-empty gallery wins, and a gallery offers its selected item before its first
  /// enabled item.
  /// </summary>
  private void ActivateFirstButton() {
    if (this.Popup?.IsOpen != true)
      return;

    // Try and focus the first enabled menu item or gallery item
    for (int index = 0; index < this.Items.Count; index++) {
      var container = this.ContainerFromIndex(index);
      if (container is MenuItem menuItem) {
        if (menuItem.Focusable && menuItem.IsVisible && menuItem.IsEnabled) {
          using (logger?.BeginScope()) {
            menuItem.Focus(NavigationMethod.Tab);
          }
          return;
        }
      } else if (container is BarMenuGallery gallery && gallery.Items.Any() && gallery.IsVisible && gallery.IsEnabled) {
        // Prefer the selected item
        if (gallery.SelectedItem != null
            && gallery.ContainerFromItem(gallery.SelectedItem) is BarGalleryItem selectedContainer
            && selectedContainer.IsEnabled) {
          using (logger?.BeginScope()) {
            selectedContainer.Focus(NavigationMethod.Tab);
          }
          return;
        }

        // Otherwise use the first item that is enabled
        for (int galleryIndex = 0; galleryIndex < gallery.Items.Count; galleryIndex++) {
          if (gallery.ContainerFromIndex(galleryIndex) is BarGalleryItem itemContainer
              && itemContainer.IsEnabled) {
            using (logger?.BeginScope()) {
              itemContainer.Focus(NavigationMethod.Tab);
            }
            return;
          }
        }
      }
    }

    // Still no luck, try the first focusable element in the popup
    var popupChild = this.Popup.Child;
    var child = popupChild != null
      ? popupChild.GetLogicalDescendants()
          .OfType<Control>()
          .Where(c => c.Focusable && c.IsTabStop)
          .FirstOrDefault()
      : null;

    if (child == null)
      return;

    // KeyTip mode is stopped before focusing a generic descendant; the menu item and gallery
    // branches above return without doing this.
    KeyTipService.Current.EnsureKeyTipModeStopped();

    using (logger?.BeginScope()) {
      child.Focus(NavigationMethod.Tab);
    }
  }

  private IEnumerable<MenuItem> MenuItems
    => this.GetRealizedContainers().OfType<MenuItem>();

  private void CanExecuteChanged(object? sender, EventArgs e)
    => this.UpdateEnabledProperties();

  private void CommandPropertyCore(AvaloniaPropertyChangedEventArgs e) {
    // CanExecuteChanged handlers are only moved while attached; when detached,
    // OnAttachedToLogicalTree subscribes the current value later, so subscribing here too would
    // double it.
    if (((ILogical)this).IsAttachedToLogicalTree) {
      // Switching out the command needs to unsubscribe
      var oldAndNewValue = e.GetOldAndNewValue<ICommand?>();
      if (oldAndNewValue.Item1 != null)
        oldAndNewValue.Item1.CanExecuteChanged -= this.CanExecuteChanged;
      if (oldAndNewValue.Item2 != null)
        oldAndNewValue.Item2.CanExecuteChanged += this.CanExecuteChanged;
    }

    this.UpdateEnabledProperties();
  }

  private static void KeyTipInvokedHandler(object? sender, RoutedEventArgs e) {
    if (sender is not BarPopupButtonBase b)
      return;
    b.OnKeyTipInvoked((KeyTipInvokedEventArgs)e);
  }

  private static void KeyTipOpeningHandler(object? sender, RoutedEventArgs e) {
    if (sender is not BarPopupButtonBase b)
      return;
    b.OnKeyTipOpening((KeyTipOpeningEventArgs)e);
  }

  private void OnIsOpenChanged() {
    // The focus and automation work is deferred to Loaded priority so the popup content has been
    // created and laid out before focus moves into it or its children are reported.
    Dispatcher.UIThread.InvokeAsync(delegate {
      // Initialize focus
      if (this.IsOpen) {
        // A keyboard open moves focus onto the first usable item so arrow keys work at once, while
        // a pointer open only focuses the items panel or this control.
        if (this.WasPopupOpenedWithKeyboard) {
          this.ActivateFirstButton();
        } else {
          // Need to steal focus since opened from mouse event
          this.SetFocusForPopupTogglePointerPressed();
        }
      }

      // The cached automation children are reset because the popup items change with each open,
      // then the expand or collapse state is announced to match IsOpen.
      var peer = ControlAutomationPeer.FromElement(this) as Automation.Peers.BarPopupButtonBaseAutomationPeer;
      peer?.ResetChildrenCache();
      peer?.RaiseExpandCollapseStatePropertyChangedAutomationEvent(this.IsOpen);
    }, DispatcherPriority.Loaded);
  }

  private void PopupPressed(object? sender, PointerPressedEventArgs e) {
    if (!this.CanEffectivelyOpenPopup)
      return;

    var currentPoint = e.GetCurrentPoint(this);
    var properties = currentPoint.Properties;

    // Left button?
    if (!properties.IsLeftButtonPressed)
      return;

    // The pressed visual is cleared because a press on the toggle opens or closes the popup rather
    // than acting as a click.
    this.IsPressed = false;

    // A press right after the popup closed likely closed it, so don't reopen
    var milliseconds = this.lastClosedAt.HasValue
      ? DateTime.Now.Subtract(this.lastClosedAt.Value).TotalMilliseconds
      : double.MaxValue;
    // A press within 200 ms of the last close is treated as the same click that dismissed the
    // popup through light dismiss, so it is not reopened; for example, a close at t=0 and a press
    // at t=150 ms stays closed, while a press at t=250 ms toggles. With no recorded close the gap
    // counts as double.MaxValue, so the first press always toggles.
    if (milliseconds >= 200) {
      this.TogglePopup();
    } else if (!this.IsOpen) {
      // When the press fell inside the 200 ms window and the popup is already closed, focus goes
      // back to the main focus scope instead of staying on the button.
      BarsFocusManager.RestoreFocusToMainFocusScope(this);
    }

    e.Handled = true;
  }

  private void PopupOpeningCommandPropertyCore(AvaloniaPropertyChangedEventArgs e) {
    // Same rule as for Command: subscriptions are only swapped while attached to the logical tree.
    if (((ILogical)this).IsAttachedToLogicalTree) {
      // Switching out the command needs to unsubscribe
      var oldAndNewValue = e.GetOldAndNewValue<ICommand?>();
      if (oldAndNewValue.Item1 != null)
        oldAndNewValue.Item1.CanExecuteChanged -= this.CanExecuteChanged;
      if (oldAndNewValue.Item2 != null)
        oldAndNewValue.Item2.CanExecuteChanged += this.CanExecuteChanged;
    }

    this.UpdateEnabledProperties();
  }

  private void RaiseClosedEvent() {
    var closedEventArgs = new RoutedEventArgs(MenuBase.ClosedEvent, this);
    this.OnClosed(closedEventArgs);
  }

  private void RaiseOpenedEvent() {
    // Publish opened
    var openedEventArgs = new RoutedEventArgs(MenuBase.OpenedEvent, this);
    this.OnOpened(openedEventArgs);
  }

  /// <summary>
  /// Order matters: placement is updated and the opening command runs before handlers see the
  /// Opening event, and the root bar control is asked last. Returns false when either the event or
  /// the root bar control cancels.
  /// </summary>
  private bool RaiseOpeningEvent() {
    this.UpdatePopupPlacement();

    CommandHelper.Invoke(this.PopupOpeningCommand, this.CommandParameter, CommandOperation.Execute);

    var openingEventArgs = new CancelRoutedEventArgs(BarPopupButtonBase.OpeningEvent, this);
    this.OnOpening(openingEventArgs);
    if (openingEventArgs.Cancel)
      return false;

    // The root bar control can cancel the show
    var rootBarControl = BarControlService.GetRootBarControl(this);
    if (rootBarControl != null) {
      // A false from the root bar control cancels the open even though no handler set Cancel.
      openingEventArgs.Cancel = !rootBarControl.NotifyMenuOpening(this);
    }

    return !openingEventArgs.Cancel;
  }

  private void SetupPseudoClasses() {
    var layoutMode = Ribbon.GetLayoutMode(this);
    this.PseudoClasses.SetWorkaround(":layout-mode-classic", layoutMode == RibbonLayoutMode.Classic);
    this.PseudoClasses.SetWorkaround(":layout-mode-simplified", layoutMode == RibbonLayoutMode.Simplified);

    this.PseudoClasses.SetWorkaround(":pointerover-indicator", this.IsPointerOverPopupToggle);
    this.PseudoClasses.SetWorkaround(":pressed", this.IsPressed);
    this.PseudoClasses.SetWorkaround(":flyout-open", this.IsOpen);
  }

  /// <summary>
  /// Gets the popup button's peer element.
  /// </summary>
  /// <value>The popup button's peer <see cref="Popup"/> element.</value>
  internal Popup? Popup {
    get => this.popup;
    private set => this.popup = value;
  }

  /// <summary>
  /// Gets or sets the element that features the handlers the popup should toggle.
  /// </summary>
  /// <value>The element that features the handlers the popup should toggle.</value>
  [SuppressMessage("CodeQuality", "IDE0052:Remove unread private members")]
  private IInputElement? PopupToggle {
    get => this.popupToggle;
    set {
      if (this.popupToggle == value)
        return;

      // The old pointer-over binding and press handler are dropped before the new element is
      // attached, so only one template part ever drives the toggle state.
      this.popupTogglePointerOverSubscription?.Dispose();
      this.popupTogglePointerOverSubscription = null;
      if (this.popupToggle != null) {
        this.popupToggle.PointerPressed -= this.PopupPressed;
      }

      this.popupToggle = value;

      if (this.popupToggle != null) {
        this.popupToggle.PointerPressed += this.PopupPressed;

        // IsPointerOverPopupToggle mirrors the toggle part's IsPointerOver one way; the pointer
        // handlers read it to leave presses on the toggle to PopupPressed.
        this.popupTogglePointerOverSubscription
          = this.BindToProperty(
            BarPopupButtonBase.IsPointerOverPopupToggleProperty,
            this.popupToggle,
            InputElement.IsPointerOverProperty,
            BindingMode.OneWay);
      }
    }
  }

  /// <summary>
  /// Gets a value indicating whether the control can be executed.
  /// </summary>
  /// <value><see langword="true"/> if the control can be executed; otherwise, <see langword="false"/>.</value>
  public bool CanEffectivelyExecute {
    get => this.GetValue<bool>(BarPopupButtonBase.CanEffectivelyExecuteProperty);
    protected set => this.SetValue<bool>(BarPopupButtonBase.CanEffectivelyExecuteProperty, value);
  }

  /// <summary>
  /// Gets a value indicating whether the popup can be opened.
  /// </summary>
  /// <value><see langword="true"/> if the popup can be opened; otherwise, <see langword="false"/>.</value>
  public bool CanEffectivelyOpenPopup {
    get => this.GetValue<bool>(BarPopupButtonBase.CanEffectivelyOpenPopupProperty);
    protected set => this.SetValue<bool>(BarPopupButtonBase.CanEffectivelyOpenPopupProperty, value);
  }

  /// <summary>
  /// Clears the container for the specified item override.
  /// </summary>
  /// <param name="container">The container.</param>
  protected override void ClearContainerForItemOverride(Control container) {
    // Bindings made in PrepareContainerForItemOverride are cleared before the base releases the
    // container for reuse.
    BarsHelper.ClearCommonParentElementPropertyBindings(container);

    base.ClearContainerForItemOverride(container);
  }

  /// <summary>
  /// Closes the popup button.
  /// </summary>
  public override void Close() {
    // Closing is idempotent. Child menu items are closed first so nested submenus do not outlive
    // this popup.
    if (!this.IsOpen)
      return;

    foreach (var item in this.MenuItems)
      item.Close();
    this.IsOpen = false;
    // Clears the selected item so the next open starts with no selection.
    this.SelectedIndex = -1;

    this.SetupPseudoClasses();

    this.RaiseClosedEvent();

    // Recorded after the Closed event so PopupPressed can ignore the press that caused this close.
    this.lastClosedAt = DateTime.Now;
  }

  /// <summary>
  /// Gets or sets a command that is invoked when clicked.
  /// </summary>
  /// <value>The command value.</value>
  public ICommand? Command {
    get => this.GetValue<ICommand?>(BarPopupButtonBase.CommandProperty);
    set => this.SetValue<ICommand?>(BarPopupButtonBase.CommandProperty, value);
  }

  /// <summary>
  /// Gets or sets the tag data passed with the command.
  /// </summary>
  /// <value>The command value tag.</value>
  public object? CommandParameter {
    get => this.GetValue<object?>(BarPopupButtonBase.CommandParameterProperty);
    set => this.SetValue<object?>(BarPopupButtonBase.CommandParameterProperty, value);
  }

  /// <inheritdoc />
  protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) {
    var templateSelector = BarControlService.GetItemContainerTemplateSelector(this);
    var container = (templateSelector != null)
      ? BarsHelper.CreateItemsControlContainer(templateSelector, this, item)
      : null;

    // Fallback chain: a wrapped template container, then a wrapped item, then a plain BarMenuItem,
    // so a container is always returned.
    return BarMenuControlWrapper.WrapContainer(container)
      ?? BarMenuControlWrapper.WrapItem(item)
      ?? new BarMenuItem();
  }

  /// <summary>
  /// Executes the toggle click command.
  /// </summary>
  protected internal virtual void ExecuteClickFromKeyboard() {
    this.WasPopupOpenedWithKeyboard = true;

    this.Open();
  }

  /// <summary>
  /// Gets a value indicating if there is a label.
  /// <returns><see langword="true"/> if the button has a label; otherwise, <see langword="false"/>.</returns>
  /// </summary>
  public bool HasLabel {
    get => this.GetValue<bool>(BarPopupButtonBase.HasLabelProperty);
    private set => this.SetValue<bool>(BarPopupButtonBase.HasLabelProperty, value);
  }

  /// <summary>
  /// Gets a value indicating if the item is effectively enabled, taking into account whether its parent is enabled.
  /// <returns><see langword="true"/> if the item, including its parent(s), is enabled; otherwise, <see langword="false"/>.</returns>
  /// </summary>
  protected override bool IsEnabledCore {
    // The control stays enabled while either executing or opening the popup is possible, and is
    // disabled only when IsEnabled is false or both are unavailable.
    get {
      if (!this.IsEnabled)
        return false;
      if (this.CanEffectivelyExecute)
        return true;

      return this.CanEffectivelyOpenPopup;
    }
  }

  /// <summary>
  /// Gets a value indicating whether the popup button's peer is being pointed at.
  /// </summary>
  /// <value><see langword="true"/> if the link is being pointed at; otherwise, <see langword="false"/>.</value>
  public bool IsPointerOverPopupToggle {
    get => this.GetValue<bool>(BarPopupButtonBase.IsPointerOverPopupToggleProperty);
    private set => this.SetValue<bool>(BarPopupButtonBase.IsPointerOverPopupToggleProperty, value);
  }

  /// <summary>
  /// Gets a value indicating whether the popup button's peer is pressed.
  /// </summary>
  /// <value><see langword="true"/> if the link is pressed; otherwise, <see langword="false"/>.</value>
  public bool IsPressed {
    get => this.isPressed;
    private set => this.SetAndRaise<bool>(BarPopupButtonBase.IsPressedProperty, ref this.isPressed, value);
  }

  /// <summary>
  /// Gets or sets the text to display in the KeyTip.
  /// <returns>The text to display in the KeyTip, or <see langword="null"/> if no KeyTip is available.</returns>
  /// </summary>
  public string? KeyTipText {
    get => this.GetValue<string?>(BarPopupButtonBase.KeyTipTextProperty);
    set => this.SetValue<string?>(BarPopupButtonBase.KeyTipTextProperty, value);
  }

  /// <summary>
  /// Gets or sets the label for this isntance.
  /// </summary>
  /// <value>The label for this isntance.</value>
  public string? Label {
    get => this.GetValue<string?>(BarPopupButtonBase.LabelProperty);
    set => this.SetValue<string?>(BarPopupButtonBase.LabelProperty, value);
  }

  /// <summary>
  /// Gets the maximum popup height.
  /// </summary>
  /// <value>The maximum popup height.</value>
  protected virtual double MaxPopupHeight
    => double.PositiveInfinity;

  /// <summary>
  /// Gets the minimum popup width.
  /// </summary>
  /// <value>The minimum popup width.</value>
  protected virtual double MinPopupWidth {
    get {
      // The popup is at least as wide as the button by default.
      return this.Bounds.Width;
    }
  }

  /// <summary>
  /// Determines if a direct container is needed.
  /// </summary>
  /// <param name="item">The item.</param>
  /// <param name="index">The zero-based index of the element.</param>
  /// <param name="recycleKey">The recycle key.</param>
  /// <returns><see langword="true"/> if a new container is required; otherwise, <see langword="false"/>.</returns>
  protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) {
    // Items that are already menu controls, or that the base type accepts as their own container,
    // are used directly without wrapping.
    if (!base.NeedsContainerOverride(item, index, out _) || item is AvaloniaObject b && BarControlService.GetIsMenuControl(b)) {
      // A null recycle key means the item is its own container and is never recycled.
      recycleKey = null;
      return false;
    } else {
      recycleKey = ItemsControl.DefaultRecycleKey;
      return true;
    }
  }

  /// <inheritdoc />
  protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
    base.OnApplyTemplate(e);

    this.Popup = e.NameScope.Get<Popup>("PART_Popup");
    this.PopupToggle = e.NameScope.Get<IInputElement>("PART_PopupToggle");
  }

  /// <inheritdoc />
  protected override void OnAttachedToLogicalTree(LogicalTreeAttachmentEventArgs e) {
    base.OnAttachedToLogicalTree(e);

    // Add the event only here, the event must be removed in the OnDetachedFromLogicalTree
    var hasCommand = false;
    if (this.Command != null) {
      hasCommand = true;
      this.Command.CanExecuteChanged += this.CanExecuteChanged;
    }
    if (this.PopupOpeningCommand != null) {
      hasCommand = true;
      this.PopupOpeningCommand.CanExecuteChanged += this.CanExecuteChanged;
    }

    if (hasCommand)
      this.UpdateEnabledProperties();
  }

  /// <summary>
  /// Called when the button is clicked.
  /// </summary>
  protected virtual void OnClick() {
    if (!this.IsOpen) {
      this.Open();
    }
  }

  /// <summary>
  /// Raises the closed event.
  /// </summary>
  /// <param name="e">The routed event args.</param>
  protected virtual void OnClosed(RoutedEventArgs e) {
    this.RaiseEvent(e);

    // Clear the flag
    this.WasPopupOpenedWithKeyboard = false;
  }

  /// <inheritdoc />
  protected override void OnDetachedFromLogicalTree(LogicalTreeAttachmentEventArgs e) {
    base.OnDetachedFromLogicalTree(e);

    // Remove the event only here, the event must be added in OnAttachedToLogicalTree
    if (this.Command != null)
      this.Command.CanExecuteChanged -= this.CanExecuteChanged;
    if (this.PopupOpeningCommand != null)
      this.PopupOpeningCommand.CanExecuteChanged -= this.CanExecuteChanged;
  }

  /// <summary>
  /// Called when the visual control is detached from a visual tree.
  /// </summary>
  /// <param name="e">The event args.</param>
  protected override void OnDetachedFromVisualTree(VisualTreeAttachmentEventArgs e) {
    base.OnDetachedFromVisualTree(e);

    // A popup left open after the control leaves the visual tree would have no anchor, so it is
    // closed here.
    this.Close();
  }

  /// <inheritdoc />
  protected override void OnKeyDown(KeyEventArgs e) {
    switch (e.Key) {
      case Key.Enter:
        if (!this.IsOpen) {
          this.OnClick();
          e.Handled = true;
        }
        break;

      case Key.Escape:
        if (this.IsOpen) {
          // Focus returns to this button when it lives in the main focus scope or the popup was
          // opened by keyboard; otherwise focus is handed back to the main focus scope.
          if (BarsFocusManager.IsInMainFocusScope(this) || this.WasPopupOpenedWithKeyboard)
            this.Focus(NavigationMethod.Tab);
          else
            BarsFocusManager.RestoreFocusToMainFocusScope();

          this.Close();
          e.Handled = true;
        }
        break;

      // Space only shows the pressed state on key down; the click happens on key up.
      case Key.Space:
        if (!this.IsOpen) {
          this.IsPressed = true;
          e.Handled = true;
        }
        break;

      case Key.Up:
      case Key.Down:
        // Alt+Up or Alt+Down toggles; only an open counts as keyboard-opened.
        if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
          // Alt+arrow toggles the popup
          if (!this.IsOpen)
            this.WasPopupOpenedWithKeyboard = true;
          this.TogglePopup();
          e.Handled = true;
        } else if (!e.Handled && this.IsOpen && (this.ItemsPanelRoot?.IsFocused == true)) {
          this.ActivateFirstButton();
          e.Handled = true;
        }
        break;

      default: // Do nothing
        break;
    }

    base.OnKeyDown(e);
  }

  /// <summary>
  /// Called when a KeyTip is invoked for this instance.
  /// </summary>
  /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
  protected virtual void OnKeyTipInvoked(KeyTipInvokedEventArgs e) {
    // We like to handle the fallback KeyTip manually to open the popup button
    if (e.Source != this)
      return;

    this.WasPopupOpenedWithKeyboard = true;
    this.Open();
    e.Handled = true;

    // Later KeyTips are scoped to the popup content, and leaving that scope closes the popup and
    // returns focus here.
    e.TargetScope = this.Popup?.Child;
    e.PopScopeAction = delegate {
      this.Close();
      this.Focus(NavigationMethod.Tab);
    };
  }

  /// <summary>
  /// Called when a KeyTip is about to be opened.
  /// </summary>
  /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
  protected virtual void OnKeyTipOpening(KeyTipOpeningEventArgs e) {
    // Do nothing
  }

  /// <inheritdoc />
  protected override void OnKeyUp(KeyEventArgs e) {
    // Space release clicks only while closed, pairing with the pressed state set on key down.
    if (!this.IsOpen && e.Key == Key.Space) {
      this.OnClick();
      this.IsPressed = false;
      e.Handled = true;
    }

    base.OnKeyUp(e);
  }

  /// <inheritdoc />
  protected override void OnLostFocus(RoutedEventArgs e) {
    base.OnLostFocus(e);
    // Pressed state cannot survive losing focus, or a later Space release could click
    // unexpectedly.
    this.IsPressed = false;
  }

  /// <summary>
  /// Raises the opened event.
  /// </summary>
  /// <param name="e">The routed event args.</param>
  protected virtual void OnOpened(RoutedEventArgs e) {
    this.RaiseEvent(e);
  }

  /// <summary>
  /// Raises the opening event.
  /// </summary>
  /// <param name="e">The <see cref="CancelRoutedEventArgs"/> instance containing the event data.</param>
  protected virtual void OnOpening(CancelRoutedEventArgs e) {
    // Default just passes it through
    this.RaiseEvent(e);
  }

  /// <inheritdoc />
  protected override void OnPointerCaptureLost(PointerCaptureLostEventArgs e) {
    base.OnPointerCaptureLost(e);

    // Losing pointer capture clears the pressed state so a release elsewhere cannot leave it
    // stuck.
    this.IsPressed = false;
  }

  /// <inheritdoc />
  protected override void OnPointerPressed(PointerPressedEventArgs e) {
    base.OnPointerPressed(e);

    // Presses on the toggle part are handled by PopupPressed, so they must not also set the
    // pressed state.
    if (this.IsPointerOverPopupToggle) // Toggle handles pressed
      return;

    var currentPoint = e.GetCurrentPoint(this);
    var properties = currentPoint.Properties;

    // Left button?
    if (!properties.IsLeftButtonPressed)
      return;

    // A left press outside the control's bounds is ignored.
    if (!e.IsPointerOver(this))
      return;

    this.IsPressed = true;
    e.Handled = true;
  }

  /// <inheritdoc />
  protected override void OnPointerReleased(PointerReleasedEventArgs e) {
    base.OnPointerReleased(e);

    // Only a release that ends a left-button press tracked by this control is handled; any other
    // release returns before the hit test and click.
    if (this.IsPressed && e.InitialPressMouseButton == MouseButton.Left) {
      this.IsPressed = false;
      e.Handled = true;
    } else
      return;

    // Releasing outside the control cancels the click, though the pressed state is still cleared.
    if (!e.IsPointerOver(this))
      return;

    this.OnClick();
  }

  /// <summary>
  /// Opens the popup.
  /// </summary>
  public override void Open() {
    // Opening is skipped when already open or when the Opening step is cancelled; IsOpen is set
    // only after all checks pass.
    if (this.IsOpen)
      return;
    else if (!this.RaiseOpeningEvent())
      return;

    this.IsOpen = true;

    this.SetupPseudoClasses();

    this.RaiseOpenedEvent();
  }

  /// <summary>
  /// Gets or sets the minimum popup width from the parent gallery.
  /// </summary>
  /// <value>The minimum popup width from the parent gallery.</value>
  public double ParentGalleryMinWidth {
    get => this.GetValue<double>(BarPopupButtonBase.ParentGalleryMinWidthProperty);
    protected set => this.SetValue<double>(BarPopupButtonBase.ParentGalleryMinWidthProperty, value);
  }

  /// <summary>
  /// Gets or sets the optional popup indicator template.
  /// <returns>The optional popup indicator template.</returns>
  /// </summary>
  public IDataTemplate? PopupIndicatorTemplate {
    get => this.GetValue<IDataTemplate?>(BarPopupButtonBase.PopupIndicatorTemplateProperty);
    set => this.SetValue<IDataTemplate?>(BarPopupButtonBase.PopupIndicatorTemplateProperty, value);
  }

  /// <summary>
  /// Gets or sets a command that is invoked when the popup is opening.
  /// </summary>
  /// <value>The command value.</value>
  public ICommand? PopupOpeningCommand {
    get => this.GetValue<ICommand?>(BarPopupButtonBase.PopupOpeningCommandProperty);
    set => this.SetValue<ICommand?>(BarPopupButtonBase.PopupOpeningCommandProperty, value);
  }

  /// <inheritdoc />
  protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
    // Containers are checked for menu context before parent bindings are applied.
    BarsHelper.ValidateContainerForMenuContext(container);

    BarsHelper.BindToCommonPropertiesFromParentElement(container, this);

    // Let base handle everything else
    base.PrepareContainerForItemOverride(container, item, index);
  }

  /// <summary>
  /// Sets the focus for popup toggle pointer pressed.
  /// </summary>
  /// <returns><see langword="true"/> if focus is set, otherwise, <see langword="false"/>.</returns>
  protected virtual bool SetFocusForPopupTogglePointerPressed()
    => this.ItemsPanelRoot?.Focus() ?? this.Focus(NavigationMethod.Pointer);

  /// <summary>
  /// Opens the popup when it is closed; otherwise closes it.
  /// </summary>
  public void TogglePopup() {
    if (this.IsOpen)
      this.Close();
    else
      this.Open();
  }

  /// <summary>
  /// Updates the enabled properties.
  /// </summary>
  protected virtual void UpdateEnabledProperties() {
    // Command and popup opened enabled property
    this.CanEffectivelyExecute = false;
    // PopupOpeningCommand takes priority over Command for deciding whether the popup can open;
    // with neither set the popup can always open.
    ICommand? effectiveCommand = this.PopupOpeningCommand ?? this.Command;
    if (effectiveCommand == null) {
      this.CanEffectivelyOpenPopup = true;
      return;
    } else {
      this.CanEffectivelyOpenPopup = CommandHelper.CanExecute(effectiveCommand, this.CommandParameter);
      return;
    }
  }

  /// <summary>
  /// Updates the popup placement.
  /// </summary>
  protected virtual void UpdatePopupPlacement() {
    // Placement only applies when the popup child is a Control.
    if (this.Popup?.Child is not Control child)
      return;

    var popupContentHost = child.FindDescendantOfType<QuaneniaSoftware.UI.Avalonia.Controls.Primitives.ResizablePopupContentHost>();
    // Without a resizable host the child itself carries the width and height limits.
    if (popupContentHost == null) {
      // Constrain the popup child directly
      child.MinWidth = this.MinPopupWidth;
      child.MaxHeight = this.MaxPopupHeight;
      return;
    }

    var border = popupContentHost.FindAncestorOfType<Border>();

    var margin = border?.BorderThickness ?? new Thickness();

    // The ResizablePopupContentHost takes care of the constraints
    popupContentHost.RequestedMinWidth = Math.Max(0, this.MinPopupWidth - margin.Left - margin.Right);
    popupContentHost.MaxHeight = Math.Max(0, this.MaxPopupHeight - margin.Top - margin.Bottom);

    // Limits on the child are reset so they do not fight the host's own constraints from an
    // earlier open.
    child.MinWidth = 0;
    child.MaxHeight = double.PositiveInfinity;
  }
}
