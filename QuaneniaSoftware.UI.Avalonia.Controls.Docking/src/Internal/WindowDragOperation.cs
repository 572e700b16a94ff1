namespace QuaneniaSoftware.Internal;

using global::System;
using global::System.Linq;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;

/// <summary>
/// Represents a pointer-based drag operation that moves a <see cref="Window"/>.
/// </summary>
internal class WindowDragOperation : PointerDragBase
{
  private InputElement? subscribedToElement;
  private IPointer? capturedPointer;
  private PixelPoint? pointerScreenPosition;
  private IDisposable? keyDownSubscription;
  private IDisposable? keyUpSubscription;
  private bool isActive;
  private bool isLeftCtrlDown;
  private bool isLeftShiftDown;
  private bool isRightCtrlDown;
  private bool isRightShiftDown;
  private PixelPoint? pointerDownScreenPosition;
  private PixelPoint? initialWindowScreenPosition;

  /// <summary>
  /// Gets the current <see cref="Avalonia.PixelPoint"/> for the pointer relative to the screen.
  /// </summary>
  /// <value>
  /// The current <see cref="Avalonia.PixelPoint"/> for the pointer relative to the screen.
  /// </value>
  public override PixelPoint? CurrentPointerScreenPosition => this.pointerScreenPosition;

  /// <summary>
  /// Gets whether the left or right Ctrl key is down.
  /// </summary>
  /// <value>
  /// <c>true</c> if the left or right Ctrl key is down; otherwise, <c>false</c>.
  /// </value>
  public override bool IsCtrlKeyDown => this.isRightCtrlDown || this.isLeftCtrlDown;

  /// <summary>
  /// Gets whether the left or right Shift key is down.
  /// </summary>
  /// <value>
  /// <c>true</c> if the left or right Shift key is down; otherwise, <c>false</c>.
  /// </value>
  public override bool IsShiftKeyDown => this.isLeftShiftDown || this.isRightShiftDown;

  /// <summary>
  /// Initializes a new instance of the <see cref="WindowDragOperation"/> class.
  /// </summary>
  /// <param name="window">The owner window.</param>
  /// <param name="e">The <see cref="PointerPressedEventArgs"/> instance that represents the pointer pressed event on the input element.</param>
  /// <param name="pointerDownScreenPosition">The <see cref="PixelPoint"/> for the pointer relative to the screen when it was pressed; otherwise, <c>null</c> to allow an internally calculated value.</param>
  internal WindowDragOperation(Window window, PointerPressedEventArgs e, PixelPoint? pointerDownScreenPosition) : base(window, e)
  {
    // A maximized window cannot be moved by setting Position, so it is restored to Normal before
    // dragging starts.
    if (window.WindowState == WindowState.Maximized)
      window.WindowState = WindowState.Normal;

    this.pointerDownScreenPosition = pointerDownScreenPosition;

    // The drag begins at once on construction; there is no separate start call.
    this.Start();
  }

  /// <summary>
  /// Starts the operation.
  /// </summary>
  private void Start()
  {
    // The isActive guard keeps Start from hooking up handlers twice.
    if (!this.isActive)
    {
      this.isActive = true;
      this.Canceled = false;

      this.InitializeCore();

      // The starting window position is recorded after capture setup and used later both to
      // compute moves and to restore on cancel.
      this.initialWindowScreenPosition = this.HostWindow?.Position;

      // When no press position was passed, it is taken from the original press event.
      if (!this.pointerDownScreenPosition.HasValue)
        this.pointerDownScreenPosition = this.GetPointerScreenPosition(this.GetPressedArgs());
    }
  }

  /// <summary>
  /// Initializes the operation.
  /// </summary>
  private void InitializeCore()
  {
    // Setup pointer handling and key tracking
    this.capturedPointer = this.GetPressedArgs().Pointer;
    // An element that already holds capture is reused; otherwise the host window takes capture so
    // moves outside the press target are still seen.
    this.subscribedToElement = this.capturedPointer.Captured as InputElement;

    if (this.subscribedToElement == null)
    {
      var window = this.HostWindow;
      if (window != null)
      {
        this.subscribedToElement = window;
        this.capturedPointer.Capture(window);
      }
    }

    if (this.subscribedToElement != null)
    {
      this.subscribedToElement.PointerCaptureLost += this.OnPointerCaptureLost;
      this.subscribedToElement.PointerMoved += this.OnPointerMoved;
      this.subscribedToElement.PointerReleased += this.OnPointerReleased;
    }

    // Key handlers are class-wide, tunnel-phase and also receive handled events, so Escape and
    // modifiers are seen wherever focus is.
    this.keyDownSubscription = InputElement.KeyDownEvent.AddClassHandler<InputElement>(OnKeyDown, RoutingStrategies.Tunnel, true);
    this.keyUpSubscription = InputElement.KeyUpEvent.AddClassHandler<InputElement>(OnKeyUp, RoutingStrategies.Tunnel, true);
  }

  /// <summary>
  /// Called when the pointer moves.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="PointerEventArgs"/> instance containing the event data.</param>
  private void OnPointerMoved(object? sender, PointerEventArgs e)
  {
    this.Move(e);
  }

  /// <summary>
  /// Handles the PointerReleased event of the element.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="PointerReleasedEventArgs"/> instance containing the event data.</param>
  private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
  {
    this.Release(false);
  }

  /// <summary>
  /// Handles the PointerCaptureLost event of the element.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="PointerCaptureLostEventArgs"/> instance containing the event data.</param>
  private void OnPointerCaptureLost(object? sender, PointerCaptureLostEventArgs e)
  {
    this.Release(true);
  }

  /// <summary>
  /// Handles the KeyDown event of the element.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
  private void OnKeyDown(InputElement sender, KeyEventArgs e)
  {
    // Modifier state is sampled first so that callbacks fire only on an actual Ctrl/Shift change,
    // not on key repeat.
    var wasCtrlKeyDown = this.IsCtrlKeyDown;
    var wasShiftKeyDown = this.IsShiftKeyDown;

    if (e.Key == Key.Escape)
    {
      // Escape is marked handled so it does not also reach the focused control.
      e.Handled = true;
      this.Release(true);
    }
    else if (e.Key == Key.LeftCtrl)
      this.isLeftCtrlDown = true;
    else if (e.Key == Key.RightCtrl)
      this.isRightCtrlDown = true;
    else if (e.Key == Key.LeftShift)
      this.isLeftShiftDown = true;
    else if (e.Key == Key.RightShift)
      this.isRightShiftDown = true;

    // Callbacks are invoked again without pointer movement so drop feedback can react to the
    // modifier change.
    if ((wasCtrlKeyDown != this.IsCtrlKeyDown) || (wasShiftKeyDown != this.IsShiftKeyDown))
      this.DragMoveCallbacks?.Invoke(this);
  }

  /// <summary>
  /// Handles the KeyUp event of the element.
  /// </summary>
  /// <param name="sender">The sender.</param>
  /// <param name="e">The <see cref="KeyEventArgs"/> instance containing the event data.</param>
  private void OnKeyUp(InputElement sender, KeyEventArgs e)
  {
    var wasCtrlKeyDown = this.IsCtrlKeyDown;
    var wasShiftKeyDown = this.IsShiftKeyDown;

    if (e.Key == Key.LeftCtrl)
      this.isLeftCtrlDown = false;
    else if (e.Key == Key.RightCtrl)
      this.isRightCtrlDown = false;
    else if (e.Key == Key.LeftShift)
      this.isLeftShiftDown = false;
    else if (e.Key == Key.RightShift)
      this.isRightShiftDown = false;

    if ((wasCtrlKeyDown != this.IsCtrlKeyDown) || (wasShiftKeyDown != this.IsShiftKeyDown))
      this.DragMoveCallbacks?.Invoke(this);
  }

  /// <summary>
  /// Cleans up the unmanaged resources and events.
  /// </summary>
  private void CleanupResources()
  {
    // Key subscriptions are disposed first; the capture release below raises capture-lost, and
    // Release has already cleared isActive, so that event is a no-op.
    this.keyDownSubscription?.Dispose();
    this.keyUpSubscription?.Dispose();

    if (this.subscribedToElement != null)
    {
      this.subscribedToElement.PointerCaptureLost -= this.OnPointerCaptureLost;
      this.subscribedToElement.PointerMoved -= this.OnPointerMoved;
      this.subscribedToElement.PointerReleased -= this.OnPointerReleased;
    }

    if (this.capturedPointer != null)
    {
      // Releasing capture returns pointer input to normal routing after the drag.
      this.capturedPointer.Capture(null);
      this.capturedPointer = null;
    }
  }

  /// <summary>
  /// Called when the pointer moves.
  /// </summary>
  /// <param name="e">The <see cref="PointerEventArgs"/> instance containing the event data.</param>
  private void Move(PointerEventArgs e)
  {
    // The latest pointer position is also stored for CurrentPointerScreenPosition.
    var pointerScreenPosition = this.GetPointerPosition(e);
    if (pointerScreenPosition.HasValue)
    {
      // Without a recorded press position, the first move becomes the anchor, so that move itself
      // causes no window shift.
      if (!this.pointerDownScreenPosition.HasValue)
        this.pointerDownScreenPosition = pointerScreenPosition;

      var window = this.HostWindow;
      if (this.isActive && this.pointerDownScreenPosition.HasValue && this.initialWindowScreenPosition.HasValue && window != null)
      {
        // Calculate the new position of the window
        var pointerDownPosition = this.pointerDownScreenPosition.GetValueOrDefault();
        var initialWindowPosition = this.initialWindowScreenPosition.GetValueOrDefault();

        // The window moves by the pointer delta: initial (100,50), press (300,200), pointer
        // (320,190) gives (120,40).
        var newWindowScreenPosition = initialWindowPosition.WithX(initialWindowPosition.X + (pointerScreenPosition.Value.X - pointerDownPosition.X));
        newWindowScreenPosition = newWindowScreenPosition.WithY(initialWindowPosition.Y + (pointerScreenPosition.Value.Y - pointerDownPosition.Y));

        // The window and callbacks are touched only when the position actually changes.
        if (!window.Position.Equals(newWindowScreenPosition))
        {
          // Callbacks run before the move and may change CurrentWindowScreenPosition; the window
          // uses that value, falling back to the computed one if it is cleared.
          this.CurrentWindowScreenPosition = newWindowScreenPosition;
          this.DragMoveCallbacks?.Invoke(this);

          // Move the window
          window.Position = this.CurrentWindowScreenPosition.GetValueOrDefault(newWindowScreenPosition);
        }
      }
    }
  }

  /// <summary>
  /// Releases a captured mouse.
  /// </summary>
  /// <param name="cancel"><c>true</c> if the operation should be canceled; otherwise, <c>false</c> to indicate pointer was released.</param>
  private void Release(bool cancel)
  {
    if (this.isActive)
    {
      // isActive is cleared first, so re-entrant calls triggered by cleanup (such as capture loss)
      // return immediately.
      this.isActive = false;
      this.Canceled = cancel;

      this.CleanupResources();

      var window = this.HostWindow;
      if (window != null)
      {
        // Only a cancel (Escape, lost capture, dispose) restores the window; a normal release
        // keeps the dragged position.
        if (cancel && this.initialWindowScreenPosition.HasValue)
          window.Position = this.initialWindowScreenPosition.GetValueOrDefault();
      }

      // Completion callbacks run after cleanup and any restore, so they see the final window
      // position and Canceled state.
      this.DragCompleteCallbacks?.Invoke(this);
    }
  }

  /// <summary>
  /// Gets the <see cref="PixelPoint"/> point that the pointer is in relation to the screen.
  /// </summary>
  /// <param name="e">The event.</param>
  /// <returns>The <see cref="PixelPoint"/> point that the pointer is in relation to the screen.</returns>
  private PixelPoint? GetPointerPosition(PointerEventArgs e)
  {
    this.pointerScreenPosition = this.GetPointerScreenPosition(e);
    return this.pointerScreenPosition;
  }

  /// <summary>
  /// Releases the unmanaged resources used by the object and optionally releases the managed resources.
  /// </summary>
  /// <param name="disposing"><b>true</b> to release both managed and unmanaged resources; <b>false</b> to release only unmanaged resources.</param>
  protected override void Dispose(bool disposing)
  {
    if (disposing)
      this.Release(true);

    base.Dispose(disposing);
  }
}
