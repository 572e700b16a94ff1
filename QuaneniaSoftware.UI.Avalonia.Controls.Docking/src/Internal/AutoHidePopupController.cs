/*
 * Drives a DockHost's auto-hide popup with two lazily created dispatcher timers. One timer delays
 * activating a pending tool window and the other delays closing the popup. ScheduleAutoHide
 * records the window to open and restarts the open countdown; its tick activates that window.
 * HandleToolWindowDeactivated drops any pending open and may start the close countdown; its tick
 * closes the popup unless the popup should stay. Suspend and Resume toggle a flag that holds the
 * close timer off while the popup is open, and the other public calls clear that flag.
 */
using System;
using Avalonia.Threading;
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
namespace QuaneniaSoftware.Internal;
internal class AutoHidePopupController
{
	private readonly DockHost dockHost;

	/// <summary>
	/// Set only by Suspend; Resume, ScheduleAutoHide and HandleToolWindowDeactivated clear it, and
	/// while it is set the close tick skips its first, unconditional close.
	/// </summary>
	private bool isSuspended;

	private DispatcherTimer closeTimer;

	private DispatcherTimer openTimer;

	/// <summary>
	/// The window the open timer will activate; null means nothing is pending, which lets a close
	/// tick close the popup at once.
	/// </summary>
	private ToolWindow pendingToolWindow;

	public AutoHidePopupController(DockHost dockHost)
	{
		if (dockHost == null)
		{
			throw new ArgumentNullException("dockHost");
		}
		this.dockHost = dockHost;
	}

    private void OnCloseTimerTick(object sender, object e)
    {
        StopCloseTimer();
        // Closes straight away when the popup is open and nothing is pending. Otherwise it keeps
        // the popup when it already shows the pending window, or while it has the focus or the pointer.
        if (dockHost.IsAutoHidePopupOpen && !isSuspended && pendingToolWindow == null)
        {
            dockHost.CloseAutoHidePopup(false, false);
            return;
        }
        if (dockHost.AutoHidePopupToolWindow == pendingToolWindow || dockHost.IsAutoHidePopupFocusedOrPointerOver())
        {
            return;
        }
        dockHost.CloseAutoHidePopup(false, false);
    }

	private void OnOpenTimerTick(object sender, object e)
	{
		// A DispatcherTimer repeats until stopped, so stopping here makes each StartOpenTimer
		// activate the window only once.
		StopOpenTimer();
		if (pendingToolWindow != null)
		{
			// pendingToolWindow stays set, so a later close tick keeps the popup while it shows
			// this window.
			pendingToolWindow.Activate(false);
		}
	}

	private double GetCloseDelay()
	{
		// Milliseconds from the site, 500 without a DockSite, floored at 100: a setting of 30
		// gives 100, while 800 stays 800.
		return Math.Max(100.0, dockHost.DockSite?.AutoHidePopupCloseDelay ?? 500.0);
	}

	private double GetOpenDelay()
	{
		// Same rule with a default of 200.
		return Math.Max(100.0, dockHost.DockSite?.AutoHidePopupOpenDelay ?? 200.0);
	}

    private void StartCloseTimer()
    {
        if (closeTimer == null)
        {
            closeTimer = new DispatcherTimer();
            closeTimer.Tick += OnCloseTimerTick;
        }
        // A running close timer is left alone, so repeated calls don't push the close further
        // back.
        if (closeTimer.IsEnabled)
        {
            return;
        }
        closeTimer.Interval = TimeSpan.FromMilliseconds(GetCloseDelay());
        closeTimer.Start();
    }

    private void StartOpenTimer()
    {
        // The open countdown restarts on each request, so moving across several tabs activates
        // only the last one, once the pointer has rested for the full delay.
        StopOpenTimer();
        if (openTimer == null)
        {
            openTimer = new DispatcherTimer();
            openTimer.Tick += OnOpenTimerTick;
        }
        openTimer.Interval = TimeSpan.FromMilliseconds(GetOpenDelay());
        openTimer.Start();
    }

    private void StopCloseTimer()
    {
        closeTimer?.Stop();
    }

    private void StopOpenTimer()
    {
        openTimer?.Stop();
    }

    public void Suspend()
    {
        isSuspended = true;
        // The flag is set even when the popup is closed; only a running countdown needs stopping.
        if (dockHost.IsAutoHidePopupOpen)
        {
            StopCloseTimer();
        }
    }

	public void Resume()
	{
		isSuspended = false;
		if (dockHost.IsAutoHidePopupOpen)
		{
			if (dockHost.DockSite != null)
			{
				// With focus or the pointer on the popup, no countdown starts and the popup stays
				// open.
				if (!dockHost.IsAutoHidePopupFocusedOrPointerOver())
				{
					StartCloseTimer();
				}
			}
		}
	}

    public void ScheduleAutoHide(ToolWindow toolWindow, bool force)
    {
        isSuspended = false;
        // A request for the window the popup already shows cancels any pending close.
        if (toolWindow != null && dockHost.AutoHidePopupToolWindow == toolWindow)
        {
            StopCloseTimer();
        }
        if (toolWindow != null && dockHost.DockSite != null && (force || dockHost.DockSite.AutoHidePopupOpensOnMouseHover))
        {
            // Already shown, so nothing is scheduled and pendingToolWindow keeps its earlier
            // value.
            if (dockHost.AutoHidePopupToolWindow == toolWindow)
            {
                return;
            }
            pendingToolWindow = toolWindow;
            StartOpenTimer();
            return;
        }
        // A null window, no DockSite, or hover opening turned off without force drops any pending
        // open.
        pendingToolWindow = null;
        StopOpenTimer();
    }

	public void HandleToolWindowDeactivated(ToolWindow toolWindow, bool force)
	{
		isSuspended = false;
		pendingToolWindow = null;
		StopOpenTimer();
		if (!dockHost.IsAutoHidePopupOpen)
		{
			return;
		}
		if (dockHost.DockSite == null || dockHost.IsAutoHidePopupFocusedOrPointerOver())
		{
			return;
		}
		// Forced, hover mode, or the deactivated window is no longer active; otherwise the popup
		// stays open.
		if (force || dockHost.DockSite.AutoHidePopupOpensOnMouseHover || (toolWindow != null && !toolWindow.IsActive))
		{
			StartCloseTimer();
		}
	}
}
