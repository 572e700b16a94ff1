using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars;

/// <summary>
/// Represents the event arguments for the menu events raised by bar controls.
/// </summary>
public class BarMenuEventArgs : CancelRoutedEventArgs {

	// Fields
	private readonly BarMenuKind kind;
	/// <summary>
	/// Left null until a handler or the raising control assigns it, so Items is null until then.
	/// </summary>
	private AvaloniaObject? menu;
	private Object? owner;

	/// <summary>
	/// Initializes a new instance of the <see cref="BarMenuEventArgs"/> class.
	/// </summary>
	/// <param name="kind">The kind of menu being displayed.</param>
	public BarMenuEventArgs(BarMenuKind kind) {
		// Fixed at construction; unlike Menu and Owner, the kind cannot be changed by handlers.
		this.kind = kind;
	}

	/// <summary>
	/// Gets the items collection that will be displayed by the menu.
	/// </summary>
	public ItemCollection? Items {
		get {
			// A MenuFlyout is checked first because it is not an ItemsControl; any other menu
			// type, or a null menu, yields null.
			if (Menu is MenuFlyout menuFlyout)
				return menuFlyout.Items;
			if (Menu is ItemsControl itemsControl)
				return itemsControl.Items;
			return null;
		}
	}

	/// <summary>
	/// Gets the kind of menu being displayed.
	/// </summary>
	public BarMenuKind Kind {
		get { return this.kind; }
	}

	/// <summary>
	/// Gets or sets the menu being displayed; can be null.
	/// </summary>
	public AvaloniaObject? Menu {
		get { return this.menu; }
		set { this.menu = value; }
	}

	/// <summary>
	/// Gets or sets the object that owns the menu being displayed.
	/// </summary>
	public Object? Owner {
		get { return this.owner; }
		set { this.owner = value; }
	}
}
