using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.VisualTree;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {
	/// <summary>
	/// Recursively searches for keyed bar objects based on a key.
	/// </summary>
	internal abstract class BarKeyedObjectResolver {

		private static readonly Logger _logger = LoggerFactory.DefaultInstance.CreateLogger("BarKeyedObjectResolver");

		private static readonly IEnumerable<AvaloniaObject> _emptyChildren = Enumerable.Empty<AvaloniaObject>();

		/// <summary>
		/// Find returns the first depth-first match, so this order sets precedence: for a Ribbon,
		/// toolbar items, then common items, then tabs, then backstage items.
		/// </summary>
		private static IEnumerable<AvaloniaObject> GetChildren(AvaloniaObject o) {
			switch (o) {
				case Ribbon ribbon:
					return SafeOfType(ribbon.QuickAccessToolBar?.Items)
						.Concat(SafeOfType(ribbon.QuickAccessToolBar?.CommonItems))
						.Concat(SafeOfType(ribbon.Items))
						.Concat(SafeOfType(ribbon.Backstage?.Items));
				case BarButton _:
					// Buttons are leaves; their content is never searched.
					return _emptyChildren;
				case ContentControl content:
					// Only content that is itself an AvaloniaObject is searched; string or data
					// content yields no children.
					return GetContentChildren(content.Content);
				case ItemsControl ic:
					// Plain data items are skipped, since only AvaloniaObject items are kept.
					return SafeOfType(ic.Items);
				default:
					// A non-visual object yields no children.
					return GetVisualChildren(o as Visual);
			}
		}

		private static IEnumerable<Visual> GetVisualChildren(Visual obj) {
			if (obj == null)
				yield break;

			foreach (var child in obj.GetVisualChildren())
				yield return child;
		}

		private static IEnumerable<AvaloniaObject> SafeOfType(IEnumerable enumerable) {
			// A null collection yields no children instead of throwing.
			return enumerable?.OfType<AvaloniaObject>() ?? _emptyChildren;
		}
		
		private static IEnumerable<AvaloniaObject> GetContentChildren(object obj) {
			return obj is not AvaloniaObject avaloniaObject ? _emptyChildren : new[] { avaloniaObject };
		}

		/// <summary>
		/// Searches for an object with a specific key.
		/// </summary>
		/// <param name="rootElement">The element at which the search should start.</param>
		/// <param name="key">The key to match.</param>
		/// <returns>The matching item.</returns>
		public static object Find(AvaloniaObject rootElement, string key) {
			// Ensure there is a valid root element
			if (rootElement == null)
				return null;

			// Is the specified element the desired element?
			if (GetObjectKey(rootElement) == key)
				return rootElement;

			// Create a log scope for the search
			using (_logger?.BeginScope()) {

				// Now check its children
				var children = GetChildren(rootElement);
				if (children != null) {
					foreach (var item in children) {
						// Depth-first; the first match found ends the whole search.
						var result = Find(item, key);
						if (result != null)
							return result;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// Returns the key for an object.
		/// </summary>
		/// <param name="item">The object to inspect.</param>
		/// <returns>The key for the object.</returns>
		public static string GetObjectKey(object item) {

			var element = item as AvaloniaObject;
			if (element != null)
				return BarControlService.GetKey(element);

			return null;
		}
	}
}
