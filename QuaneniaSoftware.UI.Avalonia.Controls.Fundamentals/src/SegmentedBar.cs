using System;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using Avalonia.Controls.Metadata;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using QuaneniaSoftware.Properties.Fundamentals;
using QuaneniaSoftware.UI.Avalonia.Animation;
using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using QuaneniaSoftware.UI.Avalonia.Themes;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Represents a bar containing functional items for filtering views.
/// </summary>
[TemplatePart(Name = "PART_ItemsPresenter", Type = typeof(ItemsPresenter))]
[TemplatePart(Name = "PART_OverflowPresenter", Type = typeof(ScrollableOverflowPresenter))]
[PseudoClasses(":horizontal", ":vertical")]
[TemplatePart(Name = "PART_SelectionPresenter", Type = typeof(ContentPresenter))]
public class SegmentedBar : SelectingItemsControl, IOrientedElement
{
	private readonly AnimationRunner animation_ = new AnimationRunner();
	/// <summary>
	/// Static, so it is shared by every SegmentedBar in the process. At most one bar is recorded as
	/// being pressed at a time.
	/// </summary>
	internal static SegmentedBar? SegmentedBarBeingPressed_;

	private bool isLayoutAvailable_;
	private bool isSelectionChanging_;

	private ScrollableOverflowPresenter? overflowPresenter_;

	/// <summary>
	/// Identifies the <see cref="IsAnimationEnabled"/> property.
	/// </summary>
	public static readonly StyledProperty<bool> IsAnimationEnabledProperty = ThemeProperties.IsAnimationEnabledProperty.AddOwner<SegmentedBar>();

	/// <summary>
	/// Identifies the <see cref="Orientation"/> property.
	/// </summary>
	public static readonly StyledProperty<Orientation> OrientationProperty =
		AvaloniaProperty.Register<SegmentedBar, Orientation>(
			nameof(Orientation),
			Orientation.Horizontal);
	
	/// <summary>
	/// Identifies the <see cref="ScrollButtonTheme"/> property.
	/// </summary>
	public static readonly StyledProperty<ControlTheme> ScrollButtonThemeProperty =
		AvaloniaProperty.Register<SegmentedBar, ControlTheme>(
			nameof(ScrollButtonTheme),
			null);

	/// <summary>
	/// Identifies the <see cref="SelectionTemplate"/> property.
	/// </summary>
	public static readonly StyledProperty<IDataTemplate> SelectionTemplateProperty =
		AvaloniaProperty.Register<SegmentedBar, IDataTemplate>(
			nameof(SelectionTemplate));

	/// <summary>
	/// Identifies the <see cref="Spacing"/> property.
	/// </summary>
	public static readonly StyledProperty<double> SpacingProperty =
		AvaloniaProperty.Register<SegmentedBar, double>(
			nameof(Spacing),
			0d);

	private Control? selectionPresenter_;

	/// <summary>
	/// Initializes the <see cref="SegmentedBar"/> type.
	/// </summary>
	static SegmentedBar()
	{
		// AlwaysSelected keeps one segment selected whenever items exist. Contained keeps Tab
		// navigation from moving past either end of the bar.
		SelectionModeProperty.OverrideDefaultValue(typeof(SegmentedBar), SelectionMode.AlwaysSelected);
		KeyboardNavigation.TabNavigationProperty.OverrideDefaultValue(typeof(SegmentedBar), KeyboardNavigationMode.Contained);

		// Class handlers run for every instance, so per-instance subscriptions are not needed for
		// these properties.
		ItemContainerThemeProperty.Changed.AddClassHandler<SegmentedBar>((x,
			e) => x.OnItemContainerThemeChanged(e));
		OrientationProperty.Changed.AddClassHandler<SegmentedBar>((x, e) => x.OnOrientationChanged(e));
	}

	/// <summary>
	/// Initializes a new <see cref="SegmentedBar"/> instance.
	/// </summary>
	public SegmentedBar()
	{
		AssemblyInfo.Instance.ValidateLicense(this);

		SelectionChanged += OnSelectionChanged;
		// Sets the initial pseudo-classes. The Orientation changed handler does not fire while the
		// default value is in effect.
		UpdatePseudoClasses();
	}

	/// <summary>
	/// Gets and sets whether animation is enabled for the UI.
	/// </summary>
	/// <value>
	/// <c>true</c> if animation is enabled for the UI; otherwise, <c>false</c>.
	/// </value>
	public bool IsAnimationEnabled
	{
		get => GetValue(IsAnimationEnabledProperty);
		set => SetValue(IsAnimationEnabledProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="Orientation"/>.
	/// </summary>
	public Orientation Orientation
	{
		get => GetValue(OrientationProperty);
		set => SetValue(OrientationProperty, value);
	}

	/// <summary>
	/// Gets or sets the <see cref="ControlTheme"/> to use for the scroll buttons.
	/// </summary>
	public ControlTheme ScrollButtonTheme
	{
		get => GetValue(ScrollButtonThemeProperty);
		set => SetValue(ScrollButtonThemeProperty, value);
	}

	/// <summary>
	/// Gets or sets the selection template that will appear behind the currently selected <see cref="SelectedItem"/>.
	/// </summary>
	public IDataTemplate? SelectionTemplate
	{
		get => GetValue(SelectionTemplateProperty);
		set => SetValue(SelectionTemplateProperty, value);
	}

	/// <summary>
	/// Gets or sets the spacing to place between each item.
	/// </summary>
	/// <value>The spacing in pixels to use between items when they are arranged.</value>
	public double Spacing
	{
		get => GetValue(SpacingProperty);
		set => SetValue(SpacingProperty, value);
	}

	/// <summary>
	/// Gets the overflow presenter.
	/// </summary>
	private ScrollableOverflowPresenter? OverflowPresenter
	{
		get => overflowPresenter_;
		set
		{
			if (overflowPresenter_ == value)
			{
				return;
			}

			// Unhook the old presenter before hooking the new one, so that re-templating never
			// leaves a stale or duplicate ScrollOffsetChanged handler.
			if (overflowPresenter_ != null)
			{
				overflowPresenter_.ScrollOffsetChanged -= this.OnScrollOffsetChanged;
			}

			overflowPresenter_ = value;

			if (overflowPresenter_ != null)
			{
				overflowPresenter_.ScrollOffsetChanged += this.OnScrollOffsetChanged;
			}
		}
	}

	/// <summary>
	/// Animates the selection to the selected container.
	/// </summary>
	/// <param name="move"><c>true</c> to animate the selection's movement; <c>false</c> to update it instantly.</param>
	private void AnimateSelection(bool move)
	{
		if (Presenter == null || selectionPresenter_ == null)
		{
			return;
		}

		// Get the container
		var selectedContainer = SelectedItem is not null ? ContainerFromItem(SelectedItem) as SegmentedBarItem : null;
		if (selectedContainer == null)
		{
			// Hide the highlight when nothing is selected or the selected item has no container
			// yet.
			selectionPresenter_.Opacity = 0;
			return;
		}

		// Ensure the container belongs to this bar
		if (!this.IsLogicalAncestorOf(selectedContainer))
		{
			selectionPresenter_.Opacity = 0;
			return;
		}

		// Get horizontal and vertical offset and size
		double horizontalOffset,
			verticalOffset;
		horizontalOffset = 0;
		verticalOffset = 0;
		var matrix = selectedContainer.TransformToVisual(Presenter!);
		if (matrix != null)
		{
			var m = matrix.Value;
			// Transforming the origin (0,0) gives the container's top-left corner in Presenter
			// coordinates. If no transform is available, the highlight goes to 0,0.
			var p = m.Transform(default);
			horizontalOffset += p.X;
			verticalOffset += p.Y;
		}

		selectionPresenter_.Opacity = 1;

		// Synchronize and/or animate the layout
		var renderTransform = selectionPresenter_.RenderTransform;
		// The start values come from the highlight's current translation (M31/M32) and size, so a
		// move begins from where the highlight is now. The end values are the selected container's
		// position and size.
		animation_.RunAsync(selectionPresenter_, new[]
			{
				new Setter(TranslateTransform.XProperty, renderTransform?.Value.M31 ?? 0),
				new Setter(TranslateTransform.YProperty, renderTransform?.Value.M32 ?? 0),
				new Setter(HeightProperty, selectionPresenter_.Height),
				new Setter(WidthProperty, selectionPresenter_.Width)
			}, new[]
			{
				new Setter(TranslateTransform.XProperty, horizontalOffset),
				new Setter(TranslateTransform.YProperty, verticalOffset),
				new Setter(HeightProperty, selectedContainer.Bounds.Height),
				new Setter(WidthProperty, selectedContainer.Bounds.Width)
			}, (move
					? AnimationSettings.Instance.StandardMoveDuration
					: AnimationSettings.Instance.InstantDuration),
			(move
					? AnimationSettings.Instance.StandardMoveEasing
					: null));
	}

	/// <summary>
	/// Indicates that a <see cref="SegmentedBarItem"/> changed its size.
	/// </summary>
	internal void NotifySegmentedBarItemSizeChanged()
	{
		// Coalesces bursts of item size changes into one deferred resync. The flag stays true
		// while a dispatcher callback is queued, so further notifications in the same pass return
		// here instead of queuing more.
		if (isLayoutAvailable_)
		{
			return;
		}

		isLayoutAvailable_ = true;
		Dispatcher.UIThread.InvokeAsync(() =>
									 {
										 // Clear the flag before animating so that size changes
										 // caused by this pass can queue the next one.
										 isLayoutAvailable_ = false;
										 AnimateSelection(IsAnimationEnabled);
									 });
	}

	/// <summary>
	/// Called when the value of the <see cref="ItemsControl.ItemContainerThemeProperty"/> property changes.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnItemContainerThemeChanged(AvaloniaPropertyChangedEventArgs e)
	{
		// Resyncs without animation, because the container's size may change under a new theme.
		Dispatcher.UIThread.InvokeAsync(() => AnimateSelection(false));
	}

	/// <summary>
	/// Called when the value of the <see cref="OrientationProperty"/> property changes.
	/// </summary>
	/// <param name="e">The event data.</param>
	private void OnOrientationChanged(AvaloniaPropertyChangedEventArgs e)
	{
		UpdatePseudoClasses();

		// Deferred to the dispatcher so it runs after the current orientation change has been
		// processed. The selected item may be a Control itself or may need its container looked
		// up.
		Dispatcher.UIThread.InvokeAsync(() =>
									 {
										 var selectedItem = SelectedItem;
										 if (selectedItem is Control selectedControl)
										 {
											 selectedControl.BringIntoView();
										 }
										 else if (selectedItem != null)
										 {
											 ContainerFromItem(selectedItem)?.BringIntoView();
										 }

										 AnimateSelection(false);
									 });
	}

	/// <summary>
	/// Called when the value of the <see cref="SelectingItemsControl.SelectedItemProperty"/> property changes.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
	{
		// Determine whether to move the overlay
		var move = !isSelectionChanging_ && IsAnimationEnabled;

		AnimateSelection(move);
	}

	/// <summary>
	/// Called when the value of the <see cref="ScrollableOverflowPresenter.ScrollOffsetProperty"/> property changes.
	/// </summary>
	/// <param name="e">The event arguments.</param>
	private void OnScrollOffsetChanged(object? sender, RoutedEventArgs e)
	{
		// Scrolling resyncs the highlight instantly, so it follows the scroll offset without
		// lagging behind.
		AnimateSelection(false);
	}

	/// <summary>
	/// Called when the <see cref="SelectingItemsControl.SelectedIndex"/> changes.
	/// </summary>
	/// <param name="selectedIndex">The new value.</param>
	private void SelectedIndexChanged(int selectedIndex)
	{
		// Only an index that differs from the current one and lies in 0..ItemCount-1 goes through
		// the non-animated path. For example, with 3 items, index 3 or -1 skips this block.
		if (SelectedIndex != selectedIndex && 0 <= selectedIndex && selectedIndex < ItemCount)
		{
			try
			{
				// Marks the change as internal so OnSelectionChanged jumps the highlight instead
				// of animating it. The finally block clears the flag even if setting the index
				// throws.
				isSelectionChanging_ = true;
				SelectedIndex = selectedIndex;
			}
			finally
			{
				isSelectionChanging_ = false;
			}
		}
		SelectedIndex = selectedIndex;
	}

	/// <summary>
	/// Gets or sets the selection presenter.
	/// </summary>
	private Control? SelectionPresenter
	{
		get => selectionPresenter_;
		set => selectionPresenter_ = value;
	}

	/// <summary>
	/// Updates the <c>:horizontal</c> and <c>:vertical</c> pseudo-classes.
	/// </summary>
	private void UpdatePseudoClasses()
	{
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":horizontal", Orientation == Orientation.Horizontal);
		PseudoClassesExtensionsWorkaround.SetWorkaround(PseudoClasses, ":vertical", Orientation == Orientation.Vertical);
	}

	/// <summary>
	/// Update the selection from the specified pointer event in the source.
	/// </summary>
	/// <param name="source">The source Visual.</param>
	/// <param name="e">The event args.</param>
	/// <returns><c>true</c> if the event was handled; otherwise <c>false</c>.</returns>
	internal bool UpdateSelectionFromPointerEvent(Control source, PointerEventArgs e)
	{
		var isRightButton = e.GetCurrentPoint(source).Properties.IsRightButtonPressed;
		// The right-button state is passed along so that selection handling can treat right-clicks
		// separately.
		return UpdateSelectionFromEventSource(source, true, false, false, isRightButton);
	}

	/// <summary>
	/// Creates or returns a container that is used to represent an item in the SegmentedBar.
	/// </summary>
	/// <returns>The container.</returns>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
	{
		return new SegmentedBarItem();
	}

	/// <summary>
	/// Returns a value indicating whether the specified item is or is eligible to be its own container.
	/// </summary>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
	{
		return NeedsContainer<SegmentedBarItem>(item, out recycleKey);
	}

	/// <summary>
	/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="global::Avalonia.Controls.Primitives.TemplatedControl.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
	/// </summary>
	/// <param name="e">Event data for the event.</param>
	protected override void OnApplyTemplate(TemplateAppliedEventArgs e)
	{
		base.OnApplyTemplate(e);

		OverflowPresenter = e.NameScope.Find<ScrollableOverflowPresenter>("PART_OverflowPresenter");
		SelectionPresenter = e.NameScope.Find<Control>("PART_SelectionPresenter");
	}

	/// <summary>
	/// Returns class that represents automation peer
	/// </summary>
	/// <returns>The class that represents automation peer</returns>
	protected override AutomationPeer OnCreateAutomationPeer()
	{
		return new SegmentedBarAutomationPeer(this);
	}

	/// <summary>
	/// Called before the <see cref="InputElement.KeyDown"/> event occurs.
	/// </summary>
	/// <param name="e">The event args.</param>
	protected override void OnKeyDown(KeyEventArgs e)
	{
		// Handle directional navigation unless the command modifier is pressed
		var commandModifier = Application.Current!.PlatformSettings is { } appPlatformSettings
			? appPlatformSettings.HotkeyConfiguration
			: null;

		// While the platform command modifier is held, arrow keys skip selection moves and fall
		// through to the Space/Enter check and base handling.
		var wrap = (commandModifier is not null) && e.KeyModifiers.HasFlag(commandModifier.CommandModifiers);
		if (!wrap)
		{
			var direction = e.Key.ToNavigationDirection();
			if (direction.HasValue && direction.Value.IsDirectional())
			{
				// OR-ed so that a Handled flag already set by an earlier handler is not cleared
				// when MoveSelection returns false.
				e.Handled |= base.MoveSelection(direction.Value, WrapSelection, false);

				// Allow default handling to continue
				base.OnKeyDown(e);
				return;
			}
		}

		// Handle selection
		if (e.Key == Key.Space || e.Key == Key.Enter)
		{
			// Space and Enter select the item that raised the key event.
			UpdateSelectionFromEventSource(e.Source, true, false, false, false);
		}

		// Allow default handling to continue
		base.OnKeyDown(e);
	}

	/// <summary>
	/// Called when the control is loaded.
	/// </summary>
	/// <param name="e">The event args.</param>
	protected override void OnLoaded(RoutedEventArgs e)
	{
		base.OnLoaded(e);
		// On first load the highlight is placed without animation.
		AnimateSelection(false);
	}

	/// <summary>
	/// Called when the style or template for this item changes.
	/// </summary>
	/// <param name="e">The event data.</param>
	protected override void OnTemplateChanged(AvaloniaPropertyChangedEventArgs e)
	{
		// Store the original index
		var oldSelectedIndex = SelectedIndex;

		base.OnTemplateChanged(e);

		// Restore selected index since it might have changed when style/template changed
		Dispatcher.UIThread.InvokeAsync(() => SelectedIndexChanged(oldSelectedIndex));
	}
	
	#region Overridden Methods

	/// <summary>
	/// Returns a string that represents the current object.
	/// </summary>
	public override string ToString() => GetType().FullName ?? string.Empty;
	#endregion

	#region PressedVisualLogic

	/// <summary>
	/// Checks the shared static field, not the state of a particular instance.
	/// </summary>
	internal static bool IsNoSegmentedBarBeingPressed() => SegmentedBarBeingPressed_ == null;

	internal static SegmentedBar? GetSegmentedBarBeingPressed() => SegmentedBarBeingPressed_;

	#endregion //PressedVisualLogic
}
