/*
 * Lays out an InfoBar's template parts, found by their PART_ names, either in one horizontal row
 * or in a wrapped form. In the wrapped form the first stacked part sits beside the icon and the
 * close button, and the rest stack below it. MeasureOverride finds the visible parts and derives a
 * shared row height and vertical offsets, keeping them in fields. It tries the horizontal measure
 * and falls back to wrapping when that is wider than the available width. The choice is stored in
 * the parent InfoBar's IsWrapped. ArrangeOverride finds the parts again and reads that flag, so it
 * depends on the fields and flag left by the last measure pass.
 */
namespace QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

using System;
using System.Collections.Generic;
using System.Linq;
using QuaneniaSoftware.Extensions;
using global::Avalonia;
using global::Avalonia.Controls;
using global::Avalonia.Layout;

#region InfoBarPanel
/// <summary>
/// Represents a panel used for a <see cref="InfoBar"/>.
/// </summary>
public class InfoBarPanel : Panel {

	/// <summary>
	/// Identifies the <see cref="HorizontalSpacing"/> property.
	/// </summary>
	public static readonly StyledProperty<Double> HorizontalSpacingProperty =
		AvaloniaProperty.Register<InfoBarPanel, Double>(
			nameof(HorizontalSpacing),
			10);

#region VerticalSpacingProperty
	/// <summary>
	/// Identifies the <see cref="VerticalSpacing"/> property.
	/// </summary>
	public static readonly StyledProperty<Double> VerticalSpacingProperty =
		AvaloniaProperty.Register<InfoBarPanel, Double>(
			nameof(VerticalSpacing), 
			10);
#endregion VerticalSpacingProperty

	#region Constructors
	/// <summary>
	/// Initializes a new instance of the <see cref="InfoBarPanel"/> class.
	/// </summary>
	public InfoBarPanel() {
	}
	#endregion

	#region HorizontalSpacing
	/// <summary>
	/// Gets or sets the horizontal spacing between controls.
	/// </summary>
	/// <value>
	/// The horizontal spacing between controls as a <see cref="Double"/>. The default value is 10.
	/// </value>
	public Double HorizontalSpacing {
		get => this.GetValue(HorizontalSpacingProperty);
		set => this.SetValue(HorizontalSpacingProperty, value);
	}
	#endregion

	#region VerticalSpacing
	/// <summary>
	/// Gets or sets the vertical spacing between controls.
	/// </summary>
	/// <value>
	/// The vertical spacing between controls as a <see cref="Double"/>. The default value is 10.
	/// </value>
	public Double VerticalSpacing {
		get => this.GetValue(VerticalSpacingProperty);
		set => this.SetValue(VerticalSpacingProperty, value);
	}
	#endregion VerticalSpacing

	/// <summary>
	/// Registers both spacing properties so that changing either one invalidates measure and reruns
	/// the layout.
	/// </summary>
	static InfoBarPanel() {
		AffectsMeasure<InfoBarPanel>(
			HorizontalSpacingProperty,
			VerticalSpacingProperty);
	}

	/// <summary>
	/// References to the template parts. PrepareControlsForLayout clears and refills them on every
	/// measure and arrange pass; null means the part is absent or hidden.
	/// </summary>
	private Control? iconPresenter;
	private Control? closeButton;
	private Control? titleTextBlock;
	private Control? messageTextBlock;
	private Control? actionPresenter;
	private Control? contentPresenter;

	/// <summary>
	/// These values are computed in MeasureOverride and reused by both arrange methods, so they
	/// hold the results of the latest measure pass.
	/// </summary>
	private Thickness padding;
	private Double closeButtonRightOffset;
	private Double closeButtonTopOffset;
	private Double iconTopOffset;
	private Double unitHeight;
	private Double titleMessageHeight;
	private Double titleMessageTopOffset;

	#region Private Properties

	/// <summary>
	/// The flag lives on the templated parent. Without an InfoBar parent, reads return false and
	/// writes are dropped, so arrange then always takes the horizontal path.
	/// </summary>
	private Boolean IsWrapped {
		get => this.TemplatedParentInfoBar?.IsWrapped ?? false;
		set {
			if (this.TemplatedParentInfoBar is InfoBar it)
				it.IsWrapped = value;
		}
	}

	private InfoBar? TemplatedParentInfoBar
		=> this.TemplatedParent as InfoBar;
	#endregion

	#region Event Handlers

	/// <summary>
	/// Arranges the child controls within the final size.
	/// </summary>
	/// <param name="finalSize">The final size available to the panel.</param>
	/// <returns>The size used by the panel.</returns>
	protected override Size ArrangeOverride(Size finalSize) {
		// Parts are found again because child visibility may have changed since measure; the
		// returned list is only needed for measuring.
		_ = this.PrepareControlsForLayout();

		// Picks the layout that the latest MeasureOverride chose through IsWrapped.
		return this.IsWrapped
			? this.ArrangeOverrideWithWrapping(finalSize)
			: this.ArrangeOverrideWithHorizontal(finalSize);
	}

	/// <summary>
	/// Measures the child controls and determines the desired size of the panel.
	/// </summary>
	/// <param name="availableSize">The size available to the panel.</param>
	/// <returns>The desired size of the panel.</returns>
	protected override Size MeasureOverride(Size availableSize) {
		var controls = this.PrepareControlsForLayout();
		// Padding is zero when there is no InfoBar parent; its Left is used as the gap after the
		// icon and its Right as the gap before the close button.
		this.padding = this.TemplatedParentInfoBar?.Padding ?? default;

		// Only the title is used when present, otherwise the message. It is measured with
		// unlimited space so the stored height is its unwrapped height, which serves as the
		// reference for vertical centring.
		var titleMessageChild = this.titleTextBlock ?? this.messageTextBlock;
		this.titleMessageHeight = 0;
		if (titleMessageChild != null) {
			titleMessageChild.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
			this.titleMessageHeight = titleMessageChild.DesiredSize.Height;
		}

		// This measures title and message again at the real available size, so their DesiredSize
		// can differ from the unwrapped height captured above.
		controls.ForEach(it => it.Measure(availableSize));

		double iconDesiredHeight = this.iconPresenter?.DesiredSize.Height ?? 0;
		double closeButtonDesiredHeight = this.closeButton?.DesiredSize.Height ?? 0;

		// Example: icon 20, close button 32, title 19 gives a unit height of 32, rounded up.
		// Offsets then become title 6.5, icon 6 and close button 0; with a top padding of 12 the
		// close button sits 12 from the right edge.
		this.unitHeight = new[] { iconDesiredHeight, closeButtonDesiredHeight, this.titleMessageHeight }.Max().Round(RoundMode.Ceiling);
		this.titleMessageTopOffset = (this.unitHeight - this.titleMessageHeight) / 2.0;
		this.iconTopOffset = (this.unitHeight - iconDesiredHeight) / 2.0;
		this.closeButtonTopOffset = (this.unitHeight - closeButtonDesiredHeight) / 2.0;
		this.closeButtonRightOffset = this.closeButtonTopOffset + this.padding.Top;

		// When the row fits (equal width counts as fitting) it is used as is; with unlimited
		// available width the horizontal layout is always chosen.
		var panelSize = this.MeasureOverrideWithHorizontal(availableSize);
		if (panelSize.Width <= availableSize.Width) {
			this.IsWrapped = false;
			return panelSize;
		}

		this.IsWrapped = true;
		return this.MeasureOverrideWithWrapping(availableSize);
	}
	#endregion

	#region Private Methods

	/// <summary>
	/// Measures the controls with horizontal layout and calculates the desired size.
	/// </summary>
	private Size MeasureOverrideWithHorizontal(Size availableSize) {
		// Sums the desired widths of the row parts. The content part is left out because it is
		// placed below the row.
		double totalWidth = 0;
		double maxHeight = this.unitHeight;

		var controls = new[] { this.iconPresenter, this.titleTextBlock, this.messageTextBlock, this.actionPresenter, this.closeButton };
		foreach (var child in controls) {
			if (child == null)
				continue;

			var childSize = child.DesiredSize;
			totalWidth += childSize.Width;
			maxHeight = Math.Max(maxHeight, childSize.Height);
		}

		// Width left for the content part after the icon column and the close button column are
		// taken off.
		double contentWidth = availableSize.Width;

		if (this.iconPresenter != null) {
			totalWidth += this.padding.Left;
			contentWidth -= this.iconPresenter.DesiredSize.Width + this.padding.Left;
		}

		if (this.closeButton != null) {
			totalWidth += this.padding.Right + this.closeButtonRightOffset;
			contentWidth -= this.closeButton.DesiredSize.Width + this.padding.Right + this.closeButtonRightOffset;
		}

		// Only title, message and action are separated by HorizontalSpacing. Example: all three
		// present gives 2 gaps, 20 with the default spacing; none present gives -1, clamped to 0.
		var spacingCount = controls.Where(this.IsSpacedControl).Count() - 1;
		totalWidth += Math.Max(0, spacingCount) * this.HorizontalSpacing;

		// Content goes under the row, so its height, VerticalSpacing and the title offset are
		// added to the height.
		if (this.contentPresenter != null) {
			this.contentPresenter.Measure(new Size(contentWidth, Double.PositiveInfinity));
			maxHeight += this.VerticalSpacing + this.contentPresenter.DesiredSize.Height;
			maxHeight += this.titleMessageTopOffset;
		}

		return new Size(totalWidth, maxHeight);
	}

	/// <summary>
	/// Measures the controls with vertical layout and calculates the desired size.
	/// </summary>
	private Size MeasureOverrideWithWrapping(Size availableSize) {
		// The first non-null of title, message, action and content shares the top row with the
		// icon and the close button; the rest stack below it.
		var stackedControls = new[] { this.titleTextBlock, this.messageTextBlock, this.actionPresenter, this.contentPresenter };
		var firstStackedChild = stackedControls.FirstOrDefault(it => it != null);
		var firstRowControls = new[] { this.iconPresenter, firstStackedChild, this.closeButton };

		double leftWidth = this.iconPresenter != null
			? this.iconPresenter.DesiredSize.Width + this.padding.Left
			: 0.0;
		double rightWidth = this.closeButton != null
			? this.closeButton.DesiredSize.Width + this.padding.Right + this.closeButtonRightOffset
			: 0.0;
		double stackWidth = availableSize.Width - leftWidth - rightWidth;

		foreach (var child in stackedControls) {
			if (child == null)
				continue;

			// Each stacked part is measured again at the column width so its text can wrap within
			// it.
			child.Measure(new Size(stackWidth, Double.PositiveInfinity));
		}

		double firstRowHeight = this.unitHeight;
		foreach (var child in firstRowControls) {
			if (child == null)
				continue;

			double offsetY = 0;
			if (child == this.iconPresenter)
				offsetY = this.iconTopOffset;
			else if (child == this.closeButton)
				offsetY = this.closeButtonTopOffset;
			else if (child == this.titleTextBlock || child == this.messageTextBlock)
				offsetY = this.titleMessageTopOffset;

			// The first row's height accounts for the vertical offset each part is placed at.
			firstRowHeight = Math.Max(firstRowHeight, child.DesiredSize.Height + offsetY);
		}

		// Every stacked part after the first adds VerticalSpacing plus its own height.
		double stackedHeight = 0;
		foreach (var child in stackedControls) {
			if (child != null && child != firstStackedChild)
				stackedHeight += this.VerticalSpacing + child.DesiredSize.Height;
		}

		return new Size(leftWidth + stackWidth + rightWidth, firstRowHeight + stackedHeight);
	}

	/// <summary>
	/// Arranges the controls horizontally and calculates the final size.
	/// </summary>
	#region ArrangeOverrideWithHorizontal
	private Size ArrangeOverrideWithHorizontal(Size finalSize) {
		var rowControls = new[] { this.titleTextBlock, this.messageTextBlock, this.actionPresenter };
		var heightControls = rowControls.Concat(new[] { this.iconPresenter, this.closeButton });

		// Row height is the larger of the unit height and the tallest row part, and each part is
		// centred vertically within it.
		double totalHeight = Math.Max(this.unitHeight, heightControls.Max(it => it?.DesiredSize.Height ?? 0.0));
		var lastRowChild = rowControls.LastOrDefault(it => it != null);

		var iconSize = this.iconPresenter?.DesiredSize ?? default;
		double totalX = 0;
		// A part with zero desired width is not arranged and adds no padding.
		if (iconSize.Width > 0) {
			double x = 0;
			var posY = (totalHeight - iconSize.Height) / 2.0;
			this.iconPresenter!.Arrange(new Rect(x, posY, iconSize.Width, iconSize.Height));

			totalX += iconSize.Width + this.padding.Left;
		}

		var closeButtonSize = this.closeButton?.DesiredSize ?? default;
		double rightTotalX = finalSize.Width;
		if (closeButtonSize.Width > 0) {
			// The close button keeps closeButtonRightOffset from the right edge, and rightTotalX
			// marks where the row content must end, Right padding before it.
			var x = finalSize.Width - closeButtonSize.Width - this.closeButtonRightOffset;
			var posY = (totalHeight - closeButtonSize.Height) / 2.0;
			this.closeButton!.Arrange(new Rect(x, posY, closeButtonSize.Width, closeButtonSize.Height));
			rightTotalX = x - this.padding.Right;
		}

		double currentX = totalX;
		foreach (var child in rowControls) {
			if (child == null)
				continue;

			var childDesiredSize = child.DesiredSize;
			var posY = (totalHeight - childDesiredSize.Height) / 2.0;
			var isLast = child == lastRowChild;
			// The last present row part stretches to fill the remaining width, clamped at zero.
			// Earlier parts keep their desired width and are followed by HorizontalSpacing.
			var w = isLast ? Math.Max(0, rightTotalX - currentX) : childDesiredSize.Width;
			child.Arrange(new Rect(currentX, posY, w, childDesiredSize.Height));
			currentX += w + (isLast ? 0.0 : this.HorizontalSpacing);
		}

		// Content starts at the same x as the row text, below the row, and spans to the close
		// button column.
		if (this.contentPresenter is not null) {
			var w = Math.Max(0, rightTotalX - totalX);
			this.contentPresenter.Arrange(new Rect(
				totalX,
				totalHeight + this.VerticalSpacing,
				w,
				this.contentPresenter.DesiredSize.Height));
		}

		return finalSize;
	}
	#endregion ArrangeOverrideWithHorizontal

	/// <summary>
	/// Arranges the controls in a vertical layout and calculates the final size.
	/// </summary>
	#region ArrangeOverrideWithWrapping
	private Size ArrangeOverrideWithWrapping(Size finalSize)
	{
		var stackedControls = new[] { this.titleTextBlock, this.messageTextBlock, this.actionPresenter, this.contentPresenter };
		var firstStackedChild = stackedControls.FirstOrDefault(it => it != null);

		double firstRowHeight = this.unitHeight;

		var iconSize = this.iconPresenter?.DesiredSize ?? default;
		double totalX = 0;
		if (iconSize.Width > 0) {
			double x = 0;
			// In wrapped mode the icon and the close button are placed at their measured top
			// offsets instead of being centred in the row height.
			this.iconPresenter!.Arrange(new Rect(x, this.iconTopOffset, iconSize.Width, iconSize.Height));
			firstRowHeight = Math.Max(firstRowHeight, iconSize.Height + this.iconTopOffset);
			totalX += iconSize.Width + this.padding.Left;
		}

		var closeButtonSize = this.closeButton?.DesiredSize ?? default;
		double availableWidth = finalSize.Width;
		if (closeButtonSize.Width > 0) {
			var x = finalSize.Width - closeButtonSize.Width - this.closeButtonRightOffset;
			this.closeButton!.Arrange(new Rect(x, this.closeButtonTopOffset, closeButtonSize.Width, closeButtonSize.Height));
			firstRowHeight = Math.Max(firstRowHeight, closeButtonSize.Height + this.closeButtonTopOffset);
			availableWidth -= closeButtonSize.Width + this.padding.Right + this.closeButtonRightOffset;
		}

		// Every stacked part gets the same column width between the icon column and the close
		// button column.
		var w = Math.Max(0, availableWidth - totalX);
		var isTitleMessageFirst = firstStackedChild != null
			&& (firstStackedChild == this.titleTextBlock || firstStackedChild == this.messageTextBlock);

		if (firstStackedChild != null) {
			var childDesiredSize = firstStackedChild.DesiredSize;
			var offsetY = isTitleMessageFirst ? this.titleMessageTopOffset : 0.0;
			firstStackedChild.Arrange(new Rect(totalX, offsetY, w, childDesiredSize.Height));
			firstRowHeight = Math.Max(firstRowHeight, childDesiredSize.Height + offsetY);
		}

		// When title or message leads, the next part moves up by the title offset, so the gap is
		// measured from the text rather than from the padded row.
		double totalY = firstRowHeight + this.VerticalSpacing;
		if (isTitleMessageFirst)
			totalY -= this.titleMessageTopOffset;

		foreach (var child in stackedControls) {
			if (child == null || child == firstStackedChild)
				continue;

			var childDesiredSize = child.DesiredSize;
			child.Arrange(new Rect(totalX, totalY, w, childDesiredSize.Height));
			totalY += childDesiredSize.Height + this.VerticalSpacing;
		}

		return finalSize;
	}
	#endregion ArrangeOverrideWithWrapping

	/// <summary>
	/// Gets the relevant controls from the visual tree.
	/// </summary>
	private List<Control> PrepareControlsForLayout() {
		// Clearing first keeps parts that became hidden or were removed from holding old
		// references.
		this.iconPresenter = null;
		this.closeButton = null;
		this.titleTextBlock = null;
		this.messageTextBlock = null;
		this.actionPresenter = null;
		this.contentPresenter = null;

		// Only visible children are considered, and children with other names are never measured
		// or arranged here. If two children share a name, the later one wins.
		foreach (var child in this.Children.Where(it => it.IsVisible)) {
			switch (child.Name) {
				case "PART_IconPresenter":
					this.iconPresenter = child;
					break;
				case "PART_CloseButton":
					this.closeButton = child;
					break;
				case "PART_TitleElement":
					this.titleTextBlock = child;
					break;
				case "PART_MessageElement":
					this.messageTextBlock = child;
					break;
				case "PART_ActionPresenter":
					this.actionPresenter = child;
					break;
				case "PART_ContentPresenter":
					this.contentPresenter = child;
					break;
			}
		}

		// Returns the found parts in a fixed order with nulls removed, for MeasureOverride to
		// measure.
		return new Control?[] {
			this.iconPresenter, this.closeButton, this.titleTextBlock, this.messageTextBlock, this.actionPresenter,
			this.contentPresenter
		}
		.Where(it => it != null)
		.Select(it => it!)
		.ToList();
	}
	#endregion

	/// <summary>
	/// The icon and the close button are excluded from the spacing count because padding separates
	/// them instead.
	/// </summary>
	private Boolean IsSpacedControl(Control? o) {
		if (o == null)
			return false;
		return o != this.iconPresenter && o != this.closeButton;
	}
}
#endregion
