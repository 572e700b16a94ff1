using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Automation.Peers;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using System.ComponentModel;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives
{
 /// <summary>
 /// Represents a <see cref="BarButton"/> within a collapsed <see cref="RibbonGroup"/>.
 /// </summary>
 [ToolboxItem(false)]
 public class RibbonGroupCollapsedButton : BarButton, IHasNestedKeyTipElements
 {
  /// <summary>
  /// The source of the context menu.
  /// </summary>
  private Control? contextMenuSource;

  /// <summary>
  /// Identifies the <see cref="IsPopupOpen"/> dependency property.
  /// </summary>
  public static readonly StyledProperty<bool> IsPopupOpenProperty;

  // Explicit IHasNestedKeyTipElements implementation
  InputElement IHasNestedKeyTipElements.GetNestedKeyTipScope()
  {
   return GetNestedKeyTipScope();
  }

  /// <summary>
  /// Updates the current <see cref="contextMenuSource"/>.
  /// </summary>
  /// <param name="newContextMenuSource">The new context menu source.</param>
  private void UpdateContextMenuSource(Control? newContextMenuSource = null)
  {
   // Remove event from old context menu source
   if (this.contextMenuSource != null)
    this.contextMenuSource.ContextRequested -= this.OnContextMenuSourceContextRequested;
   // The handler is detached before the field is replaced, so a control is subscribed only while
   // it is the current source.
   this.contextMenuSource = null;

   // Monitor new context menu source
   this.contextMenuSource = newContextMenuSource;
   if (this.contextMenuSource != null)
    this.contextMenuSource.ContextRequested += this.OnContextMenuSourceContextRequested;
  }

  /// <summary>
  /// Gets the object that provides nested key tips for this object.
  /// </summary>
  /// <returns>
  /// An object that provides nested key tips for this object; otherwise, <c>null</c>.
  /// </returns>
  internal InputElement? GetNestedKeyTipScope()
  {
   // Key tips nest inside the flyout content only when it is a Control in a Flyout; otherwise
   // there is no scope.
   if ((this.Flyout is Flyout flyout) && (flyout.Content is Control contentControl))
    return contentControl;
   
   return null;
  }

  /// <summary>
  /// Called when a context menu source context is requested.
  /// </summary>
  private void OnContextMenuSourceContextRequested(object? sender, ContextRequestedEventArgs e)
  {
   var ribbonGroup = this.TemplatedParent as RibbonGroup;
   if (ribbonGroup == null)
    return;

   // Context requests from the flyout content are forwarded to the root ribbon; without an owning
   // group or a root Ribbon they are ignored.
   var ribbon = BarControlService.GetRootBarControl(ribbonGroup) as Ribbon;
   if (ribbon == null)
    return;

   ribbon.NotifyContextRequested(e);
  }

  /// <summary>
  /// Updates the value of the <see cref="IsPopupOpen"/> dependency property.
  /// </summary>
  private void UpdateIsPopupOpen()
  {
   var flyout = this.Flyout;
   if (flyout == null)
    return;

   // Acts only when the flyout state differs from the property, which stops the open and close
   // callbacks that set this property from reopening or hiding the flyout again.
   if (flyout.IsOpen != this.IsPopupOpen)
   {
    if (this.IsPopupOpen)
     flyout.ShowAt(this);
    else
     flyout.Hide();
   }
  }

  /// <summary>
  /// Gets a value indicating whether the flyout is open.
  /// </summary>
  /// <returns>
  /// <c>true</c> if the flyout is open; otherwise <c>false</c>.
  /// </returns>
  public bool IsPopupOpen
  {
   get => this.GetValue(IsPopupOpenProperty);
   set => this.SetValue(IsPopupOpenProperty, value);
  }

  /// <summary>
  /// When implemented in a derived class, returns class-specific <see cref="AutomationPeer"/> implementations.
  /// </summary>
  /// <returns>
  /// The class-specific <see cref="AutomationPeer"/> subclass to return.
  /// </returns>
  protected override AutomationPeer OnCreateAutomationPeer()
   => new RibbonGroupCollapsedButtonAutomationPeer(this);

  /// <summary>
  /// Called when the flyout is closed.
  /// </summary>
  protected override void OnFlyoutClosed()
  {
   base.OnFlyoutClosed();
   // Called with no argument, so it stops watching the content's context requests once the flyout
   // is closed.
   this.UpdateContextMenuSource();
   // SetCurrentValue keeps any binding on IsPopupOpen while updating it to match the flyout.
   this.SetCurrentValue(IsPopupOpenProperty, false);
  }

  /// <summary>
  /// Called when the flyout is opened.
  /// </summary>
  protected override void OnFlyoutOpened()
  {
   base.OnFlyoutOpened();
   this.SetCurrentValue(IsPopupOpenProperty, true);

   if (this.Flyout is Flyout flyout)
   {
    if (flyout.Content is Control contentControl)
    {
     // Focus moves into the content so keyboard input reaches it once the flyout opens.
     contentControl.Focus();
     this.UpdateContextMenuSource(contentControl);
    }
   }

   // Posted at Loaded priority so the automation peer rebuilds its children only after the flyout
   // content is in the tree.
   Dispatcher.UIThread.InvokeAsync(
    () =>
    {
     var automationPeer = ControlAutomationPeer.FromElement(this) as RibbonGroupCollapsedButtonAutomationPeer;
     if (automationPeer == null)
      return;	

     automationPeer.ResetChildrenCache();
	},
	DispatcherPriority.Loaded);
  }

  /// <summary>
  /// Invoked when an unhandled KeyDown attached event reaches an element in its route that is derived from this class. Implement this method to add class handling for this event.
  /// </summary>
  protected override void OnKeyDown(KeyEventArgs e)
  {
   switch (e.Key)
   {
    // Alt+Up closes the flyout only while it is open; otherwise the key passes on unhandled.
    case global::Avalonia.Input.Key.Up when e.KeyModifiers.HasFlag(KeyModifiers.Alt) && this.IsPopupOpen:
     this.WasPopupOpenedWithKeyboard = true;
     this.CloseFlyout();
     e.Handled = true;
     break;
    // Alt+Down opens the flyout only when closed; when already open the key is left unhandled.
    case global::Avalonia.Input.Key.Down when e.KeyModifiers.HasFlag(KeyModifiers.Alt):
     if (!this.IsPopupOpen)
     {
      this.WasPopupOpenedWithKeyboard = true;
      this.OpenFlyout();
      e.Handled = true;
	 }
     break;
   }

   // The base handler still runs even after the event is marked handled here.
   base.OnKeyDown(e);
  }

  /// <summary>
  /// Called before a key tip is opened.
  /// </summary>
  protected override void OnKeyTipOpening(KeyTipOpeningEventArgs e)
  {
   if (e.Source == this)
   {
    // The key tip shows only when the button is visible within its scrollable overflow presenter;
    // the event is handled so that result is kept.
    e.IsVisible = ScrollableOverflowPresenter.IsDescendantVisibleWithin(this);
    e.Handled = true;
   }

   base.OnKeyTipOpening(e);
  }

  /// <summary>
  /// Initializes static members of the <see cref="RibbonGroupCollapsedButton"/> class.
  /// </summary>
  static RibbonGroupCollapsedButton()
  {
   // IsPopupOpen
   IsPopupOpenProperty = AvaloniaProperty.Register<RibbonGroupCollapsedButton, bool>(
    name: nameof(IsPopupOpen),
    defaultValue: false);

   IsPopupOpenProperty.Changed.AddClassHandler<RibbonGroupCollapsedButton>(
    (RibbonGroupCollapsedButton x, AvaloniaPropertyChangedEventArgs e) =>
    {
     // Keeps the flyout in step when IsPopupOpen is set from outside, such as by a binding.
     x.UpdateIsPopupOpen();
    });

   // Register for ScreenTip properties
   ScreenTipService.ConfigureScreenTipProperties<RibbonGroupCollapsedButton>();
  }
 }
}
