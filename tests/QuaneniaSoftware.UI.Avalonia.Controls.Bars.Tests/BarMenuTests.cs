using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.VisualTree;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using QuaneniaSoftware.UI.Avalonia.Input;
using Xunit;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars.Tests;

public class BarMenuTests {

	[AvaloniaFact]
	public void ToolBarContextMenuIsFilledInMenuOpeningAndRunsItsItems() {
		var executed = new List<object?>();
		var button = new BarButton { Label = "Bold" };
		var toolBar = new StandaloneToolBar { Items = { button } };
		BarMenuEventArgs? opening = null;
		toolBar.MenuOpening += (_, e) => {
			opening = e;
			var factory = new BarsMenuFactory();
			e.Items!.Add(new BarMenuHeading("Bold"));
			e.Items.Add(factory.CreateMenuItem(new() { Name = "Remove", Text = "_Remove", Command = new DelegateCommand<object?>(executed.Add), CommandParameter = e.Owner }));
			e.Items.Add(factory.CreateMenuSeparator());
			e.Items.Add(new BarSplitMenuItem { Label = "Customize", Items = { new BarMenuItem("Commands") } });
		};
		var window = BarTestHelper.Show(toolBar);

		button.RaiseEvent(new ContextRequestedEventArgs());
		Assert.Equal(BarMenuKind.ControlContextMenu, opening!.Kind);
		Assert.Same(button, opening.Owner);
		var menu = Assert.IsType<BarMenuFlyout>(opening.Menu);
		Assert.True(menu.IsOpen);
		var presenter = window.GetVisualDescendants().OfType<BarMenuFlyoutPresenter>().Single();
		Assert.IsType<BarMenuPanel>(presenter.ItemsPanelRoot);
		Assert.True(window.Renders(presenter, "context-menu"));

		var remove = Assert.IsType<BarMenuItem>(menu.Items[1]);
		Assert.Equal(("_Remove", "Remove"), (remove.Label, remove.Key));
		window.Click(remove);
		Assert.Equal([button], executed);
		Assert.False(menu.IsOpen);
	}

	[AvaloniaFact]
	public void EmptyOrCancelledMenusStayClosed() {
		var button = new BarButton { Label = "Bold" };
		var popupButton = new BarPopupButton { Label = "Colour", Items = { new BarMenuItem("Red") } };
		var subMenuItem = new BarMenuItem("Shades") { Items = { new BarMenuItem("Dark red") } };
		popupButton.Items.Add(subMenuItem);
		var toolBar = new StandaloneToolBar { Items = { button, popupButton } };
		var kinds = new List<BarMenuKind>();
		var cancelled = BarMenuKind.PopupButtonMenu;
		toolBar.MenuOpening += (_, e) => { kinds.Add(e.Kind); e.Cancel = e.Kind == cancelled; };
		var window = BarTestHelper.Show(toolBar);

		var request = new ContextRequestedEventArgs();
		button.RaiseEvent(request);
		Assert.False(request.Handled);
		window.Click(popupButton);
		Assert.False(popupButton.IsOpen);

		cancelled = BarMenuKind.MenuItemSubmenu;
		window.Click(popupButton);
		Assert.True(popupButton.IsOpen);
		subMenuItem.IsSubMenuOpen = true;
		Assert.False(subMenuItem.IsSubMenuOpen);
		Assert.Equal([BarMenuKind.ControlContextMenu, BarMenuKind.PopupButtonMenu, BarMenuKind.PopupButtonMenu, BarMenuKind.MenuItemSubmenu], kinds);
	}

	[AvaloniaFact]
	public void SplitMenuItemRunsFromItsLabelAndOpensFromItsToggleAndMainMenuOpensItsMenus() {
		var executed = new List<object?>();
		var command = new DelegateCommand<object?>(executed.Add);
		var split = new BarSplitMenuItem { Label = "Paste", Command = command, CommandParameter = "paste", Items = { new BarMenuItem("Paste special") } };
		var popupButton = new BarPopupButton { Label = "Edit", Items = { split } };
		var open = new BarMenuItem("Open") { Command = command, CommandParameter = "open" };
		var file = new BarMenuItem("_File") { Items = { open } };
		var mainMenu = new BarMainMenu { Items = { file } };
		var window = BarTestHelper.Show(new StackPanel { Children = { mainMenu, popupButton } });

		window.Click(popupButton);
		window.Click(split.Part<Border>("PART_PopupToggle"));
		Assert.True(split.IsSubMenuOpen);
		Assert.True(window.Renders(split, "split-menu-item"));
		window.Click(split.Part<Control>("PART_Label"));
		Assert.Equal(["paste"], executed);
		Assert.False(popupButton.IsOpen);

		window.Click(file);
		Assert.True(file.IsSubMenuOpen);
		Assert.True(window.Renders(open, "main-menu"));
		window.Click(open);
		Assert.Equal(["paste", "open"], executed);
		Assert.False(file.IsSubMenuOpen);
	}
}
