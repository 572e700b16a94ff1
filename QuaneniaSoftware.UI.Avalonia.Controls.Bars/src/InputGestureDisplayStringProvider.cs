using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Converters;
using Avalonia.Input;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Represents a <see cref="IInputGestureDisplayStringProvider"/> implementation that leverages Avalonia's platform-specific key gesture conversion logic to transform key gestures to display text.
	/// </summary>
	public class InputGestureDisplayStringProvider : IInputGestureDisplayStringProvider {

		/// <summary>
		/// Shared by all instances and created on first use.
		/// </summary>
		private static PlatformKeyGestureConverter _platformKeyGestureConverter;
		
		/// <inheritdoc/>
		public virtual string GetDisplayString(object source) {
			// Bar button uses mgr:BarControlService.InputGesture attached property as input gesture
			if (source is AvaloniaObject avaloniaObject) {
				// The attached gesture takes precedence for any AvaloniaObject; when it is null,
				// the checks below still run.
				var inputGesture = BarControlService.GetInputGesture(avaloniaObject);
				if (inputGesture != null)
					return GetKeyGestureDisplayString(inputGesture);
			}

			if (source is KeyGesture keyGesture)
				return GetKeyGestureDisplayString(keyGesture);

			// Need to support key bindings for contained controls in a menu
			if (source is KeyBinding keyBinding) {
				return GetKeyGestureDisplayString(keyBinding.Gesture);
			}

			// Reached for a MenuItem only when it has no attached gesture.
			if (source is MenuItem menuItem)
				return GetKeyGestureDisplayString(menuItem.InputGesture);

			// Unrecognized sources have no display text.
			return null;
		}

		/// <summary>
		/// Gets the display string for a specific key gesture.
		/// </summary>
		/// <param name="gesture">The <see cref="KeyGesture"/> to convert to text.</param>
		/// <returns>The display string.</returns>
		protected virtual string GetKeyGestureDisplayString(KeyGesture gesture) {
			// A missing gesture produces null display text rather than an empty string.
			if (gesture == null)
				return null;
			
			// Lazy declare instance for performance
			_platformKeyGestureConverter ??= new PlatformKeyGestureConverter();
			
			// The text follows the running platform's conventions for key and modifier names.
			return _platformKeyGestureConverter.Convert(gesture, typeof(string), null, CultureInfo.CurrentCulture) as string;
		}
	}
}
