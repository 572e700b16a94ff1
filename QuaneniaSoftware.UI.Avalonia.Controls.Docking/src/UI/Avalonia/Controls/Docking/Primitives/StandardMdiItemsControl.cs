using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Styling;
using Avalonia.VisualTree;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Docking.Primitives
{
	/// <summary>
	/// Represents the items control used by the <see cref="StandardMdiHost"/> control.
	/// </summary>
	public class StandardMdiItemsControl : ItemsControl
	{
		/// <summary>
		/// The templated parent host is preferred. The nearest visual ancestor host is the
		/// fallback.
		/// </summary>
		private StandardMdiHost? FindReferencedHost()
		{
			// ReSharper disable once UseNullPropagation
			if (TemplatedParent is StandardMdiHost standardMdiHost)
				return standardMdiHost;
			return this.FindAncestorOfType<StandardMdiHost>();
		}

		/// <summary>
		/// Removes the specified element from the list of elements used to generate the content of an <see cref="ItemsControl"/>.
		/// </summary>
		/// <param name="container">The container to remove from the <see cref="ItemsControl"/>.</param>
		protected override void ClearContainerForItemOverride(Control container)
		{
			// This undoes every value that PrepareContainerForItemOverride set, so a reused
			// container does not keep the previous window's title, buttons, bounds or state.
			if (container is StandardMdiWindowControl standardMdiWindowControl)
			{
				standardMdiWindowControl.SetStandardMdiParentHost(null);
				standardMdiWindowControl.ClearValue(WindowControl.IconTemplateProperty);
				standardMdiWindowControl.ClearValue(StandardMdiWindowControl.ContextContentProperty);
				standardMdiWindowControl.ClearValue(StandardMdiWindowControl.ContextContentTemplateProperty);
				standardMdiWindowControl.ClearValue((StyledProperty<object?>)WindowControl.IconProperty);
				standardMdiWindowControl.ClearValue(WindowControl.IsCloseButtonAllowedProperty);
				standardMdiWindowControl.ClearValue(StandardMdiWindowControl.IsReadOnlyProperty);
				standardMdiWindowControl.ClearValue(WindowControl.IsMaximizedFrameVisibleProperty);
				standardMdiWindowControl.ClearValue(WindowControl.IsMaximizeButtonAllowedProperty);
				standardMdiWindowControl.ClearValue(WindowControl.IsMinimizeButtonAllowedProperty);
				standardMdiWindowControl.ClearValue(WindowControl.IsRestoreButtonAllowedProperty);
				standardMdiWindowControl.ClearValue(WindowControl.RestoredBoundsProperty);
				standardMdiWindowControl.ClearValue(WindowControl.TitleProperty);
				standardMdiWindowControl.ClearValue(WindowControl.WindowStateProperty);
			}

			container.DataContext = null;
			base.ClearContainerForItemOverride(container);
		}

		/// <summary>
		/// Creates or identifies the element that is used to display the given item.
		/// </summary>
		/// <returns>The element that is used to display the given item.</returns>
		protected override Control CreateContainerForItemOverride(object? item, int index, object? recycleKey)
		{
			return new StandardMdiWindowControl();
		}

		/// <summary>
		/// Returns a value that indicates whether the specified item is (or is eligible to be) its own container.
		/// </summary>
		/// <returns><c>true</c> if the item is (or is eligible to be) its own container; otherwise, <c>false</c>.</returns>
		protected override bool NeedsContainerOverride(object? item, int index, out object? recycleKey)
		{
			// Items that already are StandardMdiWindowControl instances act as their own
			// containers.
			return NeedsContainer<StandardMdiWindowControl>(item, out recycleKey);
		}

		/// <summary>
		/// Prepares the specified element to display the specified item.
		/// </summary>
		protected override void PrepareContainerForItemOverride(Control container, object? item, int index)
		{
			base.PrepareContainerForItemOverride(container, item, index);

			// DataContext is set after the base call, so it holds the item itself.
			container.DataContext = item;
			if (container is StandardMdiWindowControl windowControl)
			{
				if (item is DockingWindow dockingWindow)
				{
					windowControl.SetStandardMdiParentHost(FindReferencedHost());

					windowControl.BindToProperty(StandardMdiWindowControl.ContextContentProperty, dockingWindow, StyledElement.DataContextProperty, converter: new NonVisualConverter());
					windowControl.BindToProperty(StandardMdiWindowControl.ContextContentTemplateProperty, dockingWindow, DockingWindow.StandardMdiTitleBarContextContentTemplateProperty);
					windowControl.BindToProperty((StyledProperty<object?>)WindowControl.IconProperty, dockingWindow, DockingWindow.IconProperty);
					windowControl.BindToProperty(WindowControl.IconTemplateProperty, dockingWindow, DockingWindow.IconTemplateProperty);
					windowControl.BindToProperty(WindowControl.IsCloseButtonAllowedProperty, dockingWindow, DockingWindow.CanCloseResolvedProperty);
					windowControl.BindToProperty(WindowControl.IsMaximizeButtonAllowedProperty, dockingWindow, DockingWindow.CanStandardMdiMaximizeResolvedProperty);
					windowControl.BindToProperty(WindowControl.IsMinimizeButtonAllowedProperty, dockingWindow, DockingWindow.CanStandardMdiMinimizeResolvedProperty);
					// The restore button follows the maximize capability, because restore only
					// applies after a maximize.
					windowControl.BindToProperty(WindowControl.IsRestoreButtonAllowedProperty, dockingWindow, DockingWindow.CanStandardMdiMaximizeResolvedProperty);
					// Two-way binding sends user moves and resizes back to the docking window. The
					// binding on WindowState below is two-way for the same reason.
					windowControl.BindToProperty(WindowControl.RestoredBoundsProperty, dockingWindow, DockingWindow.StandardMdiBoundsProperty, mode: BindingMode.TwoWay);
					windowControl.BindToProperty(WindowControl.TitleProperty, dockingWindow, DockingWindow.TitleProperty);
					windowControl.BindToProperty(WindowControl.WindowStateProperty, dockingWindow, DockingWindow.StandardMdiWindowStateProperty, mode: BindingMode.TwoWay);
					if (dockingWindow is DocumentWindow)
						windowControl.BindToProperty(StandardMdiWindowControl.IsReadOnlyProperty, dockingWindow, DocumentWindow.IsReadOnlyProperty);

					// Without a host, preparation stops here. The maximized-frame binding, the
					// size and the ZIndex stay unset.
					var standardMdiHost = windowControl.GetStandardMdiHost();
					if (standardMdiHost == null)
						return;

					windowControl.BindToProperty(WindowControl.IsMaximizedFrameVisibleProperty, standardMdiHost, StandardMdiHost.AreMaximizedWindowFramesVisibleProperty);

					if (windowControl.WindowState != WindowState.Maximized)
					{
						// When the window sizes to its content in standard MDI, the stored bounds
						// are ignored. Default bounds also mean no stored size. Only width and
						// height are applied here, not position.
						var standardMdiBounds = (dockingWindow.SizeToContentModes & SizeToContentModes.StandardMdi) == SizeToContentModes.StandardMdi
							? default
							: dockingWindow.StandardMdiBounds;
						if (standardMdiBounds != default)
						{
							windowControl.Width = standardMdiBounds.Width;
							windowControl.Height = standardMdiBounds.Height;
						}
					}

					// The host was checked for null just above, so it is non-null here. The host
					// decides the stacking order for this window.
					windowControl.ZIndex = windowControl.GetStandardMdiHost()!.GetChildZIndex(dockingWindow);
				}
			}
		}
	}
}
