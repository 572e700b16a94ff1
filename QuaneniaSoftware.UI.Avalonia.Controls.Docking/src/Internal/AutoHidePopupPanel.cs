/*
 * Implements the panel that shows an auto-hidden tool window beside a dock host's content area. A
 * splitter child holds the dock side and the tool window container, and the panel sizes, measures
 * and arranges both from that side. Size comes from the selected window's min, max and actual
 * sizes, limited by the content area, and under the modern theme the alignment pins the panel to
 * its dock edge. Transitions animate opacity and a translate offset, and an exit animation that
 * runs to completion closes the popup on the UI thread. Pointer, drag and focus events suspend and
 * resume the host's auto-hide popup controller.
 */
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Layout;
using System.Collections.Generic;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls;
using System;
using System.Threading.Tasks;

namespace QuaneniaSoftware.Internal
{
    /// <summary>
    /// Represents the auto-hide popup panel.
    /// </summary>
    internal class AutoHidePopupPanel : Panel, IOrientedElement
    {
        /// <summary>
        /// Set by each Animate call and read when that animation's task completes; only a completed
        /// run started with true closes the popup, and a later Animate call with false clears it
        /// first.
        /// </summary>
        private bool isAnimatingOut;
        /// <summary>
        /// Holds the dock side and the tool window container; Orientation, GetDock, ToolWindow and
        /// the layout passes all read it.
        /// </summary>
        private readonly AutoHideContainerSplitter splitter;
        private readonly DockHost dockHost;

        static AutoHidePopupPanel()
        {
            // Class handlers are registered once for the type and apply to every instance; losing
            // keyboard focus within the panel resumes the auto-hide controller.
            AvaloniaObjectExtensions.AddClassHandler<AutoHidePopupPanel>(InputElement.IsKeyboardFocusWithinProperty.Changed, (AutoHidePopupPanel x, AvaloniaPropertyChangedEventArgs e) => x.OnKeyboardFocusWithinChanged(e));
            // Needs AllowDrop, set in the constructor, so that drag-over events reach the panel; a
            // drag over it suspends the controller just as a pointer entering does.
            DragDrop.DragOverEvent.AddClassHandler<AutoHidePopupPanel>((AutoHidePopupPanel x, global::Avalonia.Input.DragEventArgs e) => x.OnDragOver(), handledEventsToo: false);
            // Registered for the tunnel phase, so the panel sees key presses before its child tool
            // window does.
            InputElement.KeyDownEvent.AddClassHandler<AutoHidePopupPanel>((AutoHidePopupPanel x, KeyEventArgs e) => x.OnPreviewKeyDown(e), RoutingStrategies.Tunnel);
        }

        private readonly FadeAnimator animator=new FadeAnimator();

        /// <summary>
        /// Initializes a new instance of the <see cref="AutoHidePopupPanel"/> class.
        /// </summary>
        /// <param name="dockHost">The <see cref="DockHost"/> the control instance is for.</param>
        public AutoHidePopupPanel(DockHost dockHost)
        {
            // The host is required, so GetDockHost always returns this non-null instance.
            this.dockHost = dockHost ?? throw new ArgumentNullException(nameof(dockHost));

            // ZIndex 1 draws the splitter above the container, which the ToolWindow setter inserts
            // at index 0.
            splitter=new AutoHideContainerSplitter { ZIndex=1 };
            Children.Add(splitter);

            DragDrop.SetAllowDrop(this, true);
        }

        /// <summary>
        /// The offset goes to one translate axis picked by orientation, and the end values set the
        /// other axis to 0. A negative duration becomes 0. Exit easing is used when animatingOut is
        /// true, otherwise enter easing. The continuation runs only when the animation's task runs
        /// to completion.
        /// </summary>
        private void Animate(bool animatingOut, double duration, double fromOpacity, double toOpacity, double fromOffset, double toOffset)
        {
            isAnimatingOut = animatingOut;

            duration = Math.Max(0, duration);
            AvaloniaProperty offsetPropertyAlternate = this.GetOrientedValue(TranslateTransform.YProperty, TranslateTransform.XProperty);
            AvaloniaProperty offsetProperty = this.GetOrientedValue(TranslateTransform.XProperty, TranslateTransform.YProperty);

            animator.AnimateSetters(this, new SetterCollection<Setter>(new Setter[]
            {
                new Setter(OpacityProperty, fromOpacity),
                new Setter(offsetProperty, fromOffset),
            }), new SetterCollection<Setter>(new Setter[]
            {
                new Setter(OpacityProperty, toOpacity),
                new Setter(offsetProperty, toOffset),
                new Setter(offsetPropertyAlternate, 0d),
            }), TimeSpan.FromMilliseconds(duration), animatingOut ? AnimationSettings.Instance.StandardExitEasing : AnimationSettings.Instance.StandardEnterEasing, null).ContinueWith(OnAnimationCompleted, TaskContinuationOptions.OnlyOnRanToCompletion);
        }
        /// <summary>
        /// A non-modern theme never animates. In the browser, animation is allowed only when
        /// conserveLayoutIfApplicable is false, so AnimateOpen, which passes true, closes at once
        /// there.
        /// </summary>
        private bool CanAnimate(DockSite dockSite, bool conserveLayoutIfApplicable)
        {
            if (!dockSite.IsModernTheme())
                return false;
            if (OperatingSystem.IsBrowser())
                return !conserveLayoutIfApplicable;
            return true;
        }
        private DockSite? DockSite => GetDockHost().DockSite;
        /// <summary>
        /// The distance that moves the panel fully off its dock edge, negative for Left and Top and
        /// positive for Right and Bottom; for example, Left with Width 300 gives -300.
        /// </summary>
        private double GetHiddenOffset()
        {
            return GetDock() switch
            {
                Dock.Left => -Width,
                Dock.Top => -Height,
                Dock.Right => Width,
                _ => Height,
            };
        }
        /// <summary>
        /// Uses 5 without a dock site, and never returns less than 1: a splitter size of 0.4 gives
        /// 1, and 5.6 gives 6.
        /// </summary>
        private double GetSplitterSize()
        {
            DockSite? dockSite = DockSite;
            double value = (dockSite == null) ? 5 : dockSite.SplitterSize;

            return Math.Round(Math.Max(1d, value));
        }
        private void NotifyPointerEntered()
        {
            DockHost? dockHost = GetDockHost();
            if (dockHost == null)
                return;

            // Suspends the host's auto-hide controller while the pointer or a drag is over the
            // panel; NotifyPointerLeft resumes it.
            dockHost.autoHidePopupController.Suspend();
        }
        private void NotifyPointerLeft()
        {
            DockHost? dockHost = GetDockHost();
            if (dockHost == null)
                return;

            dockHost.autoHidePopupController.Resume();
        }
        private void OnDragOver()
        {
            NotifyPointerEntered();
        }
        private void OnKeyboardFocusWithinChanged(AvaloniaPropertyChangedEventArgs e)
        {
            // Gaining focus within is ignored; only losing it resumes the controller.
            if (e.GetNewValue<bool>())
                return;

            NotifyPointerLeft();
        }
        private void OnPreviewKeyDown(KeyEventArgs e)
        {
            if (!(DockSite is DockSite dockSite))
                return;
            if (!(GetDockHost() is DockHost dockHost))
                return;
            // Outside the modern theme only, a key the host treats as a popup close key is
            // forwarded to the dock site; the event is not marked handled here.
            if (dockSite.IsModernTheme())
                return;
            if (!dockHost.IsAutoHidePopupCloseKey(e))
                return;

            dockSite.ProcessDockHostKeyDown(dockHost, e);
        }
        internal void AnimateClose()
        {
            DockSite? dockSite = DockSite;
            // With animation possible and a positive close duration, the panel jumps at once, with
            // zero duration, to the hidden offset at opacity 0. Otherwise it jumps at once to
            // opacity 1 with no offset. Both pass false, so neither closes the popup.
            if ((dockSite != null) && CanAnimate(dockSite, false) && (dockSite.AutoHidePopupCloseAnimationDuration > 0))
            {
                double offset = GetHiddenOffset();
                Animate(false, 0d, 0d, 0d, offset, offset);
            }
            else
            {
                Animate(false, 0d, 1d, 1d, 0d, 0d);
            }
        }
        internal void AnimateOpen()
        {
            // Animates out over the close duration from opacity 1 and offset 0 to opacity 0 at the
            // hidden offset, and OnAnimationCompleted then closes the popup. Without animation it
            // closes at once.
            if ((DockSite is DockSite dockSite) && CanAnimate(dockSite, true))
            {
                double duration = dockSite.AutoHidePopupCloseAnimationDuration;
                double offset = GetHiddenOffset();
                Animate(true, duration, 1, 0, 0, offset);
                return;
            }

            GetDockHost().CloseAutoHidePopup(true, false);
        }
        internal void AnimateDismiss()
        {
            if (!(DockSite is DockSite dockSite))
                return;

            // Slides in over the open duration from the hidden offset at opacity 0 to offset 0 at
            // opacity 1. Without a dock site, or when animation isn't possible, nothing changes.
            if (CanAnimate(dockSite, false))
            {
                double duration = dockSite.AutoHidePopupOpenAnimationDuration;
                double offset = GetHiddenOffset();
                Animate(false, duration, 0, 1, offset, 0);
                return;
            }
        }
        private void UpdateSizeAndAlignment()
        {
            DockSite? dockSite = DockSite;
            ToolWindowContainer? toolWindowContainer = splitter.GetContainer();
            // Returns without changes until there is a dock site, a selected window and a content
            // area.
            if ((dockSite == null) || (toolWindowContainer?.SelectedWindow == null) || (GetDockHost().GetContentArea() == null))
                return;

            double splitterSize = GetSplitterSize();
            double maxExtent = this.GetSizeExtent(toolWindowContainer.SelectedWindow.ContainerMaxSizeResolved);
            // The actual max size is limited to the max size, and the min size wins over both.
            // With min 100 and max 400, an actual 500 gives 400 and an actual 50 gives 100.
            double extent = Math.Max(this.GetSizeExtent(toolWindowContainer.SelectedWindow.ContainerMinSizeResolved), Math.Min(maxExtent, this.GetSizeExtent(toolWindowContainer.ActualMaxSize)));
            if (Orientation == Orientation.Horizontal)
            {
                // Extent plus splitter, held 15 below the content area width but never under the splitter
                // size, e.g. 200 + 5 with a 180 wide content area gives 165. The cross size is NaN so the
                // alignment below decides it.
                Width = Math.Max(splitterSize, Math.Min(extent + splitterSize, GetDockHost().GetContentArea().Bounds.Width - 15));
                Height = double.NaN;
            }
            else
            {
                // Mirror of the horizontal case: the height is limited by the content area height
                // less 15, and the width is left to alignment.
                Width = double.NaN;
                Height = Math.Max(splitterSize, Math.Min(extent + splitterSize, GetDockHost().GetContentArea().Bounds.Height - 15));
            }

            if (dockSite.IsModernTheme())
            {
                // The modern theme pins the panel to its dock edge and stretches it along that
                // edge; the default case covers Bottom.
                switch (splitter.GetDock())
                {
                    case Dock.Left:
                        HorizontalAlignment = HorizontalAlignment.Left;
                        VerticalAlignment = VerticalAlignment.Stretch;
                        break;
                    case Dock.Top:
                        HorizontalAlignment = HorizontalAlignment.Stretch;
                        VerticalAlignment = VerticalAlignment.Top;
                        break;
                    case Dock.Right:
                        HorizontalAlignment = HorizontalAlignment.Right;
                        VerticalAlignment = VerticalAlignment.Stretch;
                        break;
                    default:
                        HorizontalAlignment = HorizontalAlignment.Stretch;
                        VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                }
            }
            else
            {
                // Outside the modern theme the panel stretches both ways.
                HorizontalAlignment = HorizontalAlignment.Stretch;
                VerticalAlignment = VerticalAlignment.Stretch;
            }
        }

        /// <summary>
        /// Returns the class-specific <see cref="AutomationPeer"/> subclass to associate with this control.
        /// </summary>
        /// <returns>The class-specific <see cref="AutomationPeer"/> subclass to return.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AutoHidePopupPanelAutomationPeer(this);
        }

        /// <summary>
        /// Is called when the <see cref="InputElement.PointerEntered"/> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnPointerEntered(PointerEventArgs e)
        {
            base.OnPointerEntered(e);

            NotifyPointerEntered();
        }

        /// <summary>
        /// Is called when the <see cref="InputElement.PointerExited"/> event occurs.
        /// </summary>
        /// <param name="e">The data for the event.</param>
        protected override void OnPointerExited(PointerEventArgs e)
        {
            base.OnPointerExited(e);

            Point position = e.GetPosition(this);
            Rect rect = new Rect(Bounds.Size);

            // An exit reported while the pointer position is still within the panel's own bounds
            // does not resume the controller.
            if (rect.Contains(position))
                return;

            NotifyPointerLeft();
        }

        public Orientation Orientation
        {
            get
            {
                Dock dock = splitter.GetDock();
                // The loop body returns on its first pass, so Left and Right give Horizontal and
                // every other dock gives Vertical.
                while (dock != Dock.Left && dock != Dock.Right)
                {
                    return Orientation.Vertical;
                }

                return Orientation.Horizontal;
            }
        }
        public Dock GetDock()
        {
            return splitter.GetDock();
        }
        public void SetDock(Dock value)
        {
            // Setting the dock it already has does nothing, so size, alignment and arrange are
            // left as they are.
            if (splitter.GetDock() == value)
                return;

            splitter.SetDock(value);

            // Must follow splitter.SetDock, since Orientation reads the splitter's dock.
            splitter.Orientation = Orientation;

            // Width and Height depend on the orientation, so they are recomputed for the new side.
            UpdateSizeAndAlignment();

            InvalidateArrange();
        }

        protected override Size ArrangeOverride(Size availableSize)
        {
            double splitterSize = GetSplitterSize();
            ToolWindowContainer? toolWindowContainer = splitter.GetContainer();
            // The splitter goes on the edge facing the content area. For Left with width 305 and
            // splitter 5, the container gets x 0 to 300, the splitter gets x 300 to 305, and the
            // position passed is 300.
            switch (splitter.GetDock())
            {
                case Dock.Left:
                    toolWindowContainer?.Arrange(new Rect(0, 0, Math.Max(0, availableSize.Width - splitterSize), availableSize.Height));
                    splitter.Arrange(new Rect(availableSize.Width - splitterSize, 0, splitterSize, availableSize.Height));
                    splitter.SetPositionInContentArea(Math.Max(0, availableSize.Width - splitterSize));
                    break;
                case Dock.Right:
                    splitter.Arrange(new Rect(0, 0, splitterSize, availableSize.Height));
                    // For Right and Bottom the value passed is the content area size minus this panel's
                    // size, or 0 without a content area.
                    splitter.SetPositionInContentArea(Math.Max(0, (GetDockHost().GetContentArea()?.Bounds.Width ?? 0) - availableSize.Width));
                    toolWindowContainer?.Arrange(new Rect(splitterSize, 0, Math.Max(0, availableSize.Width - splitterSize), availableSize.Height));
                    break;
                case Dock.Top:
                    toolWindowContainer?.Arrange(new Rect(0, 0, availableSize.Width, Math.Max(0, availableSize.Height - splitterSize)));
                    splitter.Arrange(new Rect(0, availableSize.Height - splitterSize, availableSize.Width, splitterSize));
                    splitter.SetPositionInContentArea(Math.Max(0, availableSize.Height - splitterSize));
                    break;
                default:
                    splitter.Arrange(new Rect(0, 0, availableSize.Width, splitterSize));
                    splitter.SetPositionInContentArea(Math.Max(0, (GetDockHost().GetContentArea()?.Bounds.Height ?? 0) - availableSize.Height));
                    toolWindowContainer?.Arrange(new Rect(0, splitterSize, availableSize.Width, Math.Max(0, availableSize.Height - splitterSize)));
                    break;
            }

            // The panel always takes the whole final size it is given.
            return availableSize;
        }
        protected override Size MeasureOverride(Size availableSize)
        {
            double splitterSize = GetSplitterSize();
            // Available sizes are floored, so an extent of 305.7 with a splitter of 5 leaves 300
            // for the container.
            double availableExtent = Math.Floor(this.GetSizeExtent(availableSize));
            double availableAscent = Math.Floor(this.GetSizeAscent(availableSize));

            double desiredExtent = splitterSize;
            double desiredAscent = 0;
            ToolWindowContainer? toolWindowContainer = splitter.GetContainer();
            if (toolWindowContainer != null)
            {
                // With an infinite extent, the container is measured with the unchanged available
                // size instead of the splitter-reduced one.
                if (!double.IsPositiveInfinity(this.GetSizeExtent(availableSize)))
                    toolWindowContainer.Measure(this.CreateSize(Math.Max(0, availableExtent - splitterSize), availableAscent));
                else
                    toolWindowContainer.Measure(availableSize);

                // The desired extent is the splitter plus the container's extent, and the cross
                // size is the container's; without a container the result is the splitter size by
                // 0.
                desiredExtent += this.GetSizeExtent(toolWindowContainer.DesiredSize);
                desiredAscent += this.GetSizeAscent(toolWindowContainer.DesiredSize);
            }

            // The splitter is measured at its fixed size along the extent and the full available
            // cross size.
            splitter.Measure(this.CreateSize(splitterSize, availableAscent));

            return this.CreateSize(desiredExtent, desiredAscent);
        }

        /// <summary>
        /// Forces the measurement to update the sizes of all inner elements.
        /// </summary>
        public void RefreshLayout()
        {
            // Only sets Width, Height and alignment, so it changes nothing while
            // UpdateSizeAndAlignment's early return applies.
            UpdateSizeAndAlignment();
        }
        /// <summary>
        /// Gets or sets the control contained within the splitter.
        /// </summary>
        public ToolWindowContainer? ToolWindow
        {
            get => splitter.GetContainer();
            set
            {
                // Assigning the current container is a no-op; null removes the old container and
                // leaves size and alignment unchanged.
                if (splitter.GetContainer() == value)
                    return;

                if (splitter.GetContainer() != null)
                {
                    Children.Remove(splitter.GetContainer());
                }

                splitter.SetContainer(value);
                if (splitter.GetContainer() == null)
                    return;

                // Index 0 keeps the container first among the children, with the splitter drawn
                // over it by its ZIndex.
                Children.Insert(0, splitter.GetContainer());

                UpdateSizeAndAlignment();
            }
        }
        private void OnAnimationCompleted(Task e)
        {
            if (!isAnimatingOut)
                return;
            // Cleared before dispatching so one completed exit animation closes the popup only
            // once.
            isAnimatingOut = false;
            // The continuation can run off the UI thread, so the close is marshalled to the UI
            // thread and waited on.
            Avalonia.Threading.Dispatcher.UIThread.Invoke(CloseAutoHidePopup);
        }
        private void CloseAutoHidePopup()
        {
            DockHost? dockHost = GetDockHost();
            if (dockHost == null)
                return;

            // Passes the same arguments as the non-animated path in AnimateOpen, so both routes
            // close the popup alike.
            dockHost.CloseAutoHidePopup(true, false);
        }
        /// <summary>
        /// Returns the <see cref="DockHost"/> this control instance is for.
        /// </summary>
        public DockHost GetDockHost()
        {
            return dockHost;
        }
    }
}
