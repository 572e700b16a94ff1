using System;
using Avalonia;
using Avalonia.Controls;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Tracks the position of a window relative to where tracking started.
/// </summary>
internal class WindowPositionTracker : DisposableObjectBase
{
	// Window to check for movement
	private Window? window;

	// Current position of the window
	private PixelPoint position;

	// Position when tracking started
	private readonly PixelPoint initialPosition;

	/// <summary>
	/// Constructor
	/// </summary>
	public WindowPositionTracker(Window window, PixelPoint? initialPosition = null) {
		this.Window = window ?? throw new ArgumentNullException(nameof(window));
		this.Position = window.Position;
		// If no start point is given, tracking starts from the window's current position, so
		// HasMoved begins false.
		var @base = initialPosition ?? this.Position;
		this.initialPosition = new PixelPoint(@base.X, @base.Y);
	}

	/// <summary>
	/// Dispose - cleanup Position Changed event connection
	/// </summary>
	protected override void Dispose(bool disposing) {
		if (disposing)
			this.Window = null;
	}

	private void HandlePositionChanged(object? sender, PixelPointEventArgs e)
		=> this.Position = e.Point;

	private Window? Window {
		get {
			return this.window;
		}
		set {
			// Unsubscribing before the swap keeps only one handler attached; setting null in
			// Dispose detaches the handler.
			if (this.window != null)
				this.window.PositionChanged -= this.HandlePositionChanged;

			this.window = value;

			if (this.window != null)
				this.window.PositionChanged += this.HandlePositionChanged;
		}
	}

	public PixelPoint Position {
		get {
			return this.position;
		}
		private set {
			this.position = value;
		}
	}

	public bool HasMoved {
		get {
			return this.Position != this.InitialPosition;
		}
	}

	public PixelPoint InitialPosition {
		get {
			return this.initialPosition;
		}
	}

	/// <summary>
	/// Shifts a point by the window's movement since tracking began. With an initial position of
	/// (100,100), a current position of (130,90) and a point of (5,5), the result is (35,-5).
	/// </summary>
	public PixelPoint TranslateFromInitial(PixelPoint point) {
		var position = this.Position;
		var deltaX = position.X - this.InitialPosition.X;
		var deltaY = position.Y - this.InitialPosition.Y;
		return new PixelPoint(point.X + deltaX, point.Y + deltaY);
	}
}
