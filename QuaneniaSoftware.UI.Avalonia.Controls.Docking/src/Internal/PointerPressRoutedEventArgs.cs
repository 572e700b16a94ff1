namespace QuaneniaSoftware.Internal;

using System;
using global::Avalonia;
using global::Avalonia.Input;
using global::Avalonia.Interactivity;

/// <summary>
/// Represents arguments for a drag start event.
/// </summary>
internal class PointerPressRoutedEventArgs : RoutedEventArgs
{
    // Private fields
    private readonly Vector dragStartOffset;
    /// <summary>
    /// Left writable, unlike the other fields, so handlers can replace the window start position
    /// after construction through SetPixelOrigin.
    /// </summary>
    private PixelPoint? dragWindowStartPosition;
    private readonly PointerPressedEventArgs sourceEventArgs;

    /// <summary>
    /// Initializes a new instance of the <see cref="PointerPressRoutedEventArgs"/> class.
    /// </summary>
    /// <param name="dragStartOffset">The offset within the control where the drag started.</param>
    /// <param name="sourceEventArgs">The source <see cref="PointerPressedEventArgs"/> that caused the drag.</param>
    /// <param name="dragWindowStartPosition">The position where the drag window starts.</param>
    public PointerPressRoutedEventArgs(Vector dragStartOffset, PointerPressedEventArgs sourceEventArgs, PixelPoint? dragWindowStartPosition)
    {
        // Rejecting null here means GetSourceEventArgs never returns null to handlers.
        if (sourceEventArgs is null)
            throw new ArgumentNullException(nameof(sourceEventArgs));

        this.dragStartOffset = dragStartOffset;
        this.sourceEventArgs = sourceEventArgs;
        // Routed through the setter so the constructor and later updates assign the position the
        // same way; null means no window start position is known.
        SetPixelOrigin(dragWindowStartPosition);
    }

    /// <summary>
    /// Gets the offset within the control where the drag started.
    /// </summary>
    /// <returns>The offset within the control where the drag started.</returns>
    public Vector GetOffset()
    {
        return this.dragStartOffset;
    }

    /// <summary>
    /// Gets the position where the drag window starts.
    /// </summary>
    /// <returns>The position where the drag window starts.</returns>
    public PixelPoint? GetPixelOrigin()
    {
        // May be null when no window start position was given or a handler cleared it, so callers
        // must check before using it.
        return this.dragWindowStartPosition;
    }

    /// <summary>
    /// Sets the position where the drag window starts.
    /// </summary>
    /// <param name="value">The position where the drag window starts.</param>
    public void SetPixelOrigin(PixelPoint? value)
    {
        this.dragWindowStartPosition = value;
    }

    /// <summary>
    /// Gets the source <see cref="PointerPressedEventArgs"/> that caused the drag.
    /// </summary>
    /// <returns>The source <see cref="PointerPressedEventArgs"/> that caused the drag.</returns>
    public PointerPressedEventArgs GetSourceEventArgs()
    {
        // Returns the same pointer event that started the drag, so handlers can read pointer and
        // modifier state from it.
        return this.sourceEventArgs;
    }
}
