namespace QuaneniaSoftware.Internal;

using global::System;
using global::System.Collections.Generic;
using global::System.ComponentModel;
using global::System.Diagnostics;
using global::System.Linq;
using global::System.Text;
using global::QuaneniaSoftware.Logging;
using global::QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using global::QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;
using global::Avalonia;
using global::Avalonia.Controls;

/// <summary>
/// Provides a base class for objects that respond to changes of a <see cref="DockHost"/>.
/// </summary>
internal abstract class DockHostAdapter : IWindowHost
{
  protected internal readonly Logger logger;
  private DockHost? dockHost;

  /// <summary>
  /// Initializes a new instance of the <see cref="DockHostAdapter"/> class.
  /// </summary>
  /// <param name="dockHost">The dock host.</param>
  /// <exception cref="ArgumentNullException"><c>dockHost</c> is <c>null</c>.</exception>
  protected DockHostAdapter(DockHost dockHost)
  {
    // The logger is created from the runtime type, so log entries name the derived adapter.
    this.logger = LoggerFactory.DefaultInstance.CreateLogger(this.GetType());

    // The setter runs here, so the new instance is subscribed to the host's events before any
    // derived constructor body runs.
    this.DockHost = dockHost ?? throw new ArgumentNullException(nameof(dockHost));
  }

  protected abstract void ResetLayout();
  public abstract void Refresh();
  protected abstract void OnDockSiteChanged();
  protected abstract void OnDockEventRaised(PointerPressRoutedEventArgs e);
  protected abstract void OnSizeChanged();
  protected abstract void OnLayoutUpdated();
  protected abstract void OnActiveStateChanged();
  public abstract void SetDockState(bool includeDockHost, bool includeDockSite, bool includeDockTarget);
  protected abstract void Detach();

  /// <summary>
  /// These private overloads adapt the host's event signatures to the parameterless abstract hooks,
  /// so derived classes never see the sender.
  /// </summary>
  private void OnDockHostChanged(object? sender, EventArgs e) =>
    this.OnDockHostChanged();
  private void OnDockSiteChanged(object? sender, EventArgs e) =>
    this.OnDockSiteChanged();
  private void OnDockEventRaised(object? sender, PointerPressRoutedEventArgs e) =>
    this.OnDockEventRaised(e);
  private void OnLayoutUpdated(object? sender, EventArgs e) =>
    this.OnLayoutUpdated();
  private void OnSizeChanged(object? sender, EventArgs e) =>
    this.OnSizeChanged();
  private void OnActiveStateChanged(object? sender, EventArgs e) =>
    this.OnActiveStateChanged();

  /// <summary>
  /// Gets the <see cref="DockHost"/> that owns the manager; otherwise, <c>null</c> if the manager is not attached to a <see cref="DockHost"/>.
  /// </summary>
  /// <value>
  /// The <see cref="DockHost"/> that owns the manager; otherwise, <c>null</c> if the manager is not attached to a <see cref="DockHost"/>.
  /// </value>
  public DockHost? DockHost
  {
    get => this.dockHost;
    protected set
    {
      // Reassigning the same host does nothing, so handlers are never attached twice to one host.
      if (this.dockHost != value)
      {
        // Handlers are detached from the old host before the field changes, so a replaced host no
        // longer calls into this adapter.
        if (this.dockHost != null)
        {
          // Each removal must match the handler added in the block after the assignment.
          this.dockHost.RemoveDockHostChangedHandler(this.OnDockHostChanged);
          this.dockHost.RemoveDockSiteChangedHandler(this.OnDockSiteChanged);
          this.dockHost.DragRequested -= this.OnDockEventRaised;
          this.dockHost.RemoveLayoutUpdatedHandler(this.OnLayoutUpdated);
          this.dockHost.RemoveSizeChangedHandler(this.OnSizeChanged);
          this.dockHost.RemoveActiveStateChangedHandler(this.OnActiveStateChanged);
        }

        // Setting null detaches only; nothing is attached until a non-null host is assigned.
        this.dockHost = value;

        if (this.dockHost != null)
        {
          this.dockHost.AddDockHostChangedHandler(this.OnDockHostChanged);
          this.dockHost.AddDockSiteChangedHandler(this.OnDockSiteChanged);
          this.dockHost.DragRequested += this.OnDockEventRaised;
          this.dockHost.AddLayoutUpdatedHandler(this.OnLayoutUpdated);
          this.dockHost.AddSizeChangedHandler(this.OnSizeChanged);
          this.dockHost.AddActiveStateChangedHandler(this.OnActiveStateChanged);
        }
      }
    }
  }

  /// <summary>
  /// Gets the <see cref="DockSite"/> for this instance.
  /// </summary>
  /// <value>
  /// The <see cref="DockSite"/> for this instance.
  /// </value>
  public DockSite? DockSite => this.DockHost?.DockSite;

  /// <summary>
  /// Called when the dock host changes.
  /// </summary>
  protected virtual void OnDockHostChanged()
  {
  }

  /// <summary>
  /// Adjusts the rect so that at least a minimum amount of it is shown within a visible rect.
  /// </summary>
  /// <param name="rect">The rect to adjust.</param>
  /// <param name="visibleRect">A rect defining which area is visible.</param>
  /// <param name="minimumOnScreenSize">The minimum amount that should always be on-screen; values below 20 are raised to 20.</param>
  /// <returns>A rect that represents the adjusted rect.</returns>
  public static Rect ConstrainRectToBounds(Rect rect, Rect visibleRect, double minimumOnScreenSize)
  {
    // An empty or zero-sized visible area leaves the rect unchanged.
    if (visibleRect.Width > 0 && visibleRect.Height > 0)
    {
      // For example, a request of 5 becomes 20, so at least a 20-unit strip stays reachable.
      minimumOnScreenSize = Math.Max(20, minimumOnScreenSize);

      // Adjust X
      if (rect.Right > visibleRect.Right)
      {
        // Partly visible on the right: with visible Right 1000, Left 990 and a minimum of 20, X
        // moves by 1000-990-20 = -10, leaving 20 visible.
        if (rect.Left < visibleRect.Right)
        {
          if (rect.Left + minimumOnScreenSize > visibleRect.Right)
          {
            // Too little is shown on the right, so move to the left
            rect = rect.WithX(rect.X + (visibleRect.Right - rect.Left - minimumOnScreenSize));
          }
        }
        else
        {
          // Completely off to the right, align the right edges
          rect = rect.WithX(rect.X + (visibleRect.Right - rect.Right));
        }
      }

      // The left check runs after the right one, so a rect wider than the visible area ends up
      // with the left rule winning.
      if (rect.Left < visibleRect.Left)
      {
        if (rect.Right > visibleRect.Left)
        {
          // With visible Left 0, Right 10 and a minimum of 20, X moves by 0-10+20 = +10.
          if (rect.Right - minimumOnScreenSize < visibleRect.Left)
          {
            // Too little is shown on the left, so move to the right
            rect = rect.WithX(rect.X + (visibleRect.Left - rect.Right + minimumOnScreenSize));
          }
        }
        else
        {
          // Completely off to the left, align the left edges
          rect = rect.WithX(rect.X + (visibleRect.Left - rect.Left));
        }
      }

      // Adjust Y
      if (rect.Bottom > visibleRect.Bottom)
      {
        if (rect.Top < visibleRect.Bottom)
        {
          if (rect.Top + minimumOnScreenSize > visibleRect.Bottom)
          {
            // Too little is shown at the bottom, so move up
            rect = rect.WithY(rect.Y + (visibleRect.Bottom - rect.Top - minimumOnScreenSize));
          }
        }
        else
        {
          // Completely off the bottom, align the bottom edges
          rect = rect.WithY(rect.Y + (visibleRect.Bottom - rect.Bottom));
        }
      }

      // Like X, the top check runs last, so the top edge takes priority over the bottom when both
      // cannot be satisfied.
      if (rect.Top < visibleRect.Top)
      {
        if (rect.Bottom > visibleRect.Top)
        {
          if (rect.Bottom - minimumOnScreenSize < visibleRect.Top)
          {
            // Too little is shown at the top, so move down
            rect = rect.WithY(rect.Y + (visibleRect.Top - rect.Bottom + minimumOnScreenSize));
          }
        }
        else
        {
          // Completely off the top, align the top edges
          rect = rect.WithY(rect.Y + (visibleRect.Top - rect.Top));
        }
      }
    }

    return rect;
  }

  /// <summary>
  /// Gets the <see cref="Window"/> that owns this instance.
  /// </summary>
  /// <returns>The <see cref="Window"/> that owns this instance.</returns>
  public virtual Window? GetOwnerWindow() => null;

  /// <summary>
  /// Gets the <see cref="FloatingWindowControl"/> that owns this instance.
  /// </summary>
  /// <returns>The <see cref="FloatingWindowControl"/> that owns this instance.</returns>
  public virtual FloatingWindowControl? GetFloatingWindow() => null;
}
