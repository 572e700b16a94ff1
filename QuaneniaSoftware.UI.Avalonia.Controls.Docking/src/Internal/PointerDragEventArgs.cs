/*
 * Extends the tab event data with the originating pointer press, a pixel anchor, a drag offset, a
 * completion callback and an enabled flag that starts true.
 */
using QuaneniaSoftware.UI.Avalonia.Controls.Docking;
using Avalonia;
using Avalonia.Input;
using System;

namespace QuaneniaSoftware.Internal;

/// <summary>
/// Provides data for tab pointer drag-related events.
/// </summary>
internal class PointerDragEventArgs : AdvancedTabItemEventArgs
{
	internal PointerPressedEventArgs? PointerPressed { get; init; }

	internal PixelPoint? Anchor { get; init; }

	public Vector DragOffset { get; init; }

	/// <summary>
	/// Unlike the init-only members above, this can be assigned after the arguments are
	/// constructed.
	/// </summary>
	public Action? CompletionCallback { get; set; }

	public bool IsEnabled { get; set; } = true;
}
