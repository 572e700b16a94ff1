using System;
using System.Collections.Generic;
using System.ComponentModel;
using QuaneniaSoftware.Extensions;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents an interactive size selection gallery.
/// </summary>
[TemplatePart("PART_CellHost", typeof(Control))]
[ToolboxItem(false)]
public class BarSizeSelectionMenuGallery : BarMenuGallery
{
    /// <summary>
    /// Identifies the <see cref="ColumnCount"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<Int32> ColumnCountProperty;

    /// <summary>
    /// Identifies the <see cref="DefaultHeadingText"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<String?> DefaultHeadingTextProperty;

    /// <summary>
    /// Identifies the <see cref="HeadingText"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<String?> HeadingTextProperty;

    /// <summary>
    /// Identifies the <see cref="SizeHeadingTextFormat"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<String?> SizeHeadingTextFormatProperty;

    /// <summary>
    /// Identifies the <see cref="RowCount"/> dependency property.
    /// </summary>
    public static readonly StyledProperty<Int32> RowCountProperty;

    private Control? _cellHost;

    /// <summary>
    /// Occurs during the static constructor initialization.
    /// </summary>
    static BarSizeSelectionMenuGallery()
    {
        // Register properties
        ColumnCountProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, Int32>(nameof(ColumnCount), 10, validate: i => i.IsPositive());
        DefaultHeadingTextProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, String?>(nameof(DefaultHeadingText));
        HeadingTextProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, String?>(nameof(HeadingText));
        SizeHeadingTextFormatProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, String?>(nameof(SizeHeadingTextFormat));
        RowCountProperty = AvaloniaProperty.Register<BarSizeSelectionMenuGallery, Int32>(nameof(RowCount), 8, validate: i => i.IsPositive());

        // Configure properties
        BarMenuGallery.MinColumnCountProperty.OverrideMetadata<BarSizeSelectionMenuGallery>(new StyledPropertyMetadata<Int32>(10, BindingMode.Default, CoerceColumnCount));
        BarGalleryBase.IsSelectionSupportedProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(false);
        BarGalleryBase.UseAccentedItemBorderProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(true);
        BarGalleryBase.ItemSpacingProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(1);
        BarGalleryBase.MinItemWidthProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(20);
        BarGalleryBase.MinItemHeightProperty.OverrideDefaultValue<BarSizeSelectionMenuGallery>(20);
        BarMenuGallery.MaxColumnCountProperty.OverrideMetadata<BarSizeSelectionMenuGallery>(new StyledPropertyMetadata<Int32>(10, BindingMode.Default, CoerceColumnCount));

        // Register events
        ColumnCountProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.OnColumnCountChanged());
        DefaultHeadingTextProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.UpdateHeadingText());
        RowCountProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.RebuildItems());
        SizeHeadingTextFormatProperty.Changed.AddClassHandler<BarSizeSelectionMenuGallery>((x, e) => x.UpdateHeadingText());
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="BarSizeSelectionMenuGallery"/> class.
    /// </summary>
    public BarSizeSelectionMenuGallery()
    {
        // Coercion runs once at construction so the bounds pick up the default ColumnCount of 10
        // before any items are built.
        this.CoerceValue(BarMenuGallery.MinColumnCountProperty);
        this.CoerceValue(BarMenuGallery.MaxColumnCountProperty);
        // The heading starts as DefaultHeadingText because nothing is highlighted yet.
        this.UpdateHeadingText();
        this.RebuildItems();
    }

    private Control? PART_CellHost
    {
        get { return _cellHost; }
        set
        {
            // Returning on the same instance avoids subscribing the handler twice when the
            // template is applied again.
            if (_cellHost == value)
                return;

            // Detaching from the previous host stops an old template from still resetting the
            // heading after it is replaced.
            if (_cellHost != null)
                _cellHost.PointerExited -= this.OnCellHost_PointerExited;

            _cellHost = value;

            if (_cellHost != null)
                _cellHost.PointerExited += this.OnCellHost_PointerExited;
        }
    }

    /// <summary>
    /// Ignores the incoming value and returns ColumnCount, which is always positive because
    /// ColumnCount is validated on registration.
    /// </summary>
    private static Int32 CoerceColumnCount(AvaloniaObject b, Int32 c) => ((BarSizeSelectionMenuGallery)b).ColumnCount;

    private void OnColumnCountChanged()
    {
        // The pinned Min and Max must be re-coerced before the rebuild, otherwise they keep the
        // old column count and the new items lay out with the old width.
        this.CoerceValue(BarMenuGallery.MinColumnCountProperty);
        this.CoerceValue(BarMenuGallery.MaxColumnCountProperty);
        this.RebuildItems();
    }

    /// <summary>
    /// Leaving the cell area reverts to the default heading and unhighlights the cells, once
    /// HighlightedItem no longer holds a Size. OnHighlightedItemChanged skips null, so only this
    /// path clears them.
    /// </summary>
    private void OnCellHost_PointerExited(
        Object? sender,
        PointerEventArgs b)
    {
        this.UpdateHeadingText();
        this.UpdateHighlightedItems();
    }

    private void UpdateHeadingText()
    {
        // A null, empty or whitespace format falls back to the default heading. Example: with
        // format "{0} x {1}" and highlighted Size(3,4) the heading is "3 x 4", width first.
        if (this.HighlightedItem is Size highlightedItem && this.SizeHeadingTextFormat is { } sh && String.IsNullOrWhiteSpace(sh) == false)
            this.HeadingText = String.Format(sh, highlightedItem.Width, highlightedItem.Height);
        else
            this.HeadingText = this.DefaultHeadingText;
    }

    private void UpdateHighlightedItems()
    {
        // With no Size highlighted, default(Size) is 0 x 0. Every cell is at least 1 x 1, so none
        // is highlighted.
        var highlightedItem = (this.HighlightedItem is Size size) ? size : default(Size);

        BarsHelper.ExecuteOnItemsControlChildren<BarGalleryItem>(this, galleryItem =>
        {
            // Items from an overridden CreateItem that are not a Size are left untouched.
            if (galleryItem.DataContext is not Size itemSize)
                return;

            // Highlights the rectangle from the top-left corner to the highlighted cell. Example:
            // highlighting 3 x 4 lights the 12 cells with Width ≤ 3 and Height ≤ 4.
            galleryItem.IsHighlighted = (itemSize.Width <= highlightedItem.Width && itemSize.Height <= highlightedItem.Height);
        });
    }

    private void RebuildItems()
    {
        var rowCount = this.RowCount;
        var columnCount = this.ColumnCount;
        List<Object?> items = [];

        // Items are added row by row, so index i sits at row i / ColumnCount and column i %
        // ColumnCount. The default 8 x 10 makes 80 items.
        for (var rowIndex = 0; rowIndex < rowCount; rowIndex++)
        {
            for (var columnIndex = 0; columnIndex < columnCount; columnIndex++)
                items.Add(this.CreateItem(rowIndex, columnIndex));
        }

        // A new list is assigned rather than the old one mutated, so the items control sees a
        // replacement.
        this.ItemsSource = items;
    }

    /// <summary>
    /// Gets or sets the number of columns in the gallery.
    /// </summary>
    /// <value>The number of columns in the gallery.</value>
    public Int32 ColumnCount
    {
        get => this.GetValue(BarSizeSelectionMenuGallery.ColumnCountProperty);
        set => this.SetValue(BarSizeSelectionMenuGallery.ColumnCountProperty, value);
    }

    /// <summary>
    /// Creates the item.
    /// </summary>
    /// <param name="rowIndex">The 0-based index of the row.</param>
    /// <param name="columnIndex">The 0-based index of the column.</param>
    /// <returns>The item.</returns>
    protected virtual Object? CreateItem(
        Int32 rowIndex,
        Int32 columnIndex)
        => new Size(columnIndex + 1, rowIndex + 1);

    /// <summary>
    /// Gets or sets the default heading text.
    /// </summary>
    /// <value>The default heading text.</value>
    public String? DefaultHeadingText
    {
        get => this.GetValue(BarSizeSelectionMenuGallery.DefaultHeadingTextProperty);
        set
        {
            this.SetValue(BarSizeSelectionMenuGallery.DefaultHeadingTextProperty, value);
        }
    }

    /// <summary>
    /// Gets the heading text.
    /// </summary>
    /// <value>The heading text.</value>
    public String? HeadingText
    {
        get => this.GetValue(BarSizeSelectionMenuGallery.HeadingTextProperty);
        private set
        {
            this.SetValue(BarSizeSelectionMenuGallery.HeadingTextProperty, value);
        }
    }

    /// <summary>
    /// Called when the <see cref="TemplatedControl.ApplyTemplate"/> method is called.
    /// </summary>
    /// <param name="e">The <see cref="TemplateAppliedEventArgs"/> that contains the event data.</param>
    protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
    {
        base.OnApplyTemplate(e);
        this.PART_CellHost = e.NameScope.Get<Control?>("PART_CellHost");
    }

    /// <summary>
    /// Called when the <see cref="BarSizeSelectionMenuGallery.HighlightedItem"/> property changes.
    /// </summary>
    protected override void OnHighlightedItemChanged()
    {
        base.OnHighlightedItemChanged();

        // A null highlight is ignored here, so the heading and cells hold their last state until
        // the pointer leaves the cell host.
        if (this.HighlightedItem != null)
        {
            this.UpdateHeadingText();
            this.UpdateHighlightedItems();
        }
    }

    /// <summary>
    /// Gets or sets the number of rows in the gallery.
    /// </summary>
    /// <value>The number of rows in the gallery.</value>
    public Int32 RowCount
    {
        get => this.GetValue(BarSizeSelectionMenuGallery.RowCountProperty);
        set => this.SetValue(BarSizeSelectionMenuGallery.RowCountProperty, value);
    }

    /// <summary>
    /// Gets or sets the format for a size heading text.
    /// </summary>
    /// <value>The format for a size heading text.</value>
    public String? SizeHeadingTextFormat
    {
        get => this.GetValue(BarSizeSelectionMenuGallery.SizeHeadingTextFormatProperty);
        set => this.SetValue(BarSizeSelectionMenuGallery.SizeHeadingTextFormatProperty, value);
    }
}
