#nullable disable
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Diagnostics;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Primitives.PopupPositioning;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;
/// <summary>
/// Provides a service that manages screen tips.</summary>
public class ScreenTipService
{
  /// <summary>
  /// Identifies the <c>ScreenTipFooter</c> attached property.
  /// </summary>
    public static readonly AttachedProperty<object> ScreenTipFooterProperty = AvaloniaProperty.RegisterAttached<Visual, object>("ScreenTipFooter", typeof(ScreenTipService), null);
  /// <summary>
  /// Identifies the <c>ScreenTipHeader</c> attached property.
  /// </summary>
    public static readonly AttachedProperty<object> ScreenTipHeaderProperty = AvaloniaProperty.RegisterAttached<Visual, object>("ScreenTipHeader", typeof(ScreenTipService), null);
    /// <summary>
    /// One service per UI thread; each thread builds its own instance lazily through Current.
    /// </summary>
    [ThreadStatic]
    private static ScreenTipService _current;
    private ScreenTipProvider _screenTipProvider;
    private TopLevel _topLevel;
    private EventHandler<CancelRoutedEventArgs> screenTipOpening;
    private ScreenTip _currentScreenTip;
  /// <summary>Occurs when a screen tip
  /// is opening.
  /// </summary>
    public event EventHandler<CancelRoutedEventArgs> ScreenTipOpening
    {
      add => this.screenTipOpening += value;
      remove => this.screenTipOpening -= value;
    }

    static ScreenTipService()
    {
      ScreenTipFooterProperty.Changed.AddClassHandler<Visual>(OnTargetControlTipPropertyChanged);
      ScreenTipHeaderProperty.Changed.AddClassHandler<Visual>(OnTargetControlTipPropertyChanged);
      // Registered once for every Control, but Current forwards the event only for controls whose
      // Tip is a ScreenTip.
      ToolTip.ToolTipOpeningEvent.AddClassHandler<Control>((s, e) => Current.OnScreenTipOpening(e));
    }

    private void HookIntoRootWindow(TopLevel topLevel)
    {
      // Re-hooking the same top level would register the key handler twice.
      if (this._topLevel == topLevel)
        return;
      if (this._topLevel != null)
        this._topLevel.RemoveHandler<KeyEventArgs>(InputElement.KeyDownEvent, new EventHandler<KeyEventArgs>(this.OnTopLevelKeyDown));
      this._topLevel = topLevel;
      if (this._topLevel == null)
        return;
      // Tunnel routing lets the top level see a key press before the focused control can handle
      // it, so any key closes the open tip.
      this._topLevel.AddHandler<KeyEventArgs>(InputElement.KeyDownEvent, new EventHandler<KeyEventArgs>(this.OnTopLevelKeyDown), RoutingStrategies.Tunnel, handledEventsToo: false);
    }

  /// <summary>
  /// Configures the screen tip properties on the specified control.
  /// </summary>
  /// <typeparam name = "T">The type of control to apply the properties to.</typeparam>
    internal static void ConfigureScreenTipProperties<T>() where T : Control
    {
			// Menu items wait 2000 ms before showing a tip, other commands 900 ms, so tips don't
			// pop up while a user scans a menu.
			bool isMenuItem = typeof (MenuItem).IsAssignableFrom(typeof (T));

			ToolTip.BetweenShowDelayProperty.OverrideMetadata<T>(new StyledPropertyMetadata<int>(1000));
			ToolTip.ShowDelayProperty.OverrideMetadata<T>(new StyledPropertyMetadata<int>(isMenuItem ? 2000 : 900));
      ToolTip.ShowOnDisabledProperty.OverrideMetadata<T>(new StyledPropertyMetadata<bool>(true));
			// Every Tip value goes through coercion, so plain content set on these controls is
			// turned into a ScreenTip.
			ToolTip.TipProperty.OverrideMetadata<T>(new StyledPropertyMetadata<object>(coerce: new Func<AvaloniaObject, object, object>(CoerceToolTipPropertyValue)));
      ToolTip.CustomPopupPlacementCallbackProperty.OverrideDefaultValue<T>(new CustomPopupPlacementCallback(PlaceScreenTip));
      ToolTip.PlacementProperty.OverrideDefaultValue<T>(PlacementMode.Custom);
      // Coercion is run again once the template is applied, because the provider may depend on
      // template parts that didn't exist when Tip was first set.
      TemplatedControl.TemplateAppliedEvent.AddClassHandler<T>((s, e) => RequestCoerceToolTipPropertyValue(s));
    }

    internal static object CoerceToolTipPropertyValue(AvaloniaObject obj, object value)
    {
      // Content that is already a ToolTip passes through unwrapped; anything else becomes a
      // ScreenTip only when the provider returns one, otherwise the raw value is kept. The
      // provider can still veto the result, which coerces Tip to null and suppresses the tip
      // entirely.
      if (!(value is ToolTip) && Current.ScreenTipProvider.CreateScreenTipUsingContent(obj, value) is ScreenTip screenTip)
        value = screenTip;
      return Current.ScreenTipProvider.IsToolTipEnabled(obj, value) ? value : null;
    }

    private static Visual GetTargetControl(Visual control)
    {
      // A null result means "no group", so placement falls back to the command's own rectangle.
      if (BarControlService.GetIsInRibbonQuickAccessToolBar(control))
        return null;
      IRootBarControl rootBarControl = BarsHelper.GetRootBarControlVisualAncestor(control);
      if (rootBarControl == null)
      {
        if (control is BarGalleryItem || BarControlService.GetRootBarControl(control) == null)
          return null;
        // Outside a root bar control, for a control that still belongs to one (for example inside
        // a popup), the popup's ShadowChrome serves as the group.
        return control.FindAncestorOfType<ShadowChrome>();
      }
      if (rootBarControl is Ribbon && control.FindAncestorOfType<RibbonTabItem>() == null)
        return null;
      return rootBarControl as Visual;
    }

    /// <summary>
    /// Changing the header or footer only rebuilds the tip by forcing Tip to be coerced again; the
    /// header and footer are read during that coercion.
    /// </summary>
    private static void OnTargetControlTipPropertyChanged(AvaloniaObject sender, AvaloniaPropertyChangedEventArgs e)
    {
      ScreenTipService.RequestCoerceToolTipPropertyValue(sender);
    }

    private void OnScreenTipOpening(CancelRoutedEventArgs e)
    {
      if (!(e.Source is Control source) || !(ToolTip.GetTip(source) is ScreenTip))
        return;
      EventHandler<CancelRoutedEventArgs> screenTipOpening = this.screenTipOpening;
      // Copying to a local first keeps a handler removed on another call from nulling the field
      // between check and invoke.
      if (screenTipOpening == null)
        return;
      screenTipOpening(source, e);
    }

    private void OnTopLevelKeyDown(object sender, KeyEventArgs e)
    {
      // Only a tip that is currently shown has a popup host; with none, the key press is ignored.
      if (((IPopupHostProvider) this.CurrentScreenTip)?.PopupHost is IPopupHost popupHost)
        popupHost.Hide();
    }

    internal static void RequestCoerceToolTipPropertyValue(AvaloniaObject obj)
    {
      obj.CoerceValue(ToolTip.TipProperty);
    }

    internal ScreenTipProvider ScreenTipProvider
    {
      get => this._screenTipProvider ?? (this._screenTipProvider = new ScreenTipProvider());
      set => this._screenTipProvider = value;
    }

    internal void UpdateCurrentScreenTip(ScreenTip screenTip = null, Control targetControl = null)
    {
      // A null target gives a null top level, which unhooks the key handler and leaves no top
      // level hooked.
      TopLevel topLevel = TopLevel.GetTopLevel(targetControl);
      this.HookIntoRootWindow(topLevel);
      this.CurrentScreenTip = screenTip;
    }

  /// <summary>
  /// Gets the current service instance.
  /// </summary>
    public static ScreenTipService Current => ScreenTipService._current ?? (ScreenTipService._current = new ScreenTipService());

  /// <summary>
  /// Gets the current screen tip.
  /// </summary>
    public ScreenTip CurrentScreenTip
    {
      get => this._currentScreenTip;
      private set => this._currentScreenTip = value;
    }

  /// <summary>
  /// Handles calculating the placement of a custom tool-tip. </summary>
  /// <param name = "placement">The placement being calculated.</param>
    public static void PlaceScreenTip(CustomPopupPlacement placement)
    {
      if (placement.Target is MenuItem menuItem)
      {
        // Items with a submenu get the tip on their left, so it doesn't cover the submenu that
        // opens to the right; FlipX moves it back when the screen edge is reached.
        placement.Anchor = menuItem.HasSubMenu ? PopupAnchor.TopLeft : PopupAnchor.TopRight;
        placement.Gravity = menuItem.HasSubMenu ? PopupGravity.BottomLeft : PopupGravity.BottomRight;
        placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipX;
        // The sign matches the side chosen above: the tip is nudged half a scaled unit away from
        // the item.
        placement.Offset = new Point((menuItem.HasSubMenu ? -1 : 1) * LayoutSettings.Instance.ScaleDouble(0.5), 0.0);
        return;
      }
      placement.Anchor = PopupAnchor.BottomLeft;
      placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipY;
      placement.Gravity = PopupGravity.BottomRight;
      Visual targetControl = ScreenTipService.GetTargetControl(placement.Target);
      TopLevel topLevel = targetControl != null ? TopLevel.GetTopLevel(targetControl) : null;
      // When no target group is found (quick access toolbar, gallery items, ribbon content outside
      // a tab), the anchor stays the command's own rectangle and only the default bottom placement
      // applies.
      if (topLevel != null && targetControl.TransformToVisual(topLevel) is Matrix matrix)
      {
        // The group's bounds are mapped into top-level coordinates so they can be unioned with the
        // anchor rectangle, which is already in that space.
        Rect thisTargetControlRect = new Rect(targetControl.Bounds.Size).TransformToAABB(matrix);
        Rect rect = placement.AnchorRectangle.Union(thisTargetControlRect);
        // For a vertical group the tip opens to the right of the whole group but keeps the
        // command's own vertical extent; for horizontal groups it keeps the command's horizontal
        // extent and drops below the whole group.
        if (targetControl is IOrientedElement orientedElement && orientedElement.Orientation == Orientation.Vertical)
        {
          placement.AnchorRectangle = new Rect(rect.X, placement.AnchorRectangle.Y, rect.Width, placement.AnchorRectangle.Height);
          placement.Anchor = PopupAnchor.TopRight;
          placement.ConstraintAdjustment = PopupPositionerConstraintAdjustment.FlipX;
        }
        else
          placement.AnchorRectangle = new Rect(placement.AnchorRectangle.X, rect.Y, placement.AnchorRectangle.Width, rect.Height);
      }
      // Shifting left by the shadow's left thickness lines the visible tip body up with the anchor
      // edge rather than its drop shadow.
      Thickness shadowThickness = ShadowChrome.GetShadowThickness(ShadowChrome.ShadowAngle, 4);
      placement.Offset = new Point(-shadowThickness.Left, LayoutSettings.Instance.ScaleDouble(0.5));
    }

  /// <summary>
  /// Gets the screen tip footer of the specified object.
  /// </summary>
  /// <param name = "obj">The object whose value is read.</param>
  /// <returns>The screen tip footer
  /// .</returns>
    public static object GetScreenTipFooter(AvaloniaObject obj) => obj.GetValue<object>(ScreenTipService.ScreenTipFooterProperty);

  /// <summary>
  /// Sets the screen tip footer of the specified object.
  /// </summary>
  /// <param name = "obj">The object whose value is set
  /// .</param>
  /// <param name = "value">The value to set.</param>
    public static void SetScreenTipFooter(AvaloniaObject obj, object value)
    {
      obj.SetValue<object>(ScreenTipService.ScreenTipFooterProperty, value);
    }

  /// <summary>
  /// Gets the screen tip header of the specified object.
  /// </summary>
  /// <param name = "obj">The object whose value is read.</param>
  /// <returns>The screen tip header
  /// .</returns>
    public static object GetScreenTipHeader(AvaloniaObject obj) => obj.GetValue<object>(ScreenTipService.ScreenTipHeaderProperty);

  /// <summary>
  /// Sets the screen tip header of the specified object.
  /// </summary>
  /// <param name = "obj">The object whose value is set
  /// .</param>
  /// <param name = "value">The value to set.</param>
    public static void SetScreenTipHeader(AvaloniaObject obj, object value)
    {
      obj.SetValue<object>(ScreenTipService.ScreenTipHeaderProperty, value);
    }
}
