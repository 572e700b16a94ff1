using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.VisualTree;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

/// <summary>
/// An adorner that displays key tips for a specific element.
/// </summary>
internal class KeyTipAdorner : Canvas, IDisposable
{
    private bool isDisposed;
    private readonly KeyTip keyTip;
    private readonly InputElement adornedElement;

    /// <summary>
    /// Initializes a new instance of the <see cref="KeyTipAdorner"/> class.
    /// </summary>
    /// <param name="adornedElement">The element to which the adorner is bound.</param>
    /// <param name="keyTipText">The text to display in the key tip.</param>
    public KeyTipAdorner(InputElement adornedElement, string keyTipText)
    {
        // The adorned element must not be null; every later method reads it without checking.
        this.adornedElement = adornedElement ?? throw new ArgumentNullException(nameof(adornedElement));

        keyTip = new KeyTip()
        {
            IsEnabled = adornedElement.IsEnabled,
            Text = keyTipText,
        };
        // The key tip is the only child, so this canvas measures and arranges to exactly its size.
        Children.Add(keyTip);

        // This subscription keeps the adorner reachable from the element until Dispose detaches
        // it.
        adornedElement.PropertyChanged += OnAdornedElementPropertyChanged;
    }

    /// <summary>
    /// Disposes the instance.
    /// </summary>
    public void Dispose()
    {
        // Dispose may be called more than once; only the first call detaches and clears.
        if (isDisposed)
            return;
        isDisposed = true;

        // Detach listeners
        if (adornedElement != null)
            adornedElement.PropertyChanged -= OnAdornedElementPropertyChanged;

        // Clear children
        Children.Clear();

        // Suppress GC
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Handles property changes on the adorned element.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnAdornedElementPropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property == InputElement.IsEnabledProperty)
            OnAdornedElementIsEnabledChanged(sender, e);
    }

    /// <summary>
    /// Handles the adornedElement's IsEnabled property changing.
    /// </summary>
    /// <param name="sender">The object that sent the event.</param>
    /// <param name="e">The <see cref="AvaloniaPropertyChangedEventArgs"/> instance containing the event data.</param>
    private void OnAdornedElementIsEnabledChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        if (keyTip != null)
        {
            if (adornedElement != null)
            {
                // The key tip copies the element's enabled state so a disabled command shows a
                // disabled tip.
                keyTip.IsEnabled = adornedElement.IsEnabled;
        
                // Reattaching after an enabled change puts this adorner last in the layer's
                // children, so it draws above siblings added since.
                AttachAdorner();
            }
        }
    }

    /// <summary>
    /// Attaches the adorner to the adorner layer.
    /// </summary>
    private void AttachAdorner()
    {
        var adornerLayer = AdornerLayer.GetAdornerLayer(adornedElement);
        if (adornerLayer != null)
        {
            // Removing first keeps the adorner from being added to the layer twice.
            adornerLayer.Children.Remove(this);
            adornerLayer.Children.Add(this);
        }
    }

    /// <summary>
    /// Arranges the content of a <see cref="T:Avalonia.Control"/> element.
    /// </summary>
    /// <param name="finalSize">The size that this element should use to arrange itself and its children.</param>
    /// <returns>
    /// The size that the element actually used for the content after arrangement.
    /// </returns>
    protected override Size ArrangeOverride(Size finalSize)
    {
        if (keyTip != null)
            keyTip.Arrange(new Rect(finalSize));

        return finalSize;
    }

    /// <summary>
    /// Measures the content of a <see cref="T:Avalonia.Control"/> element in preparation for arranging it during the <see cref="M:Avalonia.Control.ArrangeCore(Avalonia.Rect)"/> pass.
    /// </summary>
    /// <param name="constraint">The available size that was given by the layout system.</param>
    /// <returns>The desired size of this element in layout.</returns>
    protected override Size MeasureOverride(Size constraint)
    {
        if (keyTip != null)
        {
            // The key tip is measured unconstrained so its text never wraps or clips; the adorner
            // then asks for exactly that size.
            keyTip.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            return keyTip.DesiredSize;
        }
        else
            return new Size();
    }

    /// <summary>
    /// Updates the location of the key tip at the specified translation.
    /// </summary>
    /// <param name="e">A <see cref="KeyTipOpeningEventArgs"/> object containing information about the key tip's position.</param>
    public void UpdateLocation(KeyTipOpeningEventArgs e)
    {
        // Measuring here refreshes the key tip's desired size before it is used in the offsets,
        // even if no layout pass has run yet.
        Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
        // Only the element's size is used, so offsets are relative to the element's own top-left
        // corner, where the adorner layer places this canvas.
        var targetBounds = adornedElement.Bounds;
        var targetSize = targetBounds.Size;
        var keyTipSize = keyTip.DesiredSize;

        // Calculate the horizontal offset
        double x = targetSize.Width / 2;
        // Each case aligns one edge or the center of the tip to one edge or the center of the
        // target. For a target 80 wide and a tip 20 wide, center-at-center gives 40 - 10 = 30 and
        // right-at-left gives -20.
        switch (e.HorizontalAlignment)
        {
            case KeyTipHorizontalAlignment.KeyTipCenterAtTargetCenter:
            // Unrecognized values fall back to centering, the same as the explicit center case.
            default:
                x = (targetSize.Width / 2) - (keyTipSize.Width / 2);
                break;
            case KeyTipHorizontalAlignment.KeyTipCenterAtTargetLeft:
                x = 0 - (keyTipSize.Width / 2);
                break;
            case KeyTipHorizontalAlignment.KeyTipCenterAtTargetRight:
                x = targetSize.Width - (keyTipSize.Width / 2);
                break;
            case KeyTipHorizontalAlignment.KeyTipLeftAtTargetCenter:
                x = targetSize.Width / 2;
                break;
            case KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft:
                x = 0;
                break;
            case KeyTipHorizontalAlignment.KeyTipLeftAtTargetRight:
                x = targetSize.Width;
                break;
            case KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter:
                x = (targetSize.Width / 2) - keyTipSize.Width;
                break;
            case KeyTipHorizontalAlignment.KeyTipRightAtTargetLeft:
                x = 0 - keyTipSize.Width;
                break;
            case KeyTipHorizontalAlignment.KeyTipRightAtTargetRight:
                x = targetSize.Width - keyTipSize.Width;
                break;
        }

        // Calculate the vertical offset
        double y = 0;
        switch (e.VerticalAlignment)
        {
            case KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom:
                y = targetSize.Height - keyTipSize.Height;
                break;
            case KeyTipVerticalAlignment.KeyTipBottomAtTargetCenter:
                y = (targetSize.Height / 2) - keyTipSize.Height;
                break;
            case KeyTipVerticalAlignment.KeyTipBottomAtTargetTop:
                y = 0 - keyTipSize.Height;
                break;
            case KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom:
                y = targetSize.Height - (keyTipSize.Height / 2);
                break;
            case KeyTipVerticalAlignment.KeyTipCenterAtTargetCenter:
            // Unrecognized values fall back to vertical centering. For a target 60 high and a tip
            // 16 high that gives 30 - 8 = 22.
            default:
                y = (targetSize.Height / 2) - (keyTipSize.Height / 2);
                break;
            case KeyTipVerticalAlignment.KeyTipCenterAtTargetTop:
                y = 0 - (keyTipSize.Height / 2);
                break;
            case KeyTipVerticalAlignment.KeyTipTopAtTargetBottom:
                y = targetSize.Height;
                break;
            case KeyTipVerticalAlignment.KeyTipTopAtTargetCenter:
                y = targetSize.Height / 2;
                break;
            case KeyTipVerticalAlignment.KeyTipTopAtTargetTop:
                y = 0;
                break;
        }

        // Set the transform
        var transform = new TranslateTransform(
            Math.Round(x + e.HorizontalOffset, MidpointRounding.AwayFromZero), 
            Math.Round(y + e.VerticalOffset, MidpointRounding.AwayFromZero));
        // Positioning through a render transform moves the tip without a new layout pass. The
        // offsets are rounded away from zero to whole units, so 12.5 becomes 13 and -12.5 becomes
        // -13, which keeps the tip on whole pixels.
        keyTip.RenderTransform = transform;
    }
}
