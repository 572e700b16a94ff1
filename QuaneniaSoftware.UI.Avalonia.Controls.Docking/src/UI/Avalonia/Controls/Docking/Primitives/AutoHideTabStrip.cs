using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives;

/// <summary>
/// Represents the strip at a side of a dock host that shows the tabs of the tool window containers auto-hidden there, a
/// group of tabs for each container.
/// </summary>
public class AutoHideTabStrip : ItemsControl {

	/// <summary>Identifies the <see cref="Placement"/> property.</summary>
	public static readonly StyledProperty<Dock> PlacementProperty = AvaloniaProperty.Register<AutoHideTabStrip, Dock>(nameof(Placement), Dock.Left);

	/// <summary>
	/// Gets or sets the side of the dock host where the strip is.
	/// </summary>
	public Dock Placement { get => GetValue(PlacementProperty); set => SetValue(PlacementProperty, value); }

	/// <summary>
	/// Refreshes the tabs of all the groups.
	/// </summary>
	internal void RefreshTabs() {
		foreach (var group in this.GetRealizedContainers().OfType<AutoHideTabGroup>())
			group.RefreshTabs();
	}

	/// <summary>
	/// Shows the strip only while a container auto-hidden at its side holds windows.
	/// </summary>
	internal void UpdateVisibility() => this.IsVisible = this.Items.OfType<ToolWindowContainer>().Any(x => x.Windows.Count > 0);

	/// <inheritdoc/>
	protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey) => new AutoHideTabGroup();

	/// <inheritdoc/>
	protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey) => NeedsContainer<AutoHideTabGroup>(item, out recycleKey);

	/// <inheritdoc/>
	protected override void PrepareContainerForItemOverride(Control container, object? item, int index) {
		base.PrepareContainerForItemOverride(container, item, index);
		if ((container is AutoHideTabGroup group) && (item is ToolWindowContainer toolWindowContainer)) {
			group.ItemsSource = toolWindowContainer.Windows;
			group.BindToProperty(AutoHideTabGroup.PlacementProperty, this, PlacementProperty, BindingMode.OneWay);
		}
	}

	/// <inheritdoc/>
	protected override void ClearContainerForItemOverride(Control container) {
		if (container is AutoHideTabGroup group) {
			group.ItemsSource = null;
			group.ClearValue(AutoHideTabGroup.PlacementProperty);
		}
		base.ClearContainerForItemOverride(container);
	}

	/// <inheritdoc/>
	protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change) {
		base.OnPropertyChanged(change);
		if (change.Property == ItemCountProperty)
			this.UpdateVisibility();
	}

}
