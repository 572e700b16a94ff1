using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Metadata;
using Avalonia.Platform;
using Avalonia.VisualTree;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls
{
  /// <summary>
  /// Represents an item within a <see cref="SegmentedBar"/> control.
  /// </summary>
  [PseudoClasses(":selected")]
  public class SegmentedBarItem : ContentControl, ISelectable
  {

    private Point? pressedPoint;

    /// <summary>
    /// Identifies the <see cref="IsSelected"/> property.
    /// </summary>
    public static readonly StyledProperty<bool> IsSelectedProperty = SelectingItemsControl.IsSelectedProperty.AddOwner<SegmentedBarItem>();

    /// <summary>
    /// Initializes static members of the <see cref="SegmentedBarItem"/> class.
    /// </summary>
    static SegmentedBarItem() {
      InputElement.FocusableProperty.OverrideDefaultValue<SegmentedBarItem>(true);
      IsSelectedProperty.Changed.AddClassHandler<SegmentedBarItem, bool>(
        (item, e) => item.RefreshPseudoClasses());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SegmentedBarItem"/> class.
    /// </summary>
    public SegmentedBarItem() {
      // Sets the initial ":selected" state, because the class handler runs only on changes.
      this.RefreshPseudoClasses();
    }

    /// <summary>
    /// Refreshes the pseudo-classes.
    /// </summary>
    private void RefreshPseudoClasses() {
      PseudoClassesExtensionsWorkaround.SetWorkaround(this.PseudoClasses, ":selected", this.IsSelected);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the <see cref="SegmentedBarItem"/> is selected.
    /// </summary>
    /// <returns><c>true</c> if the item is selected; otherwise, <c>false</c>.</returns>
    public bool IsSelected {
      get => this.GetValue(IsSelectedProperty);
      set => this.SetValue(IsSelectedProperty, value);
    }

    /// <summary>
    /// Creates the <see cref="AutomationPeer"/> for the object.
    /// </summary>
    /// <returns>
    /// The new <see cref="AutomationPeer"/>.
    /// </returns>
    protected override AutomationPeer OnCreateAutomationPeer() {
      return new SegmentedBarItemAutomationPeer(this);
    }

    /// <summary>
    /// Called when the <see cref="InputElement.PointerPressed"/> event occurs.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected override void OnPointerPressed(PointerPressedEventArgs e) {
      base.OnPointerPressed(e);
      // Any earlier recorded press is cleared first, so a stale point cannot drive the next
      // release.
      this.pressedPoint = null;
      if (e.Handled) return;

      // Only a SegmentedBar parent can select this item. Anywhere else, presses are ignored.
      var parent = ItemsControl.ItemsControlFromItemContainer(this) as SegmentedBar;
      if (parent == null) return;

      var basePoint = e.GetCurrentPoint(this);
      if (
        basePoint.Properties.PointerUpdateKind == PointerUpdateKind.LeftButtonPressed ||
        basePoint.Properties.PointerUpdateKind == PointerUpdateKind.RightButtonPressed
      ) {
        // Touch and pen presses only record the point here. Selection waits for the release, so a
        // drag or scroll that starts on the item does not select it.
        if (basePoint.Pointer.Type != PointerType.Mouse) {
          this.pressedPoint = basePoint.Position;
          return;
        }
        // Mouse presses select right away, and the event counts as handled only when the parent
        // bar reports that it changed the selection.
        e.Handled = parent.UpdateSelectionFromPointerEvent(this, e);
      }
    }

    /// <summary>
    /// Called when the <see cref="InputElement.PointerReleased"/> event occurs.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected override void OnPointerReleased(PointerReleasedEventArgs e) {
      base.OnPointerReleased(e);

      if (!e.Handled &&
        this.pressedPoint != null &&
        (
          e.InitialPressMouseButton == MouseButton.Left ||
          e.InitialPressMouseButton == MouseButton.Right)
      ) {
        PointerPoint currentPoint = e.GetCurrentPoint(this);
        // The platform's tap size for this pointer type is used when it is available, with 4x4 as
        // the fallback.
        Size hitTestBorderThickness = TopLevel.GetTopLevel(e.Source as Visual)?
          .PlatformSettings?.GetTapSize(currentPoint.Pointer.Type) ?? new Size(4.0, 4.0);
        Rect tapRect = new Rect(pressedPoint.Value, new Size()).Inflate(new Thickness(hitTestBorderThickness.Width, hitTestBorderThickness.Height));
        Rect itemRect = new Rect(this.Bounds.Size);
        // The release selects only if it lands inside this item and within the tap-size box around
        // the press point. For example, a 4x4 tap size inflates the press point into an 8x8 box,
        // so a drag of more than 4 units in either direction cancels the selection.
        if (itemRect.ContainsExclusive(currentPoint.Position) && tapRect.ContainsExclusive(currentPoint.Position)) {
          if (
            ItemsControl.ItemsControlFromItemContainer(this) is SegmentedBar parent &&
            parent.UpdateSelectionFromPointerEvent(this, e)
          ) {
            if (e.Pointer.Type != PointerType.Mouse) {
              // On non-mouse input the release is raised again on the parent bar once selection
              // succeeds, before it is marked handled.
              parent.RaiseEvent(e);
            }
            e.Handled = true;
          }
        }
      }
      // The recorded press is always cleared after a release, whatever its outcome.
      this.pressedPoint = null;
    }

    /// <summary>
    /// Called when the <see cref="InputElement.SizeChanged"/> event occurs.
    /// </summary>
    /// <param name="e">The event data.</param>
    protected override void OnSizeChanged(SizeChangedEventArgs e) {
      base.OnSizeChanged(e);

      // The size change is reported to the nearest SegmentedBar ancestor, if one exists.
      var parentSegmentedBar = this.FindAncestorOfType<SegmentedBar>();
      if (parentSegmentedBar == null) return;

      parentSegmentedBar.NotifySegmentedBarItemSizeChanged();
    }

    /// <summary>
    /// Returns a <see cref="string"/> that represents the current <see cref="object"/>.
    /// </summary>
    /// <returns>A <see cref="string"/> that represents the current <see cref="object"/>.</returns>
    public override string ToString() => this.GetType().FullName ?? string.Empty;

  }

}
