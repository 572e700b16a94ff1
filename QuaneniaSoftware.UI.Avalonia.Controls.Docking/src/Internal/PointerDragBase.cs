#pragma warning disable 1591

namespace QuaneniaSoftware.Internal;

using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using QuaneniaSoftware.Logging;

/// <summary>
/// Represents a base class for pointer-driven drag session implementations.
/// </summary>
/// <remarks>
/// This class is not thread-safe.
/// </remarks>
internal abstract class PointerDragBase : DisposableObjectBase, IDragSession
{
	internal Logger Log;
	/// <summary>
	/// Held weakly so an unfinished drag session never keeps a closed window alive; HostWindow
	/// returns null once the window is collected.
	/// </summary>
	private WeakReference<Window>? _windowRef;
	private PixelPoint? _currentWindowScreenPosition;
	private Action<IDragSession>? _dragComplete;
	private Action<IDragSession>? _dragMove;
#pragma warning disable 0649
	private readonly PointerPressedEventArgs _initiatingEvent;
#pragma warning restore 0649
	private bool _isCanceled;

	/// <summary>
	/// Initializes a new instance of the <see cref="PointerDragBase"/> class.
	/// </summary>
	protected PointerDragBase(Window window, PointerPressedEventArgs e)
	{
		// GetType() names the logger after the concrete subclass, not this base class.
		this.Log = LoggerFactory.DefaultInstance.CreateLogger(GetType());
		this.HostWindow = window;
		_initiatingEvent = e;
	}
	
	protected PixelPoint? GetPointerScreenPosition(PointerEventArgs e)
	{
		// The position is taken relative to the window that is dragged, whichever window holds the
		// pointer capture or gets the input, and is null once the window is collected.
		if (HostWindow is {} tl)
		{
			var p = e.GetPosition(tl);
			return tl.PointToScreen(p);
		}
		
		return null;
	}

	/// <summary>
	/// Gets the callback to be invoked after the drag operation is complete.
	/// </summary>
	protected Action<IDragSession>? DragCompleteCallbacks
	{
		get => _dragComplete;
		private set => _dragComplete = value;
	}

	/// <summary>
	/// Gets the callback to be invoked during a drag operation.
	/// </summary>
	protected Action<IDragSession>? DragMoveCallbacks
	{
		get => _dragMove;
		private set => _dragMove = value;
	}

	/// <summary>
	/// Gets the <see cref="PointerPressedEventArgs"/> that initiated the drag.
	/// </summary>
	protected PointerPressedEventArgs GetPressedArgs()
	{
		return _initiatingEvent;
	}
	
	/// <summary>
	/// Gets the associated <see cref="Window"/>.
	/// </summary>
	protected Window? HostWindow
	{
		get => _windowRef?.TryGetTarget(out var item) == true ? item : null;
		private set => _windowRef = value is null ? null : new WeakReference<Window>(value);
	}

	/// <summary>
	/// Indicates whether the drag was canceled.
	/// </summary>
	public bool Canceled
	{
		get => _isCanceled; 
		protected set => _isCanceled = value;
	}
	
	/// <summary>
	/// Gets or sets the window's absolute position on the screen.
	/// </summary>
	public PixelPoint? CurrentWindowScreenPosition
	{
		get => _currentWindowScreenPosition;
		set => _currentWindowScreenPosition = value;
	}
	
	/// <summary>
	/// Gets the pointer absolute position on the screen.
	/// </summary>
	public abstract PixelPoint? CurrentPointerScreenPosition { get; }

	/// <summary>
	/// Gets whether the Ctrl key is down.
	/// </summary>
	public abstract bool IsCtrlKeyDown { get; }
	
	/// <summary>
	/// Gets whether the Shift key is down.
	/// </summary>
	public abstract bool IsShiftKeyDown { get; }

	/// <summary>
	/// Dropping the callback delegates releases their targets even if the session object itself
	/// stays referenced.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		_dragComplete = null;
		_dragMove = null;
	}
	
	/// <summary>
	/// Sets the callback to invoke when the drag operation is complete.
	/// </summary>
	public IDragSession OnDragComplete(Action<IDragSession> callback)
	{
		// Delegates combine, so repeated calls add callbacks rather than replace them; each is
		// invoked once per registration.
		DragCompleteCallbacks += callback;
		return this;
	}
	
	/// <summary>
	/// Sets the callback to invoke when the pointer is moved during the drag operation.
	/// </summary>
	public IDragSession OnDragMove(Action<IDragSession> callback)
	{
		// Returns this so registrations can be chained on the session.
		DragMoveCallbacks += callback;
		return this;
	}
}
