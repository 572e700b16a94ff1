using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a list of <see cref="Avatar"/> controls representing a collection of people in a single place.
/// </summary>
[TemplatePart("PART_OverflowPanel", typeof(Panel))]
[TemplatePart("PART_OverflowButton", typeof(Button))]
public class AvatarGroup : ItemsControl, IOverflowingItemsControl {
	/// <summary>
	/// Identifies the <see cref="IsOverflowed"/> property.
	/// </summary>
	public static readonly DirectProperty<AvatarGroup, bool> IsOverflowedProperty = AvaloniaProperty.RegisterDirect<AvatarGroup, bool>(nameof(IsOverflowed), o => o.IsOverflowed, null, false, BindingMode.OneWay, false);
	
	/// <summary>
	/// Identifies the <see cref="ItemLength"/> property.
	/// </summary>
	public static readonly StyledProperty<double> ItemLengthProperty = AvaloniaProperty.Register<AvatarGroup, double>(nameof(ItemLength), 40.0, false, BindingMode.OneWay, null, null, false);
	
	/// <summary>
	/// Identifies the <see cref="MaxInlineCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> MaxInlineCountProperty = AvaloniaProperty.Register<AvatarGroup, int>(nameof(MaxInlineCount), int.MaxValue, false, BindingMode.OneWay, null, null, false);
	
	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty = AvaloniaProperty.Register<AvatarGroup, Orientation>(nameof(Orientation), Orientation.Horizontal, false, BindingMode.OneWay, null, null, false);
	
	/// <summary>
	/// Identifies the <see cref="OverflowedItemCount"/> property.
	/// </summary>
	public static readonly StyledProperty<int> OverflowedItemCountProperty = OverflowingItemsControlPanelBase.OverflowedItemCountProperty.AddOwner<AvatarGroup>();
	
	/// <summary>
	/// Identifies the <see cref="OverflowKind"/> property.
	/// </summary>
	public static readonly StyledProperty<AvatarGroupOverflowKind> OverflowKindProperty = AvaloniaProperty.Register<AvatarGroup, AvatarGroupOverflowKind>(nameof(OverflowKind), AvatarGroupOverflowKind.Popup, false, BindingMode.OneWay, null, null, false);
	
	/// <summary>
	/// Identifies the <see cref="OverflowOrientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OverflowOrientationProperty = AvaloniaProperty.Register<AvatarGroup, Orientation>(nameof(OverflowOrientation), Orientation.Horizontal, false, BindingMode.OneWay, null, null, false);
	
	/// <summary>
	/// Identifies the <see cref="OverflowStringFormat"/> property.
	/// </summary>
	public static readonly StyledProperty<string> OverflowStringFormatProperty = AvaloniaProperty.Register<AvatarGroup, string>(nameof(OverflowStringFormat), "+{0}", false, BindingMode.OneWay, null, null, false);
	
	/// <summary>
	/// Identifies the <see cref="OverlapPercentage"/> property.
	/// </summary>
	public static readonly StyledProperty<double> OverlapPercentageProperty = AvaloniaProperty.Register<AvatarGroup, double>(nameof(OverlapPercentage), 0.2, false, BindingMode.OneWay, null, null, false);

	/// <summary>
	/// Backing field for the read-only direct property; it changes only through the private
	/// IsOverflowed setter, so SetAndRaise raises a change notification only when the value
	/// actually differs.
	/// </summary>
	private bool isOverflowed;

	// PART_OverflowPanel
	private Panel? overflowPanel;

	/// <summary>
	/// Initializes the <see cref="AvatarGroup"/> class.
	/// </summary>
	static AvatarGroup() {
		// Any property that changes item size, spacing or the overflow threshold must re-measure
		// both panels, since the panels decide which items fit and so report the overflowed count.
		ItemLengthProperty.Changed.AddClassHandler<AvatarGroup>((x, _) => x.InvalidateItemsControl());
		MaxInlineCountProperty.Changed.AddClassHandler<AvatarGroup>((x, _) => x.InvalidateItemsControl());
		OrientationProperty.Changed.AddClassHandler<AvatarGroup>((x, _) => x.InvalidateItemsControl());
		// OverflowedItemCount is pushed back from the panel (an added owner of the panel's
		// property), so IsOverflowed is recomputed here rather than during measure.
		OverflowedItemCountProperty.Changed.AddClassHandler<AvatarGroup>((x, _) => x.UpdateIsOverflowed());
		// A change of overflow kind can switch overflow on or off, so both the layout and
		// IsOverflowed have to be refreshed.
		OverflowKindProperty.Changed.AddClassHandler<AvatarGroup>((x, _) => x.OnOverflowKindChanged());
		OverlapPercentageProperty.Changed.AddClassHandler<AvatarGroup>((x, _) => x.InvalidateItemsControl());
	}

	/// <summary>
	/// Invalidates the measure of the items panels.
	/// </summary>
	private void InvalidateItemsControl() {
		// Either panel may be null before the template is applied or before the items panel is
		// created; the null-conditional calls make invalidation a no-op then.
		ItemsPanelRoot?.InvalidateMeasure();
		overflowPanel?.InvalidateMeasure();
	}

	/// <summary>
	/// Occurs when the <see cref="OverflowKind"/> property is changed.
	/// </summary>
	private void OnOverflowKindChanged() {
		// Re-measure first, then recompute the flag from the current count; if the kind becomes
		// None, IsOverflowed turns false even while the count is still above zero.
		InvalidateItemsControl();
		UpdateIsOverflowed();
	}

	/// <summary>
	/// Undoes the effects of the <see cref="PrepareContainerForItemOverride"/> method.
	/// </summary>
	/// <param name="container">The container element.</param>
	protected override void ClearContainerForItemOverride(Control container) {
		// Items that are already Avatars act as their own containers; clearing the bound Width and
		// Height keeps ItemLength from staying attached to an item that leaves the control or gets
		// recycled.
		if ((container is Avatar avatar)) {
			avatar.ClearValue(HeightProperty);
			avatar.ClearValue(WidthProperty);
		}
		base.ClearContainerForItemOverride(container);
	}

	/// <summary>
	/// Creates or identifies the element that is used to display the given item.
	/// </summary>
	/// <returns>The element that is used to display the given item.</returns>
	/// <param name="item">The item to create the container for.</param>
	/// <param name="index">The index of the item.</param>
	/// <param name="recycleKey">custom recycle key.</param>
	protected override Control CreateContainerForItemOverride(
		object? item,
		int index,
		object? recycleKey) {
		// Every generated container is a plain Avatar, so PrepareContainerForItemOverride can
		// always apply ItemLength to it.
		return new Avatar();
	}

	/// <summary>
	/// Gets a value indicating whether items are being inline or overflowed.
	/// </summary>
	/// <value>
	/// A value indicating whether items are being inline or overflowed.
	/// </value>
	public bool IsOverflowed {
		get => this.isOverflowed;
		private set => SetAndRaise(IsOverflowedProperty, ref this.isOverflowed, value);
	}

	/// <summary>
	/// Gets or sets the length of the <see cref="Avatar"/> elements.
	/// </summary>
	/// <value>
	/// The length of the <see cref="Avatar"/> elements.
	/// The default value is <c>40.0</c>.
	/// </value>
	public double ItemLength {
		get => GetValue(ItemLengthProperty);
		set => SetValue(ItemLengthProperty, value);
	}

	/// <summary>
	/// Gets or sets the inline item count at or above which the <see cref="AvatarGroup"/> will switch to the <see cref="OverflowStringFormatProperty"/> representation.
	/// </summary>
	/// <value>
	/// The inline item count at or above which the <see cref="AvatarGroup"/> will switch to the <see cref="OverflowStringFormatProperty"/> representation.
	/// The default value is <see cref="int.MaxValue"/>.
	/// </value>
	public int MaxInlineCount {
		get => GetValue(MaxInlineCountProperty);
		set => SetValue(MaxInlineCountProperty, value);
	}

	/// <summary>
	/// Determines if the specific item is (or is eligible to be) its own container.
	/// </summary>
	/// <param name="item">The item to check.</param>
	/// <param name="index">The index of the item.</param>
	/// <param name="recycleKey">The key used to recycle the container.</param>
	/// <returns>
	/// True if the item is (or is eligible to be) its own container; otherwise, false.
	/// </returns>
	protected override bool NeedsContainerOverride(
		object? item,
		int index,
		out object? recycleKey) {
		// Items that are already Avatar instances are used directly, with no wrapper container.
		return NeedsContainer<Avatar>(item, out recycleKey);
	}

	/// <summary>
	/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
	/// </summary>
	/// <param name="e"><see cref="TemplateAppliedEventArgs"/> containing information about which <see cref="INameScope"/> contains a given name.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e) {
		base.OnApplyTemplate(e);

		// Get throws when the template has no PART_OverflowPanel, so any replacement template must
		// provide that part.
		overflowPanel = e.NameScope.Get<Panel>("PART_OverflowPanel");
	}

	/// <summary>
	/// Creates an <see cref="AvatarGroupAutomationPeer"/> for this instance.
	/// </summary>
	/// <returns>An <see cref="AvatarGroupAutomationPeer"/> for this instance.</returns>
	protected override AutomationPeer OnCreateAutomationPeer() {
		return new AvatarGroupAutomationPeer(this);
	}

	/// <summary>
	/// Gets or sets a value controlling whether items are arranged horizontally or vertically.
	/// </summary>
	/// <value>
	/// A value controlling whether items are arranged horizontally or vertically.
	/// The default value is <see cref="Orientation.Horizontal"/>.
	/// </value>
	public Orientation Orientation {
		get => GetValue(OrientationProperty);
		set => SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets the value of the count of the items that are currently out of the area of the panel (not fit in the current size).
	/// </summary>
	/// <value>
	/// The value of the count of the items that are currently out of the area of the panel (not fit in the current size).
	/// </value>
	public int OverflowedItemCount {
		get => GetValue(OverflowedItemCountProperty);
		private set => SetValue(OverflowedItemCountProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the overflow content presents itself using a popup or inline.
	/// </summary>
	/// <value>
	/// A value indicating whether the overflow content presents itself using a popup or inline.
	/// The default value is <see cref="AvatarGroupOverflowKind.Popup"/>.
	/// </value>
	public AvatarGroupOverflowKind OverflowKind {
		get => GetValue(OverflowKindProperty);
		set => SetValue(OverflowKindProperty, value);
	}

	/// <summary>
	/// Gets or sets a value controlling whether overflowed items are arranged horizontally or vertically when <see cref="OverflowKind"/> is set to <see cref="AvatarGroupOverflowKind.Inline"/>.
	/// </summary>
	/// <value>
	/// A value controlling whether overflowed items are arranged horizontally or vertically when <see cref="OverflowKind"/> is set to <see cref="AvatarGroupOverflowKind.Inline"/>.
	/// The default value is <see cref="Orientation.Horizontal"/>.
	/// </value>
	public Orientation OverflowOrientation {
		get => GetValue(OverflowOrientationProperty);
		set => SetValue(OverflowOrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the string format presentation when items overflow into the single representation.
	/// </summary>
	/// <value>
	/// The string format presentation when items overflow into the single representation.
	/// The default value is <c>"+{0}"</c>.
	/// </value>
	public string OverflowStringFormat {
		get => GetValue(OverflowStringFormatProperty);
		set => SetValue(OverflowStringFormatProperty, value);
	}

	/// <summary>
	/// Gets or sets the percentage of overlap for every item.
	/// </summary>
	/// <value>
	/// The percentage of overlap for every item.
	/// The default value is <c>0.2</c>.
	/// </value>
	public double OverlapPercentage {
		get => GetValue(OverlapPercentageProperty);
		set => SetValue(OverlapPercentageProperty, value);
	}

	/// <summary>
	/// Prepares the specified element to display the specified item. 
	/// </summary>
	/// <param name="container">Element used to display the specified item.</param>
	/// <param name="item">Specified item.</param>
	/// <param name="index">Index of the specified item.</param>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		if ((container is Avatar avatar)) {
			// Width and Height both follow ItemLength, so every avatar is square; with the default
			// 40 each one is 40 by 40.
			avatar.BindToProperty(Layoutable.WidthProperty, this, ItemLengthProperty, BindingMode.OneWay);
			avatar.BindToProperty(Layoutable.HeightProperty, this, ItemLengthProperty, BindingMode.OneWay);
		}
		// The size bindings are set before the base call, so they are already in place when the
		// base preparation runs.
		base.PrepareContainerForItemOverride(container, item, index);
	}

	#region IOverflowingItemsControl Members

	/// <summary>
	/// Gets a value indicating whether overflow is allowed.
	/// </summary>
	/// <value>
	/// A value indicating whether overflow is allowed.
	/// </value>
	bool IOverflowingItemsControl.CanOverflow
		=> CanOverflow();

	/// <summary>
	/// Gets the items host panel.
	/// </summary>
	/// <value>
	/// The items host panel.
	/// </value>
	Panel? IOverflowingItemsControl.ItemsHostPanel
		=> ItemsPanelRoot;

	/// <summary>
	/// Gets the overflow items host panel.
	/// </summary>
	/// <value>
	/// The overflow items host panel.
	/// </value>
	Panel? IOverflowingItemsControl.OverflowPanel
		=> overflowPanel;

	#endregion

	/// <summary>
	/// Returns a value indicating whether overflow is allowed.
	/// </summary>
	/// <returns>A value indicating whether overflow is allowed.</returns>
	private bool CanOverflow()
		=> OverflowKind != AvatarGroupOverflowKind.None;

	/// <summary>
	/// Updates the <see cref="IsOverflowed"/> property.
	/// </summary>
	private void UpdateIsOverflowed()
		=> IsOverflowed = CanOverflow() && OverflowedItemCount > 0;
}
