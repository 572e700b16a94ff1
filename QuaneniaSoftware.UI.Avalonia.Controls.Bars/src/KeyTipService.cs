using QuaneniaSoftware.UI.Avalonia.Controls.Bars.Primitives;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia.VisualTree;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars {

	/// <summary>
	/// Provides services to manage key tip operations.
	/// </summary>
	public class KeyTipService {

		/// <summary>
		/// Keyed by each item's KeyTipKey, so duplicate texts appear here as separate entries such
		/// as "B1" and "B2". Null whenever no badges are shown.
		/// </summary>
		private IDictionary<string, KeyTipItem>? currentKeyTipElements;
		/// <summary>
		/// Weak references, so that registering a top level for input handlers never keeps a closed
		/// window alive.
		/// </summary>
		private readonly List<WeakReference<TopLevel>> loadedTopLevels = new List<WeakReference<TopLevel>>();
		/// <summary>
		/// Elements whose root key tip scope is active. Weak references; dead entries are pruned
		/// whenever the list is walked.
		/// </summary>
		private readonly List<WeakReference<InputElement>> loadedRoot = new List<WeakReference<InputElement>>();
		private Window? mainWindow;
		/// <summary>
		/// While this is not None the mode is Pending: the Alt key went down and its key up has not
		/// yet arrived. See KeyTipModeState.
		/// </summary>
		private KeyTipModeShortcuts currentKeyTipModeShortcut;
		/// <summary>
		/// A shortcut whose next key up must be ignored once, rather than ending key tip mode.
		/// </summary>
		private KeyTipModeShortcuts previousKeyTipModeShortcut;
		private string? typedKeyTipText;
		/// <summary>
		/// One service per thread, so each UI thread keeps its own key tip state.
		/// </summary>
		[ThreadStatic]
		private static KeyTipService? current;
		private static readonly QuaneniaSoftware.Logging.Logger logger = QuaneniaSoftware.Logging.LoggerFactory.DefaultInstance.CreateLogger(typeof(KeyTipService));
		/// <summary>
		/// The bottom entry is the root scope and the top entry holds the badges on screen. Any
		/// entry at all means the mode is Active, unless a shortcut is pending.
		/// </summary>
		private readonly Stack<KeyTipScopeItem> loadedKeyTipScopes = new Stack<KeyTipScopeItem>();

		#region Events

		/// <summary>
		/// Identifies the <see cref="KeyTipInvokedEvent"/> routed event.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		public static readonly RoutedEvent<KeyTipInvokedEventArgs> KeyTipInvokedEvent = RoutedEvent.Register<KeyTipInvokedEventArgs>(
			"KeyTipInvoked",
			RoutingStrategies.Bubble,
			typeof(KeyTipService)
		);

		/// <summary>
		/// Identifies the <see cref="KeyTipOpeningEvent"/> routed event.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		public static readonly RoutedEvent<KeyTipOpeningEventArgs> KeyTipOpeningEvent = RoutedEvent.Register<KeyTipOpeningEventArgs>(
			"KeyTipOpening",
			RoutingStrategies.Bubble,
			typeof(KeyTipService)
		);

		#endregion

		#region Properties

		/// <summary>
		/// Identifies the <see cref="AlternateRootKeyTipScopeContainerProperty"/> property.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		public static readonly AttachedProperty<Control> AlternateRootKeyTipScopeContainerProperty = AvaloniaProperty.RegisterAttached<Visual, Control>(
			"AlternateRootKeyTipScopeContainer",
			typeof(KeyTipService),
			null
		);

		/// <summary>
		/// Identifies the <see cref="IsActiveRootKeyTipScopeProperty"/> property.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		private static readonly AttachedProperty<bool> IsActiveRootKeyTipScopeProperty = AvaloniaProperty.RegisterAttached<Visual, bool>(
			"IsActiveRootKeyTipScope",
			typeof(KeyTipService)
		);

		/// <summary>
		/// Identifies the <see cref="IsKeyTipBoundaryProperty"/> property.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		public static readonly AttachedProperty<bool> IsKeyTipBoundaryProperty = AvaloniaProperty.RegisterAttached<Visual, bool>(
			"IsKeyTipBoundary",
			typeof(KeyTipService)
		);

		/// <summary>
		/// Identifies the <see cref="IsRootKeyTipScopeProperty"/> property.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		public static readonly AttachedProperty<bool> IsRootKeyTipScopeProperty = AvaloniaProperty.RegisterAttached<Visual, bool>(
			"IsRootKeyTipScope",
			typeof(KeyTipService)
		);

		/// <summary>
		/// Identifies the <see cref="KeyTipTextProperty"/> property.
		/// </summary>
		[SuppressMessage("StyleCop.CSharp.NamingRules", "SA1310:Field names must not contain underscore", Justification = "Consistency with Avalonia naming convention.")]
		public static readonly AttachedProperty<string> KeyTipTextProperty = AvaloniaProperty.RegisterAttached<Visual, string>(
			"KeyTipText",
			typeof(KeyTipService),
			string.Empty,
			coerce: CoerceKeyTipTextPropertyValue,
			validate: ValidateKeyTipTextPropertyValue
		);

		private static KeyTipModeShortcuts allowedKeyTipModeShortcuts = KeyTipModeShortcuts.All;

		/// <summary>
		/// Gets or sets a value indicating which <see cref="KeyTipModeShortcuts"/> should be recognized.
		/// </summary>
		public static KeyTipModeShortcuts AllowedKeyTipModeShortcuts {
			get => allowedKeyTipModeShortcuts;
			set => allowedKeyTipModeShortcuts = value;
		}

		#endregion

		static KeyTipService() {
			AvaloniaObjectExtensions.AddClassHandler<Control>(
				IsActiveRootKeyTipScopeProperty.Changed,
				IsActiveRootKeyTipScopePropertyChangedHandler
			);

			AvaloniaObjectExtensions.AddClassHandler<Control>(
				IsRootKeyTipScopeProperty.Changed,
				RootKeyTipScopePropertyChangedHandler
			);
		}

		#region Attached Property Accessors

		internal static Control GetAlternateRootKeyTipScopeContainer(AvaloniaObject obj) => obj.GetValue(AlternateRootKeyTipScopeContainerProperty);

		internal static void SetAlternateRootKeyTipScopeContainer(AvaloniaObject obj, Control value) => obj.SetValue(AlternateRootKeyTipScopeContainerProperty, value);

		private static void SetIsActiveRootKeyTipScope(AvaloniaObject obj, bool value) => obj.SetValue(IsActiveRootKeyTipScopeProperty, value);

		/// <summary>
		/// Gets the value of the <see cref="IsKeyTipBoundaryProperty"/> attached property for a specified object.
		/// </summary>
		/// <param name="obj">The object from which the property value is read.</param>
		/// <returns>The property value.</returns>
		public static bool GetIsKeyTipBoundary(AvaloniaObject obj) => obj.GetValue(IsKeyTipBoundaryProperty);

		/// <summary>
		/// Sets the value of the <see cref="IsKeyTipBoundaryProperty"/> attached property to a specified object.
		/// </summary>
		/// <param name="obj">The object to which the attached property is written.</param>
		/// <param name="value">The value to set.</param>
		public static void SetIsKeyTipBoundary(AvaloniaObject obj, bool value) => obj.SetValue(IsKeyTipBoundaryProperty, value);

		/// <summary>
		/// Gets the value of the <see cref="IsRootKeyTipScopeProperty"/> attached property for a specified object.
		/// </summary>
		/// <param name="obj">The object from which the property value is read.</param>
		/// <returns>The property value.</returns>
		public static bool GetIsRootKeyTipScope(AvaloniaObject obj) => obj.GetValue(IsRootKeyTipScopeProperty);

		/// <summary>
		/// Sets the value of the <see cref="IsRootKeyTipScopeProperty"/> attached property to a specified object.
		/// </summary>
		/// <param name="obj">The object to which the attached property is written.</param>
		/// <param name="value">The value to set.</param>
		public static void SetIsRootKeyTipScope(AvaloniaObject obj, bool value) => obj.SetValue(IsRootKeyTipScopeProperty, value);

		/// <summary>
		/// Adds a handler for the <see cref="KeyTipInvokedEvent"/> attached event.
		/// </summary>
		/// <param name="obj">The object that listens to the event.</param>
		/// <param name="handler">The event handler.</param>
		public static void AddKeyTipInvokedHandler(Interactive obj, EventHandler<KeyTipInvokedEventArgs> handler)
			=> obj.AddHandler(KeyTipInvokedEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);

		/// <summary>
		/// Removes a handler for the <see cref="KeyTipInvokedEvent"/> attached event.
		/// </summary>
		/// <param name="obj">The object that listens to the event.</param>
		/// <param name="handler">The event handler.</param>
		public static void RemoveKeyTipInvokedHandler(Interactive obj, EventHandler<KeyTipInvokedEventArgs> handler)
			=> obj.RemoveHandler(KeyTipInvokedEvent, handler);

		/// <summary>
		/// Adds a handler for the <see cref="KeyTipOpeningEvent"/> attached event.
		/// </summary>
		/// <param name="obj">The object that listens to the event.</param>
		/// <param name="handler">The event handler.</param>
		public static void AddKeyTipOpeningHandler(Interactive obj, EventHandler<KeyTipOpeningEventArgs> handler)
			=> obj.AddHandler(KeyTipOpeningEvent, handler, RoutingStrategies.Direct | RoutingStrategies.Bubble);

		/// <summary>
		/// Removes a handler for the <see cref="KeyTipOpeningEvent"/> attached event.
		/// </summary>
		/// <param name="obj">The object that listens to the event.</param>
		/// <param name="handler">The event handler.</param>
		public static void RemoveKeyTipOpeningHandler(Interactive obj, EventHandler<KeyTipOpeningEventArgs> handler)
			=> obj.RemoveHandler(KeyTipOpeningEvent, handler);

		/// <summary>
		/// Gets the value of the <see cref="KeyTipTextProperty"/> attached property for a specified object.
		/// </summary>
		/// <param name="obj">The object from which the property value is read.</param>
		/// <returns>The property value.</returns>
		public static string GetKeyTipText(AvaloniaObject obj) => obj.GetValue(KeyTipTextProperty);

		/// <summary>
		/// Sets the value of the <see cref="KeyTipTextProperty"/> attached property to a specified object.
		/// </summary>
		/// <param name="obj">The object to which the attached property is written.</param>
		/// <param name="value">The value to set.</param>
		public static void SetKeyTipText(AvaloniaObject obj, string value) => obj.SetValue(KeyTipTextProperty, value);

		#endregion

		#region Methods

		/// <summary>
		/// Also wired to PositionChanged and SizeChanged. Badges are positioned once, so any move,
		/// resize or loss of activation ends the mode instead of leaving them misplaced.
		/// </summary>
		private void mainWindow_Deactivated(object? sender, EventArgs e) => this.ReleaseKeyTipMode(true);

		private void HookMainWindowEvents(Window? window) {
			// Re-hooking the same window would subscribe the handlers twice.
			if (this.mainWindow == window) return;

			if (this.mainWindow != null) {
				this.mainWindow.Deactivated -= this.mainWindow_Deactivated;
				this.mainWindow.PositionChanged -= this.mainWindow_Deactivated;
				this.mainWindow.SizeChanged -= this.mainWindow_Deactivated;
			}

			this.mainWindow = window;

			if (this.mainWindow != null) {
				this.mainWindow.Deactivated += this.mainWindow_Deactivated;
				this.mainWindow.PositionChanged += this.mainWindow_Deactivated;
				this.mainWindow.SizeChanged += this.mainWindow_Deactivated;
			}
		}

		internal static string? CoerceKeyTipTextPropertyValue(AvaloniaObject obj, string? value) {
			if (TryCoerceKeyTipTextPropertyValue(obj, value, true, out var coercedValue)) return coercedValue;
			return value;
		}

		internal static void RequestCoerceKeyTipTextPropertyValue(AvaloniaObject obj) => obj.CoerceValue(KeyTipTextProperty);

		private bool HasKeyTipScopeThatContainsObject(Visual? parentObject) => this.loadedKeyTipScopes.Any(i => i.ScopeOwnerObject.Equals(parentObject));

		/// <summary>
		/// Gets a value indicating the application's current <see cref="KeyTipService"/> instance.
		/// </summary>
		internal static KeyTipService Current {
			get => current ?? (current = new KeyTipService());
		}

		/// <summary>
		/// Ensures the application is not in key tip mode.
		/// </summary>
		internal void EnsureKeyTipModeStopped() {
			if (this.KeyTipModeState != KeyTipModeState.Stopped) {
				this.ReleaseKeyTipMode(false);
			}
		}

		/// <summary>
		/// Gets the key tips that match the typed text from the currently displayed key tip items.
		/// </summary>
		/// <param name="newTypedText">The new typed text.</param>
		/// <returns>A list of key tips that match the typed text.</returns>
		private IList<KeyTipItem>? GetMatchingKeyTips(string? newTypedText) {
			List<KeyTipItem>? matchingKeyTips = null;
			if (this.currentKeyTipElements != null) {
				foreach (KeyTipItem keyTipItem in this.currentKeyTipElements.Values) {
					if (keyTipItem.IsMatch(newTypedText!)) {
						if (matchingKeyTips == null)
							matchingKeyTips = new List<KeyTipItem>();

						matchingKeyTips.Add(keyTipItem);
					}
				}
			}

			return matchingKeyTips;
		}

		/// <summary>
		/// Descent stops at the first element with key tip text, and at boundaries. Deeper items
		/// belong to nested scopes, which only open when their owner is invoked.
		/// </summary>
		private static void GetUIElementChildrenRecursive(Visual? parentObject, IList<InputElement> keyTipElements) {
			if (parentObject != null) {
				// The ribbon's external quick access toolbar lives outside its visual tree, so it
				// is walked explicitly.
				if (parentObject is Ribbon ribbon) {
					GetUIElementChildrenRecursive(ribbon.ExternalQuickAccessToolBarHost, keyTipElements);
				}

				foreach (Visual child in parentObject.GetVisualChildren()) {
					if (child is InputElement childElement && childElement?.IsEffectivelyVisible == true) {
						if (HasNonEmptyKeyTipText(childElement))
							keyTipElements.Add(childElement);
						else if (!GetIsKeyTipBoundary(childElement))
							GetUIElementChildrenRecursive(childElement, keyTipElements);
					}
				}
			}
		}

		/// <summary>
		/// Only F10 or a bare Alt starts the mode. Shift or Control held with the key cancels it.
		/// </summary>
		private static KeyTipModeShortcuts GetKeyTipModeShortcut(KeyEventArgs args) {
			var key = args.Key;

			if (key != Key.F10 && key != Key.LeftAlt && key != Key.RightAlt)
				return KeyTipModeShortcuts.None;

			if (args.KeyModifiers.HasFlag(KeyModifiers.Shift)) return KeyTipModeShortcuts.None;
			if (args.KeyModifiers.HasFlag(KeyModifiers.Control)) return KeyTipModeShortcuts.None;

			switch (key) {
				case Key.F10:
					return KeyTipModeShortcuts.F10;
				case Key.LeftAlt:
					return KeyTipModeShortcuts.LeftAlt;
				case Key.RightAlt:
					return KeyTipModeShortcuts.RightAlt;
				default:
					return KeyTipModeShortcuts.None;
			}
		}

		private static Control? GetKeyTipBaseElementOrAlternateContainer(Control? control, out bool isInPopup) {
			isInPopup = false;
			Control? keyTipBaseElement = null;
			if (control == null)
				return keyTipBaseElement;

			keyTipBaseElement = GetKeyTipBaseElement(control, out isInPopup);
			if (keyTipBaseElement == null)
				return keyTipBaseElement;

			Control? alternateRootKeyTipScopeContainer = GetAlternateRootKeyTipScopeContainer(keyTipBaseElement);

			if (alternateRootKeyTipScopeContainer != null)
				return alternateRootKeyTipScopeContainer;
			
			return keyTipBaseElement;
		}

		/// <summary>
		/// Walks up through popup hosts to the top level that owns them. The out flag tells whether
		/// the source was inside a popup.
		/// </summary>
		private static Control? GetKeyTipBaseElement(Control control, out bool isInPopup) {
			isInPopup = false;
			TopLevel? topLevel = TopLevel.GetTopLevel(control);
			while (topLevel is IPopupHost && topLevel is IHostedVisualTreeRoot root) {
				isInPopup = true;
				TopLevel? hostTopLevel = TopLevel.GetTopLevel(root.Host);
				if (hostTopLevel == null)
					break;

				topLevel = hostTopLevel;
			}

			return topLevel;
		}

		private static bool HasNonEmptyKeyTipText(AvaloniaObject obj) => !string.IsNullOrEmpty(GetKeyTipText(obj));

		/// <summary>
		/// Gets whether there is a loaded root key tip scope.
		/// </summary>
		private static bool IsRootKeyTipScopeLoaded {
			get => Current.loadedRoot.Any();
		}

		/// <summary>
		/// Hides all displayed key tips and clears the current key tip items.
		/// </summary>
		private void ReleaseKeyTipDisplay() {
			if (this.currentKeyTipElements == null)
				return;

			foreach (KeyTipItem keyTipItem in this.currentKeyTipElements.Values)
				keyTipItem.Hide();

			this.currentKeyTipElements = null;
		}

		/// <summary>
		/// Hides and removes the key tips that don't match the typed text.
		/// </summary>
		/// <param name="typedText">The typed text.</param>
		private void RemoveKeyTipItem(string typedText) {
			if (this.currentKeyTipElements == null)
				return;

			KeyValuePair<string, KeyTipItem>[] keyTipElements = this.currentKeyTipElements.ToArray();
			for (int index = 0; index < keyTipElements.Length; ++index) {
				KeyValuePair<string, KeyTipItem> keyTipElement = keyTipElements[index];

				// If key tip isn't a match, then remove it from the match list
				if (!keyTipElement.Value.IsMatch(typedText)) {
					// Iterates over a snapshot, so entries can be removed from the dictionary
					// during the loop.
					this.currentKeyTipElements.Remove(keyTipElement.Key);
					keyTipElement.Value.Hide();
				}
			}

			// When no badge is left, the field returns to null, the same as ReleaseKeyTipDisplay
			// leaves it.
			if (this.currentKeyTipElements.Count == 0) {
				this.currentKeyTipElements = null;
			}
		}

		private static bool IsF10KeyTipModeShortcut(KeyTipModeShortcuts value) => value == KeyTipModeShortcuts.F10;

		private static bool IsAllowedKeyTipModeShortcut(KeyTipModeShortcuts value) => AllowedKeyTipModeShortcuts.HasFlag(value);

		/// <summary>
		/// Any existing entry for the source, plus any dead one, is removed first, so a repeated
		/// true never stores it twice.
		/// </summary>
		private static void IsActiveRootKeyTipScopePropertyChangedHandler(AvaloniaObject source, AvaloniaPropertyChangedEventArgs e) {
			KeyTipService service = Current;

			for (int index = service.loadedRoot.Count - 1; index >= 0; index--) {
				if (!service.loadedRoot[index].TryGetTarget(out InputElement? element) || element == source)
					service.loadedRoot.RemoveAt(index);
			}

			if (true.Equals(e.NewValue) && source is InputElement inputElement)
				service.loadedRoot.Add(new WeakReference<InputElement>(inputElement));

			// Input handlers follow the set of top levels that hold active roots.
			service.UpdateTopLevels();
		}

		private static void RootKeyTipScopePropertyChangedHandler(AvaloniaObject source, AvaloniaPropertyChangedEventArgs e) {
			if (source is Control control) UpdateIsActiveRootKeyTipScope(control);
		}

		/// <summary>
		/// Removes the top-most key tip scope and displays the key tips of the scope below it, or exits key tip mode if none remains.
		/// </summary>
		private void PopKeyTipScope() {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			this.typedKeyTipText = string.Empty;
			this.ReleaseKeyTipDisplay();

			// The root scope is never popped here. Escape at the root level, or with a single
			// scope, ends the whole mode.
			if (this.loadedKeyTipScopes.Count > 1) {
				// ReleaseKeyTipScope runs the scope's pop actions, or restores the focus captured
				// when the scope was created.
				this.loadedKeyTipScopes.Pop().ReleaseKeyTipScope();

				if (this.loadedKeyTipScopes.Any()) {
					// Displayed asynchronously so that pop actions, such as closing a popup, can
					// settle before the scope below is walked.
					this.RequestShowKeyTips(this.loadedKeyTipScopes.Peek(), true);
					return;
				}
			}

			this.ReleaseKeyTipMode(true);
		}

		private void Control_KeyDown(object? sender, KeyEventArgs e) {
			// Nothing starts while no root scope is active on any top level.
			if (!IsRootKeyTipScopeLoaded) return;

			if (e.Handled || this.KeyTipModeState != KeyTipModeState.Stopped)
				return;

			KeyTipModeShortcuts shortcut = GetKeyTipModeShortcut(e);
			if (shortcut == KeyTipModeShortcuts.None)
				return;

			// The shortcut is marked handled even inside a popup, so Alt is consumed there, but
			// the mode is not started from a popup.
			Control? keyTipBaseElement = GetKeyTipBaseElementOrAlternateContainer(e.Source as Control, out bool isInPopup);
			if (keyTipBaseElement == null || !IsAllowedKeyTipModeShortcut(shortcut))
				return;

			e.Handled = true;
			if (isInPopup)
				return;

			this.EnterKeyTipMode(keyTipBaseElement, shortcut, true, true);
		}

		/// <summary>
		/// Invokes the specified key tip item.
		/// </summary>
		/// <param name="keyTipItem">The key tip item to invoke.</param>
		/// <returns><b>true</b> if a new key tip scope was opened; otherwise, <b>false</b>.</returns>
		private bool InvokeKeyTip(KeyTipItem keyTipItem) {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			// A disabled target only flashes its badge. The mode stays at the current level.
			if (!keyTipItem.KeyTipObject.IsEffectivelyEnabled) {
				keyTipItem.KeyTip?.ShowAlertFeedback();
				return false;
			}

			KeyTipInvokedEventArgs args = new KeyTipInvokedEventArgs();
			keyTipItem.KeyTipObject.RaiseEvent(args);

			// A KeyTipInvoked handler may itself end or restart key tip mode. Anything other than
			// Active means the work is finished.
			if (this.KeyTipModeState != KeyTipModeState.Active)
				return false;

			// A command that opens a nested group supplies TargetScope. The owner check stops the
			// same owner from being pushed twice.
			if (args.TargetScope != null && !this.HasKeyTipScopeThatContainsObject(keyTipItem.KeyTipObject)) {
				KeyTipScopeItem keyTipScopeItem = new KeyTipScopeItem(keyTipItem.KeyTipObject);
				keyTipScopeItem.AddKeyTipScopeElement(args.TargetScope, args.PopScopeAction);
				this.PushKeyTipScope(keyTipScopeItem, true);
				return true;
			}

			// This is a leaf command, so the mode ends. Unless the handler asked for focus restore
			// or handled the event, focus moves to the invoked element.
			this.ReleaseKeyTipMode(args.CanRestoreFocus);

			if (!args.Handled && !args.CanRestoreFocus && !keyTipItem.KeyTipObject.IsKeyboardFocusWithin)
				keyTipItem.KeyTipObject.Focus();

			return false;
		}

		private void ShowAlertFeedback() {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			if (this.currentKeyTipElements != null) {
				foreach (KeyTipItem keyTipElement in this.currentKeyTipElements.Values) {
					keyTipElement.KeyTip?.ShowAlertFeedback();
				}
			}
		}

		private void UpdateTypedText(string typedText) {
			using (IDisposable logScope = logger?.BeginScope() ?? null!) {
				this.RemoveKeyTipItem(typedText);
			}

			this.typedKeyTipText = typedText;
		}

		private void Control_KeyDownPreview(object? sender, KeyEventArgs e) {
			if (this.KeyTipModeState == KeyTipModeState.Stopped)
				return;

			Key key = e.Key;
			// While Alt is held, letters and digits arrive here instead of as text input. They are
			// turned into text so the badges still match.
			if (e.KeyModifiers.HasFlag(KeyModifiers.Alt)) {
				switch (key) {
					case Key.Space:
					case Key.Escape:
					case Key.NumPad0:
					case Key.NumPad1:
					case Key.NumPad2:
					case Key.NumPad3:
					case Key.NumPad4:
					case Key.NumPad5:
					case Key.NumPad6:
					case Key.NumPad7:
					case Key.NumPad8:
					case Key.NumPad9:
					case Key.NumLock:
					case Key.LeftShift:
					case Key.RightShift:
						this.ReleaseKeyTipMode(true);
						break;

					case Key.Tab:
					case Key.Left:
					case Key.Up:
					case Key.Right:
					case Key.Down:
						this.ReleaseKeyTipMode(false);
						break;

					case Key.Enter:
						e.Handled = true;
						this.ReleaseKeyTipMode(true);
						break;

					default:
						// This relies on Key.D0..D9 being followed by Key.A..Z in the enum. Digits
						// map to "0"-"9", and letters map to their names, "A"-"Z".
						if (key >= Key.D0 && key <= Key.Z) {
							string text = (key <= Key.D9) ? ((char)('0' + (key - Key.D0))).ToString() : key.ToString();
							KeyTipModeShortcuts shortcut = this.currentKeyTipModeShortcut;
							this.Control_TextInput(sender, new TextInputEventArgs { Text = text });

							// Ignore the key up of the shortcut key that is still held down
							if (this.KeyTipModeState == KeyTipModeState.Active)
								this.previousKeyTipModeShortcut = shortcut;
						}
						break;
				}

				return;
			}

			switch (key) {
				case Key.Tab:
					this.ReleaseKeyTipMode(false);
					break;

				case Key.Left:
				case Key.Up:
				case Key.Right:
				case Key.Down:
					// An arrow key takes focus from outside into the ribbon (its backstage closed), at
					// its selected tab, from where the next arrow keys move through the ribbon.
					var ribbon = this.loadedKeyTipScopes.LastOrDefault()?.ChildObjects.OfType<Ribbon>().FirstOrDefault();
					this.ReleaseKeyTipMode(false);
					if (ribbon is { IsBackstageOpen: false, IsKeyboardFocusWithin: false }) {
						ribbon.FocusTabHeader(true);
						e.Handled = true;
					}
					break;

				case Key.Enter:
				case Key.Space:
					// When focus is on an actionable button or menu item, the mode ends without
					// handling the key, so Enter or Space still activates it.
					if (BarsFocusManager.IsFocusedOnActionableButtonOrMenuItem(sender as IInputRoot)) {
						this.ReleaseKeyTipMode(false);
					} else {
						e.Handled = true;
						this.ReleaseKeyTipMode(true);
					}
					break;

				// Escape goes back one scope level instead of always leaving the mode.
				case Key.Escape:
					this.PopKeyTipScope();
					break;
			}
		}

		private void Control_KeyUp(object? source, KeyEventArgs e) {
			if (this.KeyTipModeState == KeyTipModeState.Stopped)
				return;

			KeyTipModeShortcuts shortcut = GetKeyTipModeShortcut(e);

			// Releasing the same key that started Pending turns on the badges. The key up is
			// consumed so it does not reach menus.
			if (this.KeyTipModeState == KeyTipModeState.Pending && this.currentKeyTipModeShortcut == shortcut) {
				KeyTipScopeItem? keyTipScopeItem = this.loadedKeyTipScopes.Any() ? this.loadedKeyTipScopes.Peek() : null;
				if (keyTipScopeItem == null) {
					this.ReleaseKeyTipMode(true);
					return;
				}

				e.Handled = true;
				this.EnterKeyTipMode(keyTipScopeItem.ScopeOwnerObject, this.currentKeyTipModeShortcut, false, true);
				return;
			}

			if (shortcut == KeyTipModeShortcuts.None)
				return;

			e.Handled = true;
			// Pressing the shortcut again while Active ends the mode, unless this key up was
			// marked to be skipped once.
			if (this.previousKeyTipModeShortcut != shortcut)
				this.ReleaseKeyTipMode(true);
			else
				this.previousKeyTipModeShortcut = KeyTipModeShortcuts.None;
		}

		private void Control_PointerPressed(object? sender, PointerPressedEventArgs e) {
			if (this.KeyTipModeState != KeyTipModeState.Stopped) {
				this.ReleaseKeyTipMode(false);
			}
		}

		/// <summary>
		/// Before the badges appear, scrolling cancels the pending Alt. While they are shown,
		/// scrolling is swallowed so the badges stay aligned.
		/// </summary>
		private void Control_PointerWheelChanged(object? sender, PointerWheelEventArgs e) {
			switch (this.KeyTipModeState) {
				case KeyTipModeState.Pending:
					this.ReleaseKeyTipMode(true);
					break;
				case KeyTipModeState.Active:
					e.Handled = true;
					break;
			}
		}

		private void Control_TextInput(object? sender, TextInputEventArgs e) {
			string? str = e.Text;

			using IDisposable logScope = logger?.BeginScope() ?? null!;

			// Whitespace or empty input never affects key tips. Space is handled in the key down
			// preview instead.
			if (string.IsNullOrEmpty(str) || str.Any(ch => char.IsWhiteSpace(ch)))
				return;

			// Typing while Alt is still held activates the mode synchronously, so the character is
			// matched in this same call.
			if (this.KeyTipModeState == KeyTipModeState.Pending) {
				KeyTipScopeItem? keyTipScopeItem = this.loadedKeyTipScopes.Any() ? this.loadedKeyTipScopes.Peek() : null;
				if (keyTipScopeItem != null)
					this.EnterKeyTipMode(keyTipScopeItem.ScopeOwnerObject, this.currentKeyTipModeShortcut, false, false);
			}

			if (this.KeyTipModeState != KeyTipModeState.Active)
				return;

			e.Handled = true;

			// Typed text accumulates across keystrokes and is compared in upper case. For example,
			// after "B" has been typed, "1" gives "B1".
			string newTypedText = (this.typedKeyTipText + str).ToUpperInvariant();
			IList<KeyTipItem>? matchingKeyTipItems = this.GetMatchingKeyTips(newTypedText);
			if (matchingKeyTipItems is not null && matchingKeyTipItems.Any()) {
				// Only the first match is checked for an exact key. Any other matches stay
				// displayed, and the typed text is narrowed.
				KeyTipItem matchingKeyTipItem = matchingKeyTipItems.First();
				if (matchingKeyTipItem.KeyTipKey == newTypedText)
					this.InvokeKeyTip(matchingKeyTipItem);
				else
					this.UpdateTypedText(newTypedText);

				return;
			}

			// When nothing in the current scope matches, the text is tried against the badges of
			// nested groups, so a command inside a group can be reached directly.
			bool? result = this.FindNestedKeyTip(newTypedText, out KeyTipItem? parentKeyTipItem, out KeyTipItem? nestedKeyTipItem);
			if (!result.HasValue) {
				// A nested key tip starts with the text, which is kept for the next keystroke.
				this.typedKeyTipText = newTypedText;
				return;
			}

			if (!result.Value) {
				this.ShowAlertFeedback();
				return;
			}

			if (parentKeyTipItem == null || nestedKeyTipItem == null)
				return;

			// The parent is invoked first to open its scope. The nested item is invoked on the
			// dispatcher afterwards, so the new scope is in place before that.
			if (this.InvokeKeyTip(parentKeyTipItem)) {
				Dispatcher.UIThread.InvokeAsync(
					() => this.InvokeKeyTip(nestedKeyTipItem)
				);
			}
		}

		/// <summary>
		/// Pushes the specified key tip scope, removing any existing scope with the same owner (and those above it) first.
		/// </summary>
		/// <param name="item">The key tip scope item.</param>
		/// <param name="displayAsync">Whether the key tips are displayed asynchronously.</param>
		private void PushKeyTipScope(KeyTipScopeItem item, bool displayAsync) {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			this.typedKeyTipText = string.Empty;
			this.ReleaseKeyTipDisplay();

			// Pops down to and including the existing scope with this owner. Re-entering an owner
			// drops every level above it instead of stacking a duplicate.
			while (this.HasKeyTipScopeThatContainsObject(item.ScopeOwnerObject)) {
				if (this.loadedKeyTipScopes.Pop().ScopeOwnerObject == item.ScopeOwnerObject)
					break;
			}

			this.loadedKeyTipScopes.Push(item);

			// While Pending, the scope is stored but not displayed until the shortcut key is
			// released.
			if (this.KeyTipModeState == KeyTipModeState.Active)
				this.RequestShowKeyTips(item, displayAsync);
		}

		private void RequestShowKeyTips(KeyTipScopeItem item, bool displayAsync) {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			if (displayAsync)
				Dispatcher.UIThread.InvokeAsync(() => this.ShowKeyTips(item));
			else
				this.ShowKeyTips(item);
		}

		/// <summary>
		/// Builds and displays the key tips of the specified scope if it is the top-most scope.
		/// </summary>
		/// <param name="item">The key tip scope item.</param>
		private void ShowKeyTips(KeyTipScopeItem item) {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			// A delayed display can arrive after the mode ended or after another scope was pushed.
			// Only the current top scope is drawn.
			if (this.KeyTipModeState != KeyTipModeState.Active)
				return;

			if (this.loadedKeyTipScopes.Count <= 0 || this.loadedKeyTipScopes.Peek() != item)
				return;

			List<InputElement> keyTipElements = new List<InputElement>();
			foreach (InputElement child in item.ChildObjects)
				GetUIElementChildrenRecursive(child, keyTipElements);

			this.currentKeyTipElements = KeyTipItem.BuildKeyTips(keyTipElements);
			if (this.currentKeyTipElements.Any()) {
				foreach (KeyTipItem keyTipItem in this.currentKeyTipElements.Values)
					keyTipItem.Show();
			}
		}

		/// <summary>
		/// Enters key tip mode for the specified root element.
		/// </summary>
		/// <param name="rootElement">The root element, generally a top level.</param>
		/// <param name="shortcut">The shortcut that was used.</param>
		/// <param name="isShortcutKeyDown">Whether this is called when the shortcut key is pressed down.</param>
		/// <param name="displayAsync">Whether the key tips are displayed asynchronously.</param>
		private void EnterKeyTipMode(Visual rootElement, KeyTipModeShortcuts shortcut, bool isShortcutKeyDown, bool displayAsync) {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			// With F10 the mode goes straight to Active, since the current shortcut stays None.
			// F10 is kept as the previous shortcut so that its own key up is ignored. With Alt the
			// mode stays Pending until that Alt key is released.
			if (isShortcutKeyDown) {
				bool isF10 = IsF10KeyTipModeShortcut(shortcut);
				this.currentKeyTipModeShortcut = isF10 ? KeyTipModeShortcuts.None : shortcut;
				this.previousKeyTipModeShortcut = isF10 ? shortcut : KeyTipModeShortcuts.None;
			} else {
				this.currentKeyTipModeShortcut = KeyTipModeShortcuts.None;
				this.previousKeyTipModeShortcut = KeyTipModeShortcuts.None;
			}

			KeyTipScopeItem keyTipScopeItem = new KeyTipScopeItem(rootElement);

			// The scopes are only built once the mode turns Active. In the Pending state a single
			// empty scope item is pushed, so that its owner can be reused later.
			if (this.currentKeyTipModeShortcut == KeyTipModeShortcuts.None) {
				RibbonApplicationButton? applicationButton = null;

				// Look for a ribbon with an open backstage
				for (int index = 0; index < this.loadedRoot.Count; index++) {
					if (!this.loadedRoot[index].TryGetTarget(out InputElement? element)) {
						this.loadedRoot.RemoveAt(index--);
						continue;
					}

					if (TopLevel.GetTopLevel(element) != rootElement)
						continue;

					if (element is Ribbon ribbon && ribbon.IsBackstageOpen) {
						applicationButton = ribbon.ApplicationButton;
						if (applicationButton != null) {
							// An open backstage takes over the whole root. The ribbon is the only
							// child and other roots are not added.
							keyTipScopeItem.AddKeyTipScopeElement(ribbon, null);
							break;
						}
					}
				}

				if (applicationButton == null) {
					for (int index = 0; index < this.loadedRoot.Count; index++) {
						if (!this.loadedRoot[index].TryGetTarget(out InputElement? element))
							continue;

						if (!element.IsVisible || TopLevel.GetTopLevel(element) != rootElement)
							continue;

						// Each root may redirect its scope through the invoked event, for example
						// to a content host. Without a redirect the root element itself is used.
						KeyTipInvokedEventArgs args = new KeyTipInvokedEventArgs();
						element.RaiseEvent(args);
						keyTipScopeItem.AddKeyTipScopeElement(args.TargetScope ?? element, args.PopScopeAction);
					}
				}

				// No visible root on this top level means there is nothing to show, so the mode
				// ends instead of staying Active with no badges.
				if (!keyTipScopeItem.ChildObjects.Any()) {
					this.ReleaseKeyTipMode(true);
					return;
				}

				// The ribbon scope is pushed first and the application button scope is pushed
				// above it. Escape from the backstage badges then returns to the ribbon badges
				// instead of ending the mode.
				if (applicationButton != null) {
					this.PushKeyTipScope(keyTipScopeItem, displayAsync);

					keyTipScopeItem = new KeyTipScopeItem(applicationButton);
					KeyTipInvokedEventArgs args = new KeyTipInvokedEventArgs();
					applicationButton.RaiseEvent(args);
					if (args.TargetScope != null)
						keyTipScopeItem.AddKeyTipScopeElement(args.TargetScope, args.PopScopeAction);
				}
			}

			this.PushKeyTipScope(keyTipScopeItem, displayAsync);
			// Only Window top levels are watched. Popups and other top levels get no move, resize
			// or deactivate handling here.
			this.HookMainWindowEvents(TopLevel.GetTopLevel(rootElement) as Window);
		}

		/// <summary>
		/// Gets the current key tip mode state.
		/// </summary>
		private KeyTipModeState KeyTipModeState {
			// The state is derived, not stored. A pending shortcut wins over loaded scopes, and
			// with neither the mode is Stopped. Code that clears these fields changes the state at
			// once.
			get {
				if (this.currentKeyTipModeShortcut != KeyTipModeShortcuts.None)
					return KeyTipModeState.Pending;

				if (this.loadedKeyTipScopes.Any())
					return KeyTipModeState.Active;

				return KeyTipModeState.Stopped;
			}
		}

		private void ReleaseKeyTipMode(bool requestFocus) {
			using IDisposable logScope = logger?.BeginScope() ?? null!;

			// Both values are read before anything is cleared, because clearing the shortcut and
			// the scopes turns the derived state to Stopped. LastOrDefault on a Stack enumerates
			// from the top down, so this yields the bottom (root) scope.
			KeyTipModeState keyTipModeState = this.KeyTipModeState;
			KeyTipScopeItem? keyTipScopeItem = this.loadedKeyTipScopes.LastOrDefault();

			// Unhooking first means a Deactivated event raised during the cleanup cannot re-enter
			// this method.
			this.HookMainWindowEvents(null);
			this.currentKeyTipModeShortcut = KeyTipModeShortcuts.None;
			this.previousKeyTipModeShortcut = KeyTipModeShortcuts.None;
			this.typedKeyTipText = string.Empty;
			this.ReleaseKeyTipDisplay();
			this.loadedKeyTipScopes.Clear();

			// Focus goes back to the main focus scope only when badges were actually shown and
			// focus had moved into a root child outside that scope. Pending Alt presses leave
			// focus alone.
			if (requestFocus && keyTipModeState == KeyTipModeState.Active) {
				if (keyTipScopeItem != null && keyTipScopeItem.HasFocusOutsideMainFocusScope)
					BarsFocusManager.RestoreFocusToMainFocusScope();
			}
		}

		internal static bool TryCoerceKeyTipTextPropertyValue(AvaloniaObject obj, string? value, bool verifySupport, [NotNullWhen(true)] out string? coercedValue) {
			// Text is generated from the label only when the value is empty, and only for types
			// that opt in through ISupportsCoerceKeyTipText unless verification is skipped.
			if (!verifySupport || obj is ISupportsCoerceKeyTipText) {
				if (string.IsNullOrEmpty(value)) {
					string? keyTipText = BarControlService.KeyTipTextGenerator.FromLabel(BarControlService.GetLabel(obj)!);
					if (!string.IsNullOrEmpty(keyTipText)) {
						coercedValue = keyTipText;
						return true;
					}
				}
			}

			coercedValue = null;
			return false;
		}

		/// <summary>
		/// Looks for a key tip within the nested key tip scopes of the current scope's key tips.
		/// </summary>
		/// <returns>
		/// True if a nested key tip exactly matches the typed text.
		/// Null if a nested key tip starts with the typed text.
		/// False if no nested key tip matches.
		/// </returns>
		private bool? FindNestedKeyTip(string newTypedText, [NotNullWhen(true)] out KeyTipItem? parentKeyTipItem, [NotNullWhen(true)] out KeyTipItem? matchingKeyTipItem) {
			parentKeyTipItem = null;
			matchingKeyTipItem = null;

			if (this.loadedKeyTipScopes.Any()) {
				KeyTipScopeItem? keyTipScope = this.loadedKeyTipScopes.Peek();
				if (keyTipScope != null) {
					List<InputElement> keyTipElements = new List<InputElement>();

					foreach (var item in keyTipScope.ChildObjects)
						GetUIElementChildrenRecursive(item, keyTipElements);

					if (keyTipElements.Any()) {
						foreach (KeyTipItem keyTipItem in KeyTipItem.BuildKeyTips(keyTipElements).Values) {
							if (keyTipItem.KeyTipObject is not IHasNestedKeyTipElements hasNestedKeyTipElements) continue;

							InputElement? secondaryScope = hasNestedKeyTipElements.GetNestedKeyTipScope();

							if (secondaryScope is not null) {
								List<InputElement> nestedKeyTipElements = new List<InputElement>();
								GetUIElementChildrenRecursive(secondaryScope, nestedKeyTipElements);

								if (nestedKeyTipElements.Any()) {
									foreach (KeyTipItem nestedKeyTipItem in KeyTipItem.BuildKeyTips(nestedKeyTipElements).Values) {
										// The first nested item that matches wins. A prefix match
										// returns null, so the caller neither invokes nor alerts.
										if (nestedKeyTipItem.IsMatch(newTypedText)) {
											// Set to return values via out params
											parentKeyTipItem = keyTipItem;
											matchingKeyTipItem = nestedKeyTipItem;

											return nestedKeyTipItem.KeyTipKey == newTypedText
												? true
												: null;
										}
									}
								}
							}
						}
					}
				}
			}

			// False is returned both when nothing matches and when no scope is loaded. The caller
			// then shows alert feedback.
			return false;
		}

		internal void UpdateAttachedInputEvents(Control control, bool attach) {
			if (attach) {
				// The key down start handler bubbles so it runs after controls get a chance to
				// handle the key. All other handlers tunnel so key tips see input before the
				// focused control.
				control.AddHandler(InputElement.KeyDownEvent, this.Control_KeyDown, RoutingStrategies.Bubble, false);
				control.AddHandler(InputElement.KeyDownEvent, this.Control_KeyDownPreview, RoutingStrategies.Tunnel, false);
				control.AddHandler(InputElement.KeyUpEvent, this.Control_KeyUp, RoutingStrategies.Tunnel, false);
				control.AddHandler(InputElement.PointerPressedEvent, this.Control_PointerPressed, RoutingStrategies.Tunnel, false);
				control.AddHandler(InputElement.PointerWheelChangedEvent, this.Control_PointerWheelChanged, RoutingStrategies.Tunnel, false);
				control.AddHandler(InputElement.TextInputEvent, this.Control_TextInput, RoutingStrategies.Tunnel, false);
			} else {
				control.RemoveHandler(InputElement.KeyDownEvent, this.Control_KeyDown);
				control.RemoveHandler(InputElement.KeyDownEvent, this.Control_KeyDownPreview);
				control.RemoveHandler(InputElement.KeyUpEvent, this.Control_KeyUp);
				control.RemoveHandler(InputElement.PointerPressedEvent, this.Control_PointerPressed);
				control.RemoveHandler(InputElement.PointerWheelChangedEvent, this.Control_PointerWheelChanged);
				control.RemoveHandler(InputElement.TextInputEvent, this.Control_TextInput);
			}
		}

		/// <summary>
		/// Attaches input events to the top levels of the active root key tip scopes and detaches them from other top levels.
		/// </summary>
		private void UpdateTopLevels() {
			HashSet<TopLevel> topLevels = new HashSet<TopLevel>();

			for (int index = this.loadedRoot.Count - 1; index >= 0; index--) {
				if (!this.loadedRoot[index].TryGetTarget(out InputElement? element)) {
					this.loadedRoot.RemoveAt(index);
					continue;
				}

				TopLevel? topLevel = TopLevel.GetTopLevel(element);
				if (topLevel != null)
					topLevels.Add(topLevel);
			}

			// Top levels no longer hosting a root lose their handlers. Ones already attached are
			// taken out of the new set, so they are not attached twice.
			for (int index = this.loadedTopLevels.Count - 1; index >= 0; index--) {
				if (!this.loadedTopLevels[index].TryGetTarget(out TopLevel? topLevel)) {
					this.loadedTopLevels.RemoveAt(index);
				} else if (topLevels.Contains(topLevel)) {
					// Already attached
					topLevels.Remove(topLevel);
				} else {
					this.loadedTopLevels.RemoveAt(index);
					this.UpdateAttachedInputEvents(topLevel, false);
				}
			}

			foreach (TopLevel topLevel in topLevels) {
				this.loadedTopLevels.Add(new WeakReference<TopLevel>(topLevel));
				this.UpdateAttachedInputEvents(topLevel, true);
			}
		}

		/// <summary>
		/// A root scope counts only while it is attached to the visual tree.
		/// </summary>
		internal static void UpdateIsActiveRootKeyTipScope(Control control) => SetIsActiveRootKeyTipScope(control, GetIsRootKeyTipScope(control) && control.IsAttachedToVisualTree());

		internal static bool ValidateKeyTipTextPropertyValue(string value) {
			if (string.IsNullOrEmpty(value))
				return true;

			// Valid text has at most three letters or digits, for example "FN" or "H2". Empty text
			// is valid and means no key tip.
			if (value.Length > 3)
				return false;

			var source = value;
			for (int index = 0; index < source.Length; ++index) {
				if (!char.IsLetterOrDigit(source[index]))
					return false;
			}

			return true;
		}

		#endregion

		#region KeyTip Scope objects

		/// <summary>
		/// One level of the key tip stack: the owner, the elements whose badges show at this level,
		/// and how to undo the level.
		/// </summary>
		private class KeyTipScopeItem {
			private List<InputElement>? childObjects;
			private List<Action>? popScopeActions;

			/// <summary>
			/// Initializes a new instance of the <see cref="KeyTipScopeItem"/> class.
			/// </summary>
			/// <param name="scopeOwnerObject">The <see cref="Visual"/> that owns the scope.</param>
			public KeyTipScopeItem(Visual scopeOwnerObject) {
				if (scopeOwnerObject == null) {
					throw new ArgumentNullException(nameof(scopeOwnerObject));
				}

				this.ScopeOwnerObject = scopeOwnerObject;

				// The focused element is captured at creation, so popping this scope can return
				// focus there.
				this.FocusWithinElement = TopLevel.GetTopLevel(scopeOwnerObject)?.FocusManager?.GetFocusedElement();
			}

			/// <summary>
			/// Adds the specified key tip scope element to the scope.
			/// </summary>
			/// <param name="keyTipSourceElement">The key tip source element.</param>
			/// <param name="popScopeAction">The optional pop scope <see cref="Action"/>.</param>
			public void AddKeyTipScopeElement(InputElement keyTipSourceElement, Action? popScopeAction) {
				if (keyTipSourceElement == null) {
					throw new ArgumentNullException(nameof(keyTipSourceElement));
				}
				if (this.childObjects == null) {
					this.childObjects = new List<InputElement>();
				}

				this.childObjects.Add(keyTipSourceElement);
				if (popScopeAction != null) {
					if (this.popScopeActions == null) {
						this.popScopeActions = new List<Action>();
					}

					this.popScopeActions.Add(popScopeAction);
				}
			}

			/// <summary>
			/// Invokes any pop scope actions, or requests focus on <see cref="FocusWithinElement"/> if there are none.
			/// </summary>
			public void ReleaseKeyTipScope() {
				// Pop actions replace focus restore completely. With any actions present, the
				// captured focus is ignored.
				if (this.popScopeActions is not null && this.popScopeActions.Any()) {
					foreach (Action popScopeAction in this.popScopeActions) {
						popScopeAction.Invoke();
					}
					return;
				}

				this.FocusWithinElement?.Focus();
			}

			/// <summary>
			/// Gets the elements that were added to the scope.
			/// </summary>
			public IEnumerable<InputElement> ChildObjects {
				get {
					if (this.childObjects == null)
						yield break;

					foreach (InputElement childObject in this.childObjects)
						yield return childObject;
				}
			}

			/// <summary>
			/// Gets whether keyboard focus is within a child element outside of the main focus scope.
			/// </summary>
			public bool HasFocusOutsideMainFocusScope {
				get {
					foreach (InputElement childObject in this.ChildObjects) {
						if (childObject.IsKeyboardFocusWithin && !BarsFocusManager.IsInMainFocusScope(childObject))
							return true;

						// Focus in the ribbon's external quick access toolbar counts as being
						// inside the ribbon.
						if (childObject is Ribbon ribbon && ribbon.ExternalQuickAccessToolBarHost?.IsKeyboardFocusWithin == true)
							return true;
					}

					return false;
				}
			}

			/// <summary>
			/// Gets or sets the focus within element.
			/// </summary>
			/// <value>The focus within element.</value>
			public IInputElement? FocusWithinElement {
				get;
				private set;
			}

			/// <summary>
			/// Gets or sets the object that represents the scope owner.
			/// </summary>
			/// <value>The scope owner object.</value>
			public Visual ScopeOwnerObject {
				get;
				private set;
			}

			public override string ToString() {
				return $"{this.GetType().Name}[ScopeOwnerObject='{this.ScopeOwnerObject}']";
			}
		}

		#endregion

		#region KeyTip objects

		/// <summary>
		/// Represents a key tip that is selectable when in key tip mode.
		/// </summary>
		private class KeyTipItem {
			/// <summary>
			/// A KeyTipItem represents one badge. Its adorner and KeyTip exist only between Show
			/// and Hide.
			/// </summary>
			private Control? adornerControl;
			private int childItemIndex;
			private KeyTip? keyTip;
			private string? keyTipText;
			private KeyTipItem? nextKeyTip;

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="KeyTipItem"/> class.
			/// </summary>
			/// <param name="targetElement">
			/// The input element that owns the key tip.
			/// </param>
			/// <param name="keyTipText">
			/// The key tip text.
			/// </param>
			public KeyTipItem(InputElement targetElement, string keyTipText) {
				this.KeyTipObject = targetElement ?? throw new ArgumentNullException(nameof(targetElement));
				this.KeyTipText = keyTipText;
			}

			#endregion

			/// <summary>
			/// Builds the key tip text of an element.
			/// </summary>
			/// <param name="keyTipObject">
			/// The object that owns the key tip.
			/// </param>
			/// <param name="ordinal">
			/// The ordinal of the next generated quick access toolbar key tip.
			/// </param>
			private static string? BuildKeyTipText(InputElement keyTipObject, ref int ordinal) {
				if (BarControlService.GetIsInRibbonQuickAccessToolBar(keyTipObject)) {
					if (keyTipObject is RibbonQuickAccessToolBarCustomizeButton ribbonQuickAccessToolBarCustomizeButton)
						return ribbonQuickAccessToolBarCustomizeButton.KeyTipText;

					if (keyTipObject is RibbonQuickAccessToolBarOverflowButton ribbonQuickAccessToolBarOverflowButton)
						return ribbonQuickAccessToolBarOverflowButton.KeyTipText;

					// A negative ordinal turns off generation for this item.
					if (ordinal < 0)
						return null;

					Ribbon? ribbon = BarControlService.GetRootBarControl(keyTipObject) as Ribbon;
					string? keyTipTextPrefix = ribbon?.QuickAccessToolBar?.KeyTipTextPrefix;

					// Quick access toolbar keys are generated by position, after the prefix. The
					// first 9 are "1" to "9", the next 9 are "01" to "09", and the next 26 are
					// "0A" to "0Z". For example, ordinal 9 becomes 10 - 9 = 1, giving "01", and
					// ordinal 18 gives "0A". Items after the 44th get no key tip.
					if (ordinal < 9)
						return keyTipTextPrefix + (++ordinal).ToString("D");

					if (ordinal < 18)
						return $"{keyTipTextPrefix}0{++ordinal - 9:D}";

					if (ordinal < 44)
						return $"{keyTipTextPrefix}0{(char)('A' + (ordinal++ - 18))}";

					return null;
				}

				string? keyTipText = GetKeyTipText(keyTipObject);
				// User text is trimmed and upper-cased, so it compares directly with the
				// upper-cased typed text.
				if (keyTipText != null) return keyTipText.Trim()?.ToUpperInvariant();

				return null;
			}

			/// <summary>
			/// Gets the adorner control that hosts the key tip.
			/// </summary>
			public Control? AdornerControl {
				get => this.adornerControl;
				private set => this.adornerControl = value;
			}

			/// <summary>
			/// Populates a dictionary of key tip items from the given input elements.
			/// Note that key tip text items are allowed to be duplicated.
			/// </summary>
			/// <param name="keyTipElements">The input elements that own the key tip text.</param>
			public static IDictionary<string, KeyTipItem> BuildKeyTips(IList<InputElement> keyTipElements) {
				Dictionary<string, KeyTipItem> keyTips = new Dictionary<string, KeyTipItem>();

				if (keyTipElements.Count > 0) {
					int ordinal = 0;

					foreach (InputElement keyTipElement in keyTipElements) {
						string? text = KeyTipItem.BuildKeyTipText(keyTipElement, ref ordinal);
						if (!string.IsNullOrEmpty(text)) {
							KeyTipItem? keyTipItem;
							// Duplicate texts are chained behind the first item and numbered from
							// 1. The whole chain is renumbered each time, so two "B" items become
							// "B1" and "B2", while a single "B" stays "B".
							if (keyTips.TryGetValue(text, out keyTipItem)) {
								int childItemIndex = 1;
								keyTipItem.ChildItemIndex = childItemIndex++;
								while (keyTipItem.NextKeyTip != null) {
									var nextKeyTipItem = keyTipItem.NextKeyTip;
									nextKeyTipItem.ChildItemIndex = childItemIndex++;
									keyTipItem = nextKeyTipItem;
								}

								// At most nine items share a text. A tenth and later duplicate
								// gets no key tip.
								if (childItemIndex <= 9) {
									var parentKeyTip = keyTipItem;
									var childKeyTip = new KeyTipItem(keyTipElement, text) {
										ChildItemIndex = childItemIndex
									};

									parentKeyTip.NextKeyTip = childKeyTip;
								}
							} else {
								keyTips[text] = new KeyTipItem(keyTipElement, text);
							}
						}
					}

				}

				// The chains are flattened into a dictionary keyed by the numbered key, which is
				// what matching and display use.
				var _keyTips = new Dictionary<string, KeyTipItem>(keyTips.Count);
				foreach (var keyTip in keyTips.Values) {
					for (var curKeyTip = keyTip; curKeyTip != null; curKeyTip = curKeyTip.NextKeyTip!)
						_keyTips[curKeyTip.KeyTipKey] = curKeyTip;
				}

				return _keyTips;
			}

			/// <summary>
			/// Gets/sets the indexed position of this key tip among other key tips with the same key tip text.
			/// </summary>
			/// <value>A 1-based index position; where 0 indicates an ungrouped key tip.</value>
			public int ChildItemIndex {
				get => this.childItemIndex;
				private set => this.childItemIndex = value;
			}

			/// <summary>
			/// Hides the key tip by removing its adorner control from the adorner layer.
			/// </summary>
			public void Hide() {
				// Hide is safe to call repeatedly. It does nothing once the adorner has been
				// removed.
				if (this.AdornerControl == null || this.KeyTip == null)
					return;

				if (this.AdornerControl.Parent is AdornerLayer adornerLayer)
					adornerLayer.Children.Remove(this.AdornerControl);

				this.AdornerControl.ClearValue(AdornerLayer.AdornedElementProperty);
				this.AdornerControl.ClearValue(AdornerLayer.IsClipEnabledProperty);
				this.AdornerControl = null;
				this.KeyTip = null;
			}

			/// <summary>
			/// Gets the displayed key tip.
			/// </summary>
			public KeyTip? KeyTip {
				get => this.keyTip;
				private set => this.keyTip = value;
			}

			/// <summary>
			/// Gets or sets the key tip text.
			/// </summary>
			public string? KeyTipText {
				get => this.keyTipText;
				set => this.keyTipText = value;
			}

			/// <summary>
			/// Gets the key tip text, including the child item index when it is part of a group of duplicates.
			/// </summary>
			public string KeyTipKey {
				// A ChildItemIndex of 0 adds nothing to the key. Any other value appends one
				// digit, from 1 to 9.
				get => this.KeyTipText + (this.ChildItemIndex > 0 ? this.ChildItemIndex.ToString() : null);
			}

			/// <summary>
			/// Positions the key tip relative to its target element.
			/// </summary>
			/// <param name="args">The <see cref="KeyTipOpeningEventArgs"/> that specifies the placement.</param>
			private void UpdatePosition(KeyTipOpeningEventArgs args) {
				if (this.KeyTip == null || this.KeyTipObject == null)
					return;

				// Measured with unbounded space to get the badge's natural size before its offset
				// is computed.
				this.KeyTip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
				Size targetSize = this.KeyTipObject.Bounds.Size;
				Size keyTipSize = this.KeyTip.DesiredSize;

				double x;
				switch (args.HorizontalAlignment) {
					case KeyTipHorizontalAlignment.KeyTipRightAtTargetLeft:
						x = -keyTipSize.Width;
						break;
					case KeyTipHorizontalAlignment.KeyTipLeftAtTargetLeft:
						x = 0.0;
						break;
					case KeyTipHorizontalAlignment.KeyTipCenterAtTargetRight:
						x = targetSize.Width - keyTipSize.Width / 2.0;
						break;
					case KeyTipHorizontalAlignment.KeyTipLeftAtTargetCenter:
						x = targetSize.Width / 2.0;
						break;
					case KeyTipHorizontalAlignment.KeyTipLeftAtTargetRight:
						x = targetSize.Width;
						break;
					case KeyTipHorizontalAlignment.KeyTipRightAtTargetCenter:
						x = targetSize.Width / 2.0 - keyTipSize.Width;
						break;
					case KeyTipHorizontalAlignment.KeyTipRightAtTargetRight:
						x = targetSize.Width - keyTipSize.Width;
						break;
					case KeyTipHorizontalAlignment.KeyTipCenterAtTargetLeft:
						x = -keyTipSize.Width / 2.0;
						break;
					default:
						// By default the badge is centred on the target. For example, a 40-wide
						// target and a 16-wide badge give x = 20 - 8 = 12.
						x = targetSize.Width / 2.0 - keyTipSize.Width / 2.0;
						break;
				}

				double y;
				switch (args.VerticalAlignment) {
					case KeyTipVerticalAlignment.KeyTipTopAtTargetBottom:
						y = targetSize.Height;
						break;
					case KeyTipVerticalAlignment.KeyTipBottomAtTargetCenter:
						y = targetSize.Height / 2.0 - keyTipSize.Height;
						break;
					case KeyTipVerticalAlignment.KeyTipTopAtTargetTop:
						y = 0.0;
						break;
					case KeyTipVerticalAlignment.KeyTipBottomAtTargetBottom:
						y = targetSize.Height - keyTipSize.Height;
						break;
					case KeyTipVerticalAlignment.KeyTipTopAtTargetCenter:
						y = targetSize.Height / 2.0;
						break;
					case KeyTipVerticalAlignment.KeyTipCenterAtTargetTop:
						y = -(keyTipSize.Height / 2.0);
						break;
					case KeyTipVerticalAlignment.KeyTipCenterAtTargetBottom:
						y = targetSize.Height - keyTipSize.Height / 2.0;
						break;
					case KeyTipVerticalAlignment.KeyTipBottomAtTargetTop:
						y = -keyTipSize.Height;
						break;
					default:
						y = targetSize.Height / 2.0 - keyTipSize.Height / 2.0;
						break;
				}

				// Offsets are rounded to whole units, so badges land on pixel boundaries.
				TranslateTransform renderTransform = new TranslateTransform(
					Math.Round(x + args.HorizontalOffset, MidpointRounding.AwayFromZero),
					Math.Round(y + args.VerticalOffset, MidpointRounding.AwayFromZero)
				);
				this.KeyTip.RenderTransform = renderTransform;
			}

			/// <summary>
			/// Gets the next <see cref="KeyTipItem"/> that has the same key tip text.
			/// </summary>
			public KeyTipItem? NextKeyTip {
				get => this.nextKeyTip;
				set => this.nextKeyTip = value;
			}

			/// <summary>
			/// Raises the <see cref="KeyTipOpeningEvent"/> and, if the key tip is visible, displays it in the adorner layer.
			/// </summary>
			public void Show() {
				KeyTipOpeningEventArgs eventArgs = new KeyTipOpeningEventArgs {
					PlacementTarget = this.KeyTipObject
				};
				this.KeyTipObject.RaiseEvent(eventArgs);
				// A KeyTipOpening handler can hide a badge. The item still stays matchable.
				if (!eventArgs.IsVisible)
					return;

				InputElement placementTarget = eventArgs.PlacementTarget ?? this.KeyTipObject;
				AdornerLayer? adornerLayer = AdornerLayer.GetAdornerLayer(placementTarget);
				if (adornerLayer == null)
					return;

				this.KeyTip = new KeyTip {
					HorizontalAlignment = HorizontalAlignment.Left,
					IsEnabled = this.KeyTipObject.IsEffectivelyEnabled,
					Text = this.KeyTipKey,
					VerticalAlignment = VerticalAlignment.Top
				};

				Canvas adornerCanvas = new Canvas();
				adornerCanvas.Children.Add(this.KeyTip);
				adornerCanvas.SetValue(AdornerLayer.AdornedElementProperty, placementTarget);
				// Clipping is turned off, so badges placed outside the target, such as above or to
				// the left, remain visible.
				adornerCanvas.SetValue(AdornerLayer.IsClipEnabledProperty, false);
				adornerLayer.Children.Add(adornerCanvas);
				this.AdornerControl = adornerCanvas;

				this.UpdatePosition(eventArgs);
			}

			/// <summary>
			/// Determines whether the given string is considered a match on the key tip item as a substring on the beginning.
			/// </summary>
			/// <param name="text">The text.</param>
			public bool IsMatch(string text) {
				// Prefix match, ignoring case. "B" matches both "B1" and "B2", and "" matches
				// every key.
				return this.KeyTipKey.StartsWith(text, StringComparison.InvariantCultureIgnoreCase);
			}

			/// <summary>
			/// Gets/sets the element with the key tip.
			/// </summary>
			/// <value>The <see cref="InputElement"/> object.</value>
			public InputElement KeyTipObject { get; private set; }

			public override string ToString() {
				return $"{this.GetType().Name}[TargetElement='{this.KeyTipObject}']";
			}
		}

		#endregion
	}

	/// <summary>
	/// Specifies the state of key tip mode.
	/// </summary>
	internal enum KeyTipModeState {
		Stopped = 0,
		Pending = 1,
		Active = 2,
	}
}
