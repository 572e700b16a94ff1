using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Threading;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using QuaneniaSoftware.UI.Avalonia.Controls.Templates;
using QuaneniaSoftware.UI.Avalonia.Data;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class BarGalleryTests {

	[AvaloniaFact]
	public void MenuGallerySelectsFiltersAndResizes() {
		var executed = new List<object?>();
		var shapes = new[] { "Red", "Green", "Blue", "Circle", "Square" };
		var gallery = new BarMenuGallery {
			ItemsSource = new CollectionView(shapes, s => (s is "Circle" or "Square") ? "Shapes" : "Colours"),
			CanFilter = true, ResizeMode = ControlResizeMode.Both, Command = new DelegateCommand<object?>(executed.Add),
		};
		var button = new BarPopupButton { Label = "Styles", VariantSize = VariantSize.Medium, HorizontalAlignment = HorizontalAlignment.Left };
		button.Items.Add(gallery);
		var window = BarTestHelper.Show(new StackPanel { Children = { button } }, 500, 400);
		button.Open();
		Assert.True(window.Renders(gallery, "menu-gallery"));

		// The filter button lists the categories; choosing one leaves its items only.
		var filterButton = gallery.Part<BarMenuGalleryFilterButton>("PART_FilterButton");
		window.Click(filterButton);
		Assert.Equal(["All", "Colours", "Shapes"], filterButton.Items.Cast<BarMenuItem>().Select(i => i.Label));
		window.Click(filterButton.ContainerFromIndex(2)!);
		Assert.Equal(["Circle", "Square"], gallery.Items);
		Assert.Equal("Shapes", filterButton.Label);
		Assert.False(filterButton.IsOpen);

		// Choosing an item selects it, runs the command and closes the menu.
		window.Click(gallery.ContainerFromItem("Square")!);
		Assert.Equal("Square", gallery.SelectedItem);
		Assert.Equal(["Square"], executed);
		Assert.False(button.IsOpen);
		button.Open();
		Dispatcher.UIThread.RunJobs();

		// The popup's resize grip drags the gallery larger.
		var host = gallery.FindAncestorOfType<ResizablePopupContentHost>()!;
		Assert.Same(gallery, host.DragResizableControl);
		var grip = host.Part<Thumb>("PART_ResizeGrip");
		var size = gallery.Bounds.Size;
		var start = grip.TranslatePoint(new Point(grip.Bounds.Width - 2, grip.Bounds.Height / 2), window)!.Value;
		window.MouseDown(start, MouseButton.Left);
		window.MouseMove(start + new Point(60, 40));
		window.MouseUp(start + new Point(60, 40), MouseButton.Left);
		Dispatcher.UIThread.RunJobs();
		Assert.Equal(size.Width + 60, gallery.Bounds.Width, 0);
		Assert.Equal(size.Height + 40, gallery.Bounds.Height, 0);
		Assert.True(window.Renders(gallery, "menu-gallery-resized"));
	}

	[AvaloniaFact]
	public void MenuGalleryResizedJustUnderAColumnBoundaryCanScrollToItsLastRow() {
		var gallery = new BarMenuGallery {
			ItemsSource = Enumerable.Range(1, 6).ToList(), ResizeMode = ControlResizeMode.Both,
			ItemTemplate = new FuncDataTemplate<int>((_, _) => new Border { Width = 30, Height = 20 }),
		};
		var button = new BarPopupButton { Label = "Styles", HorizontalAlignment = HorizontalAlignment.Left, Items = { gallery } };
		BarTestHelper.Show(new StackPanel { Children = { button } });
		button.Open();
		Dispatcher.UIThread.RunJobs();

		// Cells are 36 wide with a spacing and padding of 2; 93 and the 20 of the grip leave 113, under the 116 of three columns.
		((IDragResizableControl)gallery).ApplyDragResizeDelta(93 - gallery.Bounds.Width, 60 - gallery.Bounds.Height);
		Dispatcher.UIThread.RunJobs();
		var scrollViewer = gallery.GetVisualDescendants().OfType<ScrollViewer>().First();
		Assert.True(scrollViewer.Extent.Height >= gallery.ContainerFromIndex(5)!.Bounds.Bottom);
	}

	[AvaloniaFact]
	public void MenuGalleryTemplatesItsItemsAgainWhenItsTemplateSelectorChanges() {
		var gallery = new BarMenuGallery { ItemsSource = new[] { "Red", "Blue" }, ItemTemplateSelector = new PrefixSelector("A ") };
		BarTestHelper.Show(new StackPanel { Children = { gallery } });
		IEnumerable<string?> Shown() => gallery.GetVisualDescendants().OfType<TextBlock>().Where(t => t.IsEffectivelyVisible).Select(t => t.Text);
		Assert.Equal(["A Red", "A Blue"], Shown());

		gallery.ItemTemplateSelector = new PrefixSelector("B ");
		Assert.Equal(["B Red", "B Blue"], Shown());
		gallery.ItemTemplateSelector = null;
		Assert.Equal(["Red", "Blue"], Shown());
	}

	private sealed class PrefixSelector(string prefix) : IDataTemplateSelector {
		public IDataTemplate SelectTemplate(object? item, Control container) => new FuncDataTemplate<string>((s, _) => new TextBlock { Text = prefix + s });
	}

	[AvaloniaFact]
	public void RibbonGalleryScrollsByRowsAndCollapsesToAButtonWithTheGalleryAsMenu() {
		var gallery = new RibbonGallery { Label = "Styles", ItemsSource = Enumerable.Range(1, 12).Select(i => $"S{i}").ToList(), MaxItemsPresenterHeight = 24 };
		var window = BarTestHelper.Show(new StackPanel { Children = { gallery } }, 300, 200);
		Assert.True(window.Renders(gallery, "ribbon-gallery"));
		Assert.True(gallery.ScrollDownCommand.CanExecute(null));
		Assert.False(gallery.ScrollUpCommand.CanExecute(null));
		gallery.ScrollDownCommand.Execute(null);
		Assert.True(gallery.ScrollUpCommand.CanExecute(null));

		// The More button shows all the items in a menu as wide as the gallery, in rows as the gallery has them
		var moreButton = gallery.Part<RibbonGalleryMoreButton>("PART_MoreButton");
		window.Click(moreButton);
		var moreGallery = Assert.IsType<BarMenuGallery>(moreButton.ContainerFromIndex(0));
		Assert.InRange(moreGallery.Bounds.Width, gallery.Bounds.Width - 30, gallery.Bounds.Width);
		Assert.Equal(moreGallery.ContainerFromItem("S1")!.Bounds.Y, moreGallery.ContainerFromItem("S2")!.Bounds.Y);
		moreButton.Close();

		gallery.VariantSize = VariantSize.Small;
		Dispatcher.UIThread.RunJobs();
		var collapsedButton = gallery.Part<RibbonGalleryCollapsedButton>("PART_CollapsedButton");
		Assert.True(collapsedButton.IsVisible);
		Assert.False(gallery.Part<Control>("PART_ExpandedElement").IsVisible);
		window.Click(collapsedButton);
		var menuGallery = Assert.IsType<BarMenuGallery>(collapsedButton.ContainerFromIndex(0));
		window.Click(menuGallery.ContainerFromItem("S3")!);
		Assert.Equal("S3", gallery.SelectedItem);
	}

	[AvaloniaFact]
	public void SizeSelectionGalleryHighlightsTheCellsUpToThePointedOne() {
		var executed = new List<object?>();
		var gallery = new BarSizeSelectionMenuGallery {
			RowCount = 3, ColumnCount = 4, DefaultHeadingText = "Insert table", SizeHeadingTextFormat = "{0} x {1} table",
			Command = new DelegateCommand<object?>(executed.Add),
		};
		var window = BarTestHelper.Show(new StackPanel { Children = { gallery } });
		Assert.Equal("Insert table", gallery.HeadingText);
		var cell = gallery.ContainerFromItem(new Size(3, 2))!;
		window.MouseMove(cell.TranslatePoint(new Point(cell.Bounds.Width / 2, cell.Bounds.Height / 2), window)!.Value);
		Dispatcher.UIThread.RunJobs();
		Assert.Equal("3 x 2 table", gallery.HeadingText);
		Assert.Equal(6, gallery.GetRealizedContainers().OfType<BarGalleryItem>().Count(c => c.IsHighlighted));
		Assert.True(window.Renders(gallery, "size-gallery"));

		window.Click(cell);
		Assert.Equal([new Size(3, 2)], executed);
		Assert.Null(gallery.SelectedItem);
	}
}
