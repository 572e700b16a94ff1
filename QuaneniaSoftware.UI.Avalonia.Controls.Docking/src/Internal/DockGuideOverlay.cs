/*
 * Shows dock guides and animated drop previews over a target DockHost while content from another
 * DockHost is being dragged. The drag code passes pointer positions to UpdateDragPosition. That
 * method first hit-tests the visible guides and otherwise searches the host's nodes, setting
 * CurrentDockTarget to move the guide cross and CurrentGuideTarget to choose the drop location. A
 * change of CurrentGuideTarget marks the selected guide and picks a TryRefresh method, which gets
 * bounds from GetOuterPreviewBounds or GetInnerPreviewBounds and passes them to
 * ShowDropPreviewLayer. Two preview layers take turns so one can fade out while the other fades
 * in, and guides and previews start at zero opacity until DockGuideAnimate reveals them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;

#nullable enable
namespace QuaneniaSoftware.Internal
{
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member
  /// <summary>Implements a <see cref="Grid"/> that shows dock guides and drop previews over a target <see cref="DockHost"/>.</summary>
  internal class DockGuideOverlay : Grid
  {
    /// <summary>The animation styles of a dock guide.</summary>
    [Flags]
    private enum DockGuideAnimationStyle
    {
      /// <summary>
      /// None makes DockGuideAnimate use the instant duration whatever the dock site allows.
      /// </summary>
      None = 0,
      ScaleX = 1,
      ScaleY = 2,
      /// <summary>
      /// ScaleXY is the union of ScaleX and ScaleY, so HasFlag reports true for both axes.
      /// </summary>
      ScaleXY = 3
    }

    /// <summary>
    /// One shared animator runs every AnimateOpacity call on the overlay itself.
    /// </summary>
    private readonly FadeAnimator _pendingGuidePanelAnimator = new FadeAnimator();
    /// <summary>
    /// Set to true at the end of the first Loaded run, so the outer guides are animated in only
    /// once, even if Loaded fires again.
    /// </summary>
    private bool _isDrag;

    private readonly bool _isAttachEnabled;

    private readonly bool _isNodeInnerDockingEnabled;

    private readonly bool _isSideDockingEnabled;

    private readonly global::Avalonia.Size _maximumDropPreviewSize;

    private readonly DockHost _source;

    /// <summary>
    /// Null when the dragged content is not a DockTarget; otherwise hit-testing uses it to keep the
    /// dragged item from targeting itself.
    /// </summary>
    private readonly DockTarget? _sourceDockTarget;

    /// <summary>
    /// Canvas for the two preview layers and the cross, which are placed with Canvas.SetLeft and
    /// Canvas.SetTop in target host coordinates.
    /// </summary>
    private readonly Canvas _templateRoot;

    /// <summary>
    /// Backing field of CurrentDockTarget; the setter compares by reference.
    /// </summary>
    private DockTarget? _currentDockTarget;

    /// <summary>
    /// Backing field of CurrentGuideTarget; the setter compares with Equals.
    /// </summary>
    private DockGuideTarget? _currentSelection;

    private readonly DockGuideCross _dockGuideCross;

    private readonly DockGuideOuterBottom _dockGuideOuterBottom;

    private readonly DockGuideOuterLeft _dockGuideOuterLeft;

    private readonly DockGuideOuterRight _dockGuideOuterRight;

    private readonly DockGuideOuterTop _dockGuideOuterTop;

    /// <summary>
    /// Layer that gets the next position and geometry; ShowDropPreviewLayer swaps it with the spare
    /// whenever it is already showing.
    /// </summary>
    private DockPreview _dropPreviewLayer;

    /// <summary>
    /// Holds the layer that is fading out, or the unused one, until the next swap.
    /// </summary>
    private DockPreview _spareDropPreviewLayer;

    private readonly DockHost _target;

    /// <summary>Initializes a new instance of the <see cref="DockGuideOverlay"/> class.</summary>
    /// <param name="draggedDockHost">The source <see cref="DockHost"/> where the drag originated.</param>
    /// <param name="targetDockHost">The target <see cref="DockHost"/> where a drop location is being targeted.</param>
    /// <param name="maximumDropPreviewSize">The maximum size allowed for a side docking drop preview.</param>
    /// <param name="isSideDockingEnabled">A value indicating whether outer and inner side docking is enabled.</param>
    /// <param name="isAttachEnabled">A value indicating whether attaching is enabled.</param>
    /// <param name="isNodeInnerDockingEnabled">A value indicating whether inner docking is enabled for panel and window nodes.</param>
    /// <exception cref="ArgumentNullException"><paramref name="draggedDockHost"/> is <c>null</c>.</exception>
    /// <exception cref="ArgumentNullException"><paramref name="targetDockHost"/> is <c>null</c>.</exception>
    public DockGuideOverlay(DockHost draggedDockHost, DockHost targetDockHost, global::Avalonia.Size maximumDropPreviewSize, bool isSideDockingEnabled, bool isAttachEnabled, bool isNodeInnerDockingEnabled)
    {
      // The null checks come first, so the guide controls below can take the target as a reference
      // that is never null.
      this._source = draggedDockHost ?? throw new ArgumentNullException(nameof(draggedDockHost));
      this._target = targetDockHost ?? throw new ArgumentNullException(nameof(targetDockHost));
      this._maximumDropPreviewSize = maximumDropPreviewSize;
      this._isSideDockingEnabled = isSideDockingEnabled;
      this._isAttachEnabled = isAttachEnabled;
      this._isNodeInnerDockingEnabled = isNodeInnerDockingEnabled;

      // The cast yields null when the dragged content is not a DockTarget.
      this._sourceDockTarget = this._source.GetDraggedContent() as DockTarget;

      // Initialize controls
      this._templateRoot = new Canvas();
      // The canvas is added before the four outer guides, so the outer guides draw above the cross
      // and the previews. Inside the canvas the previews come before the cross, so the cross draws
      // on top of them.
      this.Children.Add(this._templateRoot);
      // Hit testing is off so a preview never takes pointer input from the guides or the content
      // under it. The centered transform origin makes the scale animation grow from the middle.
      this._dropPreviewLayer = new DockPreview { IsHitTestVisible = false, Opacity = 0, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this._spareDropPreviewLayer = new DockPreview { IsHitTestVisible = false, Opacity = 0, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this._templateRoot.Children.Add(this._dropPreviewLayer);
      this._templateRoot.Children.Add(this._spareDropPreviewLayer);

      // The cross stays visible but at zero opacity. UpdateDragPosition filters out guides inside
      // a cross whose opacity is zero.
      this._dockGuideCross = new DockGuideCross { Opacity = 0, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this._templateRoot.Children.Add(this._dockGuideCross);

      // The outer guides start both hidden and transparent; the Loaded handler shows only those
      // the dock site allows.
      this._dockGuideOuterLeft = new DockGuideOuterLeft { Target = this._target, Opacity = 0, IsVisible = false, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this.Children.Add(this._dockGuideOuterLeft);

      this._dockGuideOuterTop = new DockGuideOuterTop { Target = this._target, Opacity = 0, IsVisible = false, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this.Children.Add(this._dockGuideOuterTop);

      this._dockGuideOuterRight = new DockGuideOuterRight { Target = this._target, Opacity = 0, IsVisible = false, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this.Children.Add(this._dockGuideOuterRight);

      this._dockGuideOuterBottom = new DockGuideOuterBottom { Target = this._target, Opacity = 0, IsVisible = false, RenderTransform = new global::Avalonia.Media.ScaleTransform(), RenderTransformOrigin = new RelativePoint(new global::Avalonia.Point(0.5, 0.5), RelativeUnit.Relative) };
      this.Children.Add(this._dockGuideOuterBottom);

      // Outer guides are armed only for the four layout kinds listed; for any other kind they stay
      // hidden for the life of the overlay.
      switch (targetDockHost.LayoutKind)
      {
        case DockLayoutKind.Root:
        case DockLayoutKind.Embedded:
        case DockLayoutKind.Hosted:
        case DockLayoutKind.Standalone:
          // Show the outer guides once loaded
          this.Loaded += delegate
          {
            if (this._isDrag)
              return;

            DockTarget target = targetDockHost;
            // All three checks must pass: side docking enabled, the target shows guides, and the
            // target accepts an outer side dock from the dragged host.
            if (isSideDockingEnabled && target.HasDockGuides && target.SupportsOuterSideDock(draggedDockHost))
            {
              var outer = DockGuideKinds.Outer;
              var dockSite = target.DockSite;
              if ((draggedDockHost != null) && (dockSite != null))
                outer = dockSite.GetAllowedDockGuides(draggedDockHost, target, outer);

              if (outer.HasFlag(DockGuideKinds.OuterLeft))
              {
                this._dockGuideOuterLeft.IsVisible = true;
                // Passing false animates the guide in; with ScaleX the scale runs from 0.92 to 1
                // while 0 and 1 are passed as start and end values.
                this.DockGuideAnimate(this._dockGuideOuterLeft, false, DockGuideAnimationStyle.ScaleX, 0d, 1d);
              }

              if (outer.HasFlag(DockGuideKinds.OuterTop))
              {
                this._dockGuideOuterTop.IsVisible = true;
                this.DockGuideAnimate(this._dockGuideOuterTop, false, DockGuideAnimationStyle.ScaleX, 0d, 1d);
              }

              if (outer.HasFlag(DockGuideKinds.OuterRight))
              {
                this._dockGuideOuterRight.IsVisible = true;
                this.DockGuideAnimate(this._dockGuideOuterRight, false, DockGuideAnimationStyle.ScaleX, 0d, 1d);
              }

              if (outer.HasFlag(DockGuideKinds.OuterBottom))
              {
                this._dockGuideOuterBottom.IsVisible = true;
                this.DockGuideAnimate(this._dockGuideOuterBottom, false, DockGuideAnimationStyle.ScaleX, 0d, 1d);
              }
            }

            // Set even when no guide was shown, so a later Loaded does nothing.
            this._isDrag = true;
          };
          break;
      }
    }

    /// <summary>Animates the opacity of the overlay.</summary>
    /// <param name="isTrue">Whether the overlay is shown.</param>
    internal void AnimateOpacity(bool isTrue)
    {
      // The animation starts from the current Opacity rather than a fixed value, so reversing it
      // midway continues from where the overlay is.
      this._pendingGuidePanelAnimator.AnimateSetters(this,
        new SetterCollection<Setter>(new Setter(OpacityProperty, this.Opacity)),
        new SetterCollection<Setter>(new Setter(OpacityProperty, isTrue ? 1d : 0d)),
          isTrue ? AnimationSettings.Instance.StandardEnterDuration : AnimationSettings.Instance.StandardExitDuration,
          isTrue ? AnimationSettings.Instance.StandardEnterEasing : AnimationSettings.Instance.StandardExitEasing,
          null);
    }

    /// <summary>
    /// isTrue means hide: the scale goes 1 to 0.92, and 0.92 to 1 when false. scaleIn and scaleOut
    /// are passed through unchanged. overrideContext forces the instant duration.
    /// </summary>
    private void DockGuideAnimate(Control control, bool isTrue, DockGuideAnimationStyle dockGuideAnimationStyle, double scaleIn, double scaleOut, bool overrideContext = false)
    {
      if (control == null)
        throw new ArgumentNullException(nameof(control));
      // For example, hiding the cross calls with isTrue true, so it shrinks to 92 percent while
      // its opacity animation runs.
      var scaleInValue = isTrue ? 1d : 0.92d;
      var scaleOutValue = isTrue ? 0.92d : 1d;

      var isScaleX = dockGuideAnimationStyle.HasFlag(DockGuideAnimationStyle.ScaleX);
      var isScaleY = dockGuideAnimationStyle.HasFlag(DockGuideAnimationStyle.ScaleY);

      // Use an instant animation if it is disallowed via dock site
      var dockSite = this.GetTargetHost()?.DockSite;
      // The animated duration is used only when no override was asked for, the target host has a
      // dock site with guide animation enabled, and the style is not None. Otherwise
      // InstantDuration applies, so a missing dock site also means no animation.
      var duration = ((!overrideContext) && (dockSite != null) && (dockSite.IsDockGuideAnimationEnabled) && (dockGuideAnimationStyle != DockGuideAnimationStyle.None))
        ? isTrue ? AnimationSettings.Instance.StandardExitDuration : AnimationSettings.Instance.StandardEnterDuration
          : AnimationSettings.Instance.InstantDuration;

      // Animate
      ControlFadeAnimator.StartOpacityScaleAnimation(control, duration, isScaleX, isScaleY, scaleIn, scaleOut, scaleInValue, scaleOutValue);
    }

    /// <summary>Creates an <see cref="Geometry"/> instance appropriate to dock with the specified <see cref="Rect"/>.</summary>
    /// <param name="rect">The rectangle.</param>
    /// <param name="dock">The <see cref="Dock"/> side of the tab strip.</param>
    /// <param name="tabStripThickness">The tab strip thickness.</param>
    /// <returns>An <see cref="Geometry"/> instance.</returns>
    private static Geometry CreateGeometryForQuadrant(Rect rect, Dock dock, double tabStripThickness)
    {
      // Builds the outline of the attach preview for a tab group: the body of the group plus a
      // tab-shaped notch over its tab strip, so the preview reads as a new tab.
      var isLeftOrRight = (dock == Dock.Left) || (dock == Dock.Right);
      // The tab shape is drawn only if more than 5 units remain across the strip axis. For a Top
      // strip 20 high on a 150-high rect that is 130, so the path is used; on a 22-high rect it is
      // 2, and a plain rectangle is returned.
      var canShowTab = (isLeftOrRight ? rect.Width : rect.Height) - tabStripThickness > 5;
      // The tab is at most 30 high (for side strips) or 70 wide (for top or bottom strips), and
      // never more than half the rect in that direction.
      var height = Math.Min(30, rect.Height / 2);
      var width = Math.Min(70, rect.Width / 2);

      if (!canShowTab)
      {
        return new RectangleGeometry
        {
          Rect = rect
        };
      }

      // Left strip: the body starts tabStripThickness in from the left edge, and a tab of the
      // computed height sits at the top-left over the strip.
      if (dock == Dock.Left)
      {
        return new PathGeometry
        {
          Figures = new PathFigures {
            new PathFigure {
              IsClosed = true,
              StartPoint = new global::Avalonia.Point(rect.Left, rect.Top),
              Segments =
                new PathSegments {
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Top) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Bottom) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left + tabStripThickness, rect.Bottom) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left + tabStripThickness, rect.Top + height) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left, rect.Top + height) }
                }
            }
          }
        };
      }
      else if (dock == Dock.Top)
      {
        return new PathGeometry
        {
          Figures = new PathFigures {
            new PathFigure {
              IsClosed = true,
              StartPoint = new global::Avalonia.Point(rect.Left, rect.Top),
              Segments =
                new PathSegments {
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left + width, rect.Top) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left + width, rect.Top + tabStripThickness) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Top + tabStripThickness) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Bottom) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left, rect.Bottom) }
                }
            }
          }
        };
      }
      else if (dock == Dock.Right)
      {
        return new PathGeometry
        {
          Figures = new PathFigures {
            new PathFigure {
              IsClosed = true,
              StartPoint = new global::Avalonia.Point(rect.Left, rect.Top),
              Segments =
                new PathSegments {
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Top) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Top + height) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right - tabStripThickness, rect.Top + height) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right - tabStripThickness, rect.Bottom) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left, rect.Bottom) }
                }
            }
          }
        };
      }
      else
      {
        return new PathGeometry
        {
          Figures = new PathFigures {
            new PathFigure {
              IsClosed = true,
              StartPoint = new global::Avalonia.Point(rect.Left, rect.Top),
              Segments =
                new PathSegments {
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Top) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Right, rect.Bottom - tabStripThickness) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left + width, rect.Bottom - tabStripThickness) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left + width, rect.Bottom) },
                  new LineSegment { Point = new global::Avalonia.Point(rect.Left, rect.Bottom) }
                }
            }
          }
        };
      }
    }

    /// <summary>Creates a drag preview <see cref="Rect"/> with the appropriate border rounded by the edge border thickness.</summary>
    /// <param name="rect">The rectangle.</param>
    /// <returns>A drag preview <see cref="Rect"/>.</returns>
    private global::Avalonia.Rect CreateRoundedRect(global::Avalonia.Rect rect)
    {
      // Only the left border thickness is read, and it is taken as uniform. When no layer exists
      // the inset is 0.
      var edgeBorderThickness = this._dropPreviewLayer?.BorderThickness.Left ?? 0;
      // Insets half the border on each side so the border stroke falls inside the area. For border
      // 2, rect 0,0,100,50 becomes 1,1,98,48; Math.Max keeps a tiny rect from getting a negative
      // size.
      return new global::Avalonia.Rect(
        rect.X + (edgeBorderThickness / 2),
        rect.Y + (edgeBorderThickness / 2),
        Math.Max(0, rect.Width - edgeBorderThickness),
        Math.Max(0, rect.Height - edgeBorderThickness));
    }

    /// <summary>Hides the drop preview layer.</summary>
    private void HideDropPreviewLayer()
      => this.ShowDropPreviewLayer(0, 0, null);

    /// <summary>Show the drop preview layer.</summary>
    /// <param name="x">The location on the X axis.</param>
    /// <param name="y">The location on the Y axis.</param>
    /// <param name="clip">The <see cref="Geometry"/> for clipping.</param>
    private void ShowDropPreviewLayer(double x, double y, Geometry? clip)
    {
      // Both layers are created in the constructor; the check returns early if either is missing.
      if ((this._dropPreviewLayer == null) || (this._spareDropPreviewLayer == null))
        return;

      // Hide the visible preview layer and swap in the other one
      if (this._dropPreviewLayer.Opacity > 0)
      {
        // The outgoing layer is animated out. The value passed is 0.4 when the preview is only
        // being hidden and 0 when another preview is replacing it.
        this.DockGuideAnimate(this._dropPreviewLayer, true, DockGuideAnimationStyle.ScaleXY, clip != null ? 0 : 0.4, 0);
        // After the swap the old layer keeps fading out on its own, and the fresh layer is the one
        // positioned and shown below.
        var previousLayer = this._dropPreviewLayer;
        this._dropPreviewLayer = this._spareDropPreviewLayer;
        this._spareDropPreviewLayer = previousLayer;
      }

      // Move new preview layer into position
      Canvas.SetLeft(this._dropPreviewLayer, x);
      // Coordinates are relative to the canvas, which the callers fill with positions relative to
      // the target host.
      Canvas.SetTop(this._dropPreviewLayer, y);

      // Assign clip
      this._dropPreviewLayer.Geometry = clip;

      // Animate
      if (clip != null)
        this.DockGuideAnimate(this._dropPreviewLayer, false, DockGuideAnimationStyle.ScaleXY, 0, 0.4);
    }

    /// <summary>Attempts to refresh the drop preview for attaching to an element.</summary>
    /// <param name="element">The drop element.</param>
    /// <returns><c>true</c> if a preview is shown; otherwise, <c>false</c>.</returns>
    private bool TryRefreshCenterQuadrant(Control? element)
    {
      if (element == null)
        return false;

      // The element's origin is mapped into target host coordinates; if no transform exists, for
      // example when the element is not in the same visual tree, the origin falls back to 0,0.
      var renderTransform = element.TransformToVisual(this.GetTargetHost());
      var origin = renderTransform.HasValue ? renderTransform.Value.Transform(new global::Avalonia.Point()) : new global::Avalonia.Point();
      var windowRect = new global::Avalonia.Rect(origin, element.Bounds.Size);
      // The preview geometry is built at local 0,0 because the layer itself is moved to the
      // element's origin by ShowDropPreviewLayer.
      var dropPreviewRect = this.CreateRoundedRect(new global::Avalonia.Rect(new global::Avalonia.Point(), windowRect.Size));

      Geometry? geometry = null;
      if (element is TabGroupTarget tabGroupTarget)
      {
        var tabStripSize = tabGroupTarget.GetSizeAscent(tabGroupTarget.TabPanelSize);
        // A strip size that rounds to 0 at two decimals, such as one not yet measured, falls back
        // to 20 so the tab shape still has height.
        if (Math.Round(tabStripSize, 2) == 0)
          tabStripSize = 20;

        geometry = DockGuideOverlay.CreateGeometryForQuadrant(dropPreviewRect, tabGroupTarget.TabStripPlacement, tabStripSize);
      }

      // Elements that are not tab groups get a plain rounded rectangle over their whole bounds.
      this.ShowDropPreviewLayer(windowRect.X, windowRect.Y, geometry ?? new RectangleGeometry { Rect = dropPreviewRect });
      return true;
    }

    /// <summary>Attempts to refresh the drop preview for an outer side of the target host.</summary>
    /// <param name="dock">The <see cref="Dock"/> target side.</param>
    /// <returns><c>true</c> if a preview is shown; otherwise, <c>false</c>.</returns>
    private bool TryRefreshRootQuadrant(Dock dock)
    {
      var targetDockHost = this.GetTargetHost();
      // Without a content area there is nothing to preview against, so false is returned and the
      // setter hides the preview.
      if (targetDockHost?.GetContentArea() == null)
        return false;

      // The bounds are already in target host coordinates; only their size goes into the geometry,
      // and the position moves the layer.
      var windowRect = DockGuideOverlay.GetOuterPreviewBounds(this.GetTargetHost(), dock, this._maximumDropPreviewSize);
      var dropPreviewRect = this.CreateRoundedRect(new global::Avalonia.Rect(0, 0, windowRect.Width, windowRect.Height));
      this.ShowDropPreviewLayer(windowRect.X, windowRect.Y, new RectangleGeometry { Rect = dropPreviewRect });
      return true;
    }

    /// <summary>Attempts to refresh the drop preview for an inner side of an element.</summary>
    /// <param name="element">The element in the drop location.</param>
    /// <param name="dock">The <see cref="Dock"/> target side.</param>
    /// <returns><c>true</c> if a preview is shown; otherwise, <c>false</c>.</returns>
    private bool TryRefreshQuadrant(Control? element, Dock dock)
    {
      var targetDockHost = this.GetTargetHost();
      // Both the host and the element are needed to find the split container and to map
      // coordinates, so either being null means no preview.
      if ((targetDockHost == null) || (element == null))
        return false;

      // Any limit on size or splitter placement comes from GetInnerPreviewBounds; this method only
      // rounds and positions the result.
      var windowRect = DockGuideOverlay.GetInnerPreviewBounds(targetDockHost, element, dock, this._maximumDropPreviewSize);
      var dropPreviewRect = this.CreateRoundedRect(
        new global::Avalonia.Rect(0, 0, windowRect.Width, windowRect.Height));
      this.ShowDropPreviewLayer(windowRect.X, windowRect.Y, new RectangleGeometry { Rect = dropPreviewRect });

      return true;
    }

    /// <summary>Gets or sets the dock target under the pointer, for which the dock guide cross is shown.</summary>
    [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    private DockTarget? CurrentDockTarget
    {
      // Reads the field without side effects; all work happens in the setter.
      get => this._currentDockTarget;
      set
      {
        // Repeated sets with the same target, as happens on each pointer move over one node,
        // return at once and do not restart the cross animation.
        if (ReferenceEquals(this._currentDockTarget, value))
          return;

        // Hide the cross of the previous target
        if (this._currentDockTarget != null)
          this.DockGuideAnimate(this._dockGuideCross, true, DockGuideAnimationStyle.ScaleX, 1, 0, value != null);

        this._currentDockTarget = value;

        // When the new target is not a Control or offers no guide kinds, the cross is left hidden
        // and not repositioned.
        if ((!(this._currentDockTarget is Control element)) || (!this.UpdateDockGuideCross()))
          return;

        // Center the cross over the target
        var center = new global::Avalonia.Point(Math.Round(element.Bounds.Width / 2), Math.Round(element.Bounds.Height / 2));
        var renderTransform = element.TransformToVisual(this.GetTargetHost());
        if (renderTransform.HasValue)
          center = renderTransform.Value.Transform(center);

        // Measuring with a generous bound gives the cross a DesiredSize even if layout has not run
        // for it yet, which the centering below needs.
        this._dockGuideCross.Measure(new global::Avalonia.Size(1000, 1000));
        // For a cross 112 wide centered at x 150, the left edge is 150 minus 56, so 94.
        Canvas.SetLeft(this._dockGuideCross, center.X - Math.Round(this._dockGuideCross.DesiredSize.Width / 2));
        Canvas.SetTop(this._dockGuideCross, center.Y - Math.Round(this._dockGuideCross.DesiredSize.Height / 2));
        this.DockGuideAnimate(this._dockGuideCross, false, DockGuideAnimationStyle.ScaleX, 0, 1);
      }
    }

    /// <summary>Updates the guides of the dock guide cross for the current dock target.</summary>
    /// <returns><c>true</c> if any guide is available; otherwise, <c>false</c>.</returns>
    private bool UpdateDockGuideCross()
    {
      // Starts from None, so a null target or one without guides returns false and leaves the
      // cross with no guides.
      var dockGuideKinds = DockGuideKinds.None;
      var target = this._currentDockTarget;
      if ((target != null) && target.HasDockGuides)
      {
        // Panel and window nodes get inner guides only when the node inner docking flag is on;
        // other targets need only side docking.
        var isNode = (target is IPanelNode) || (target is IWindowNode);

        if (this._isSideDockingEnabled && target.SupportsOuterSideDock(this._source))
          dockGuideKinds |= DockGuideKinds.Outer;

        if (((!isNode) || this._isNodeInnerDockingEnabled) && this._isSideDockingEnabled && target.SupportsInnerSideDock(this._source))
          dockGuideKinds |= DockGuideKinds.Inner;

        if (this._isAttachEnabled && target.SupportsAttach(this._source))
          dockGuideKinds |= DockGuideKinds.Center;

        var dockSite = target.DockSite;
        if ((this._source != null) && (dockSite != null))
          dockGuideKinds = dockSite.GetAllowedDockGuides(this._source, target, dockGuideKinds);
      }

      var hasOuter = dockGuideKinds.HasFlag(DockGuideKinds.Outer);
      var hasInner = dockGuideKinds.HasFlag(DockGuideKinds.Inner);
      var hasCenter = dockGuideKinds.HasFlag(DockGuideKinds.Center);

      // Each group of guides gets the target only if its kinds survived; otherwise it gets null.
      var outerTarget = hasOuter ? target : null;
      var innerTarget = hasInner ? target : null;
      var centerTarget = hasCenter ? target : null;
      if (outerTarget is IPanelNode panelNode)
        outerTarget = panelNode.MdiHost as DockTarget;

      this._dockGuideCross.UQO(outerTarget, innerTarget, centerTarget, dockGuideKinds);
      // The non-short-circuit OR is used, but every operand is a plain bool, so the result is the
      // same as with ||.
      return hasOuter | hasInner | hasCenter;
    }

    /// <summary>Updates the drop preview for the active <see cref="CurrentGuideTarget"/>.</summary>
    /// <returns><c>true</c> if a drop preview is shown; otherwise, <c>false</c>.</returns>
    private bool UpdateGuidePanelPreviewLayer()
    {
      // A null selection or one with no target means there is nothing to preview, and the setter
      // then hides the layer.
      var target = this.CurrentGuideTarget?.GetTarget();
      if (target == null)
        return false;

      var dockSide = this.CurrentGuideTarget!.GetDockSide();
      // No dock side means an attach or center drop; only Control targets can give bounds for it.
      if (!dockSide.HasValue)
      {
        if (target is Control element)
          return this.TryRefreshCenterQuadrant(element);
        return false;
      }

      var dock = dockSide.Value;
      // The target host itself maps to an outer preview across its whole content area. Window
      // nodes, tab groups and workspaces get an inner preview beside that element.
      if (target == this.GetTargetHost())
        return this.TryRefreshRootQuadrant(dock);
      else if (target is IWindowNode windowNode)
        return this.TryRefreshQuadrant(windowNode as Control, dock);
      else if (target is TabGroupTarget tabGroupTarget)
        return this.TryRefreshQuadrant(tabGroupTarget as Control, dock);
      else if (target is Workspace workspace)
        return this.TryRefreshQuadrant(workspace, dock);

      // Any other target type has no preview, so the caller hides the layer.
      return false;
    }

    /// <summary>Gets the bounds of the drop preview for an outer side of a <see cref="DockHost"/>.</summary>
    /// <param name="dockHost">The <see cref="DockHost"/>.</param>
    /// <param name="dock">The <see cref="Dock"/> target side.</param>
    /// <param name="maximumSize">The maximum size of the preview.</param>
    /// <returns>The preview bounds.</returns>
    public static global::Avalonia.Rect GetOuterPreviewBounds(DockHost dockHost, Dock dock, global::Avalonia.Size maximumSize)
    {
      // The 200 by 200 at 0,0 is what comes back when the host or its content area is null.
      double x = 0;
      double y = 0;
      double width = 200;
      double height = 200;

      if (dockHost?.GetContentArea() != null)
      {
        // The content area is mapped into host coordinates, so the result can be used directly as
        // canvas positions in the overlay.
        var renderTransform = dockHost.GetContentArea().TransformToVisual(dockHost);
        var origin = renderTransform.HasValue ? renderTransform.Value.Transform(new global::Avalonia.Point()) : new global::Avalonia.Point();
        var hostRect = new global::Avalonia.Rect(origin, dockHost.GetContentArea().Bounds.Size);

        if ((dock == Dock.Left) || (dock == Dock.Right))
        {
          // Outer side previews take at most half the host and at most the maximum size. The 200 x
          // 200 defaults apply only when the host or its content area is null.
          width = Math.Max(0, Math.Min(hostRect.Width / 2, maximumSize.Width));
          height = hostRect.Height;
        }
        else
        {
          width = hostRect.Width;
          height = Math.Max(0, Math.Min(hostRect.Height / 2, maximumSize.Height));
        }

        // Worked example: content 800 by 600 at 10,20, dock Right, maximum 300 by 300. The width
        // is min(400, 300) = 300, the height 600, and the rect is 510,20,300,600. Left and Top, in
        // the default case, keep the content area's top-left corner.
        switch (dock)
        {
          case Dock.Bottom:
            x = hostRect.X;
            y = hostRect.Bottom - height;
            break;
          case Dock.Right:
            x = hostRect.Right - width;
            y = hostRect.Y;
            break;
          default:
            x = hostRect.X;
            y = hostRect.Y;
            break;
        }
      }

      return new global::Avalonia.Rect(x, y, width, height);
    }

    /// <summary>Gets the bounds of the drop preview for an inner side of an element.</summary>
    /// <param name="dockHost">The <see cref="DockHost"/> containing the element.</param>
    /// <param name="element">The element.</param>
    /// <param name="dock">The <see cref="Dock"/> target side.</param>
    /// <param name="maximumSize">The maximum size of the preview.</param>
    /// <returns>The preview bounds.</returns>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    public static global::Avalonia.Rect GetInnerPreviewBounds(DockHost dockHost, Control element, Dock dock, global::Avalonia.Size maximumSize)
    {
      double x = 0;
      double y = 0;
      double width = 200;
      double height = 200;

      // The 200 by 200 defaults at 0,0 are returned when either argument is null.
      if ((dockHost != null) && (element != null))
      {
        // Only a split container laid out along the same axis as the dock side counts; for
        // example, a Left drop inside a vertical split is treated as not in a split.
        var orientation = ((dock == Dock.Left) || (dock == Dock.Right)) ? Orientation.Horizontal : Orientation.Vertical;
        var splitContainer = SplitContainer.FindParentSplitContainer(element)?.Item1;
        var isInSplit = (splitContainer != null) && (splitContainer.Orientation == orientation);
        // Outside a matching split the info becomes index -1 and count 0 with no neighbors. The
        // index -1 later selects the simple edge placement.
        var splitInfo = isInSplit ? splitContainer!.GetDockedChildInfo(element) : Tuple.Create<int, int, DockablePanel, DockablePanel>(-1, 0, null!, null!);
        var index = splitInfo.Item1;
        var count = splitInfo.Item2;
        var isPreviousWorkspace = splitInfo.Item3?.ContainsWorkspace ?? false;
        var isNextWorkspace = splitInfo.Item4?.ContainsWorkspace ?? false;

        // Sizes are halved and floored, so a 301-wide element gives 150.
        var halfElementSize = new global::Avalonia.Size(Math.Floor(element.Bounds.Width / 2), Math.Floor(element.Bounds.Height / 2));
        var halfSplitSize = isInSplit
          ? new global::Avalonia.Size(Math.Floor(splitContainer!.Bounds.Width / 2), Math.Floor(splitContainer.Bounds.Height / 2))
          : halfElementSize;
        var workspace = dockHost.Workspace;
        // The workspace's half size is added only inside a matching split, which lets the preview
        // grow past half the element there. Elsewhere it stays zero.
        var halfWorkspaceSize = (isInSplit && (workspace != null))
          ? new global::Avalonia.Size(Math.Floor(workspace!.Bounds.Width / 2), Math.Floor(workspace.Bounds.Height / 2))
          : default(global::Avalonia.Size);

        var elementTransform = element.TransformToVisual(dockHost);
        var elementOrigin = elementTransform.HasValue ? elementTransform.Value.Transform(new global::Avalonia.Point()) : new global::Avalonia.Point();
        var elementRect = new global::Avalonia.Rect(elementOrigin, element.Bounds.Size);

        var splitRect = elementRect;
        // The split rect is computed whenever a container exists, but it is used only by the split
        // branch below as the clamping range.
        if (splitContainer != null)
        {
          var splitTransform = splitContainer.TransformToVisual(dockHost);
          var splitOrigin = splitTransform.HasValue ? splitTransform.Value.Transform(new global::Avalonia.Point()) : new global::Avalonia.Point();
          splitRect = new global::Avalonia.Rect(splitOrigin, splitContainer.Bounds.Size);
        }

        if ((dock == Dock.Left) || (dock == Dock.Right))
        {
          // The preview width is the smallest of half the split, half the element plus half the
          // workspace, and the maximum. Example: element 300, split 1000, no workspace, maximum
          // 400 gives min(500, min(150, 400)) = 150.
          width = Math.Max(0, Math.Min(halfSplitSize.Width, Math.Min(halfElementSize.Width + halfWorkspaceSize.Width, maximumSize.Width)));
          height = elementRect.Height;
        }
        else
        {
          width = elementRect.Width;
          height = Math.Max(0, Math.Min(halfSplitSize.Height, Math.Min(halfElementSize.Height + halfWorkspaceSize.Height, maximumSize.Height)));
        }

        // Index -1 means the element was not found among the split's docked children, so the
        // simple edge placement is used instead.
        if (isInSplit && (index != -1))
        {
          // Center the preview over the splitter to the neighbor when there is one
          switch (dock)
          {
            case Dock.Bottom:
              x = elementRect.X;
              // The last child in the split, where index is count minus 1 or more, gets no shift.
              // A workspace neighbor pushes the preview a full height plus one splitter into it.
              // Any other neighbor shifts it by half its height. The result is clamped inside the
              // split rect.
              y = Math.Max(splitRect.Y, Math.Min(splitRect.Bottom - height, elementRect.Bottom - height + (index >= count - 1 ? 0 : isNextWorkspace ? dockHost.SplitterSize + height : Math.Round(height / 2))));
              break;
            case Dock.Left:
              // The first child, with index 0, gets no shift. Example: element at x 500 with a
              // 150-wide preview and a plain previous neighbor gives x = 500 - 75 = 425, which
              // straddles the splitter. That is then clamped between the split's left edge and its
              // right edge minus the width.
              x = Math.Max(splitRect.X, Math.Min(splitRect.Right - width, elementRect.X - (index == 0 ? 0 : isPreviousWorkspace ? width + dockHost.SplitterSize : Math.Round(width / 2))));
              y = elementRect.Y;
              break;
            case Dock.Right:
              // Mirrors the Left case at the right edge: the preview starts at Right minus width
              // and moves toward the next neighbor unless this is the last child.
              x = Math.Max(splitRect.X, Math.Min(splitRect.Right - width, elementRect.Right - width + (index >= count - 1 ? 0 : isNextWorkspace ? dockHost.SplitterSize + width : Math.Round(width / 2))));
              y = elementRect.Y;
              break;
            default:
              x = elementRect.X;
              // Top, the default case, mirrors Left on the vertical axis, shifting up toward the
              // previous neighbor.
              y = Math.Max(splitRect.Y, Math.Min(splitRect.Bottom - height, elementRect.Y - (index == 0 ? 0 : isPreviousWorkspace ? height + dockHost.SplitterSize : Math.Round(height / 2))));
              break;
          }
        }
        else
        {
          // Without a usable split the preview simply hugs the chosen inner edge of the element.
          switch (dock)
          {
            case Dock.Bottom:
              x = elementRect.X;
              y = elementRect.Bottom - height;
              break;
            case Dock.Right:
              x = elementRect.Right - width;
              y = elementRect.Y;
              break;
            default:
              x = elementRect.X;
              y = elementRect.Y;
              break;
          }
        }
      }

      return new global::Avalonia.Rect(x, y, width, height);
    }

    /// <summary>Updates the visible drop guides.</summary>
    /// <param name="point">The <see cref="global::Avalonia.Point"/> location where the drag cursor is currently positioned.</param>
    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public void UpdateDragPosition(global::Avalonia.Point point)
    {
      // The guide stays null unless the pointer is over one, and only then is the node search
      // below skipped.
      DockGuideBase? guide = null;

      // Guides are searched only while the overlay is in a TopLevel, since TranslatePoint needs a
      // connected visual tree.
      if (TopLevel.GetTopLevel(this) != null)
      {
        // Iterate only visible guides
        using var guideEnumerator = this.GetVisualDescendants().OfType<DockGuideBase>()
              .Where(x => { if (x.IsVisible == false) return false; var cross = x.FindAncestorOfType<DockGuideCross>(false); return (cross != null ? (cross.IsVisible && cross.Opacity > 0) : true) && (x.Opacity > 0); }).GetEnumerator();

        // The first guide whose bounds contain the point wins, in visual descendant order; a guide
        // inside a cross counts only while that cross is visible and not fully transparent.
        while (guideEnumerator.MoveNext())
        {
          var current = guideEnumerator.Current;
          if (current != null)
          {
            // Do the hit test
            var guideLocation = current.TranslatePoint(new global::Avalonia.Point(), this);
            if (guideLocation != null)
            {
              // The rect is in overlay coordinates, which is the space the incoming point is
              // compared in.
              var guideRect = new global::Avalonia.Rect(guideLocation.Value, current.Bounds.Size);
              if (guideRect.Contains(point))
              {
                guide = current;
                break;
              }
            }
          }
        }
      }

      DockGuideTarget? selection = null;
      if (guide != null)
      {
        var renderTransform = this.TransformToVisual(guide);
        // The guide resolves the exact part hit from a point in its own coordinates.
        // CurrentDockTarget is left unchanged here, so the cross the pointer is over stays shown.
        selection = guide.HitTest(renderTransform.HasValue ? renderTransform.Value.Transform(point) : point);
      }
      else
      {
        // Without a guide under the pointer, the node under it picks which target the cross
        // appears over.
        var newTarget = NodeSearch.HitTest(this.GetTargetHost(), point);
        if ((newTarget != null) && (this._sourceDockTarget != null))
        {
          // Don't target the dragged item itself or the container it is the only window of
          if (newTarget == this._sourceDockTarget)
            newTarget = null;
          else if ((this._sourceDockTarget is DockingWindow dockingWindow)
            && ReferenceEquals(newTarget, dockingWindow.ParentContainer)
            && (dockingWindow.ParentContainer.WindowsCore.Count == 1))
            newTarget = null;
        }

        // Setting the target may hide the old cross and show a new one; null hides it.
        this.CurrentDockTarget = newTarget;

        // Attach when over the title bar or tab strip of a tab group
        if (this._isAttachEnabled
          && (newTarget is TabGroupTarget tabGroupTarget)
          && ((DockTarget)tabGroupTarget).HasDockGuides
          && ((DockTarget)tabGroupTarget).SupportsAttach(this._source))
        {
          // Only the Center kind is asked for, so the dock site decides just whether attaching to
          // this tab group is allowed.
          var dockGuideKinds = DockGuideKinds.Center;
          var dockSite = ((DockTarget)tabGroupTarget).DockSite;
          if ((this._source != null) && (dockSite != null))
            dockGuideKinds = dockSite.GetAllowedDockGuides(this._source, tabGroupTarget, dockGuideKinds);

          if (dockGuideKinds.HasFlag(DockGuideKinds.Center) && (tabGroupTarget is Control tabGroupControl))
          {
            // The point is mapped from target host coordinates into the tab group's own space,
            // which IsOverTitleBar and IsOverTabStrip are called with.
            var renderTransform = this.GetTargetHost().TransformToVisual(tabGroupControl);
            var tabGroupPoint = renderTransform.HasValue ? renderTransform.Value.Transform(point) : point;
            if (tabGroupTarget.IsOverTitleBar(tabGroupPoint) || tabGroupTarget.IsOverTabStrip(tabGroupPoint))
              selection = new DockGuideTarget(null, tabGroupTarget, null);
          }
        }
      }

      // The setter does nothing when the selection is equal to the current one; otherwise it
      // selects the new guide and refreshes or hides the preview.
      this.CurrentGuideTarget = selection;
    }

    /// <summary>Provides the object that implements the automation peer for this control.</summary>
    /// <returns>A <see cref="AutomationPeer"/> for this control.</returns>
    protected override AutomationPeer OnCreateAutomationPeer()
      => new DockGuidePanelAutomationPeer(this);

    /// <summary>Gets the <see cref="DockHost"/> at the target location.</summary>
    /// <returns>The <see cref="DockHost"/> at the target location.</returns>
    public DockHost GetTargetHost()
      => this._target;

    /// <summary>Gets the active <see cref="DockGuideTarget"/>, which is the active drop location.</summary>
    /// <value>The active <see cref="DockGuideTarget"/>.</value>
    public DockGuideTarget? CurrentGuideTarget
    {
      // Returns the last selection stored by UpdateDragPosition, or null when no drop location is
      // chosen.
      get => this._currentSelection;
      private set
      {
        // Two nulls, or two equal selections, count as no change, so a pointer moving within one
        // guide does not reanimate the preview.
        if (!((this._currentSelection == null && value == null)
        || ((this._currentSelection != null && value != null) && (this._currentSelection.Equals(value)))))
        {
          // Unselect previous guide
          if (this._currentSelection?.DockGuide != null)
            this._currentSelection.DockGuide.IsSelected = false;

          // The previous guide is deselected before the field is replaced, so at most one guide is
          // marked selected at a time.
          this._currentSelection = value;
          if (this._currentSelection != null)
          {
            // Mark as selected
            if (this._currentSelection.DockGuide != null)
              this._currentSelection.DockGuide.IsSelected = true;

            // Process drop
            if (this.UpdateGuidePanelPreviewLayer())
            {
              // A successful refresh returns here. Every other path, including a null value or a
              // failed refresh, ends in hiding the preview.
              return;
            }
          }

          // Hide preview rectangle if not successful
          this.HideDropPreviewLayer();
        }
      }
    }
  }
}
