using System.Collections.Specialized;
using System.Runtime.CompilerServices;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Themes;

/// <summary>
/// Provides theme-wide attached properties that templates and styles read.
/// </summary>
public static class ThemeProperties {

	/// <summary>
	/// Identifies the <c>CopyClassesFrom</c> attached property: an element whose style classes are copied onto the element the property is set on,
	/// and kept in step while it is set.
	/// </summary>
	public static readonly AttachedProperty<StyledElement?> CopyClassesFromProperty
		= AvaloniaProperty.RegisterAttached<StyledElement, StyledElement?>("CopyClassesFrom", typeof(ThemeProperties));

	/// <summary>
	/// Identifies the <c>IsActive</c> attached property: whether an element shows the look of an active window.
	/// </summary>
	public static readonly AttachedProperty<bool> IsActiveProperty
		= AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsActive", typeof(ThemeProperties));

	/// <summary>
	/// Identifies the <c>IsAnimationEnabled</c> attached property: whether an element and its descendants animate. Inherits; <see langword="true"/> by default.
	/// </summary>
	public static readonly AttachedProperty<bool> IsAnimationEnabledProperty
		= AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsAnimationEnabled", typeof(ThemeProperties), defaultValue: true, inherits: true);

	/// <summary>
	/// Identifies the <c>IsOverflowed</c> attached property: whether an element is shown in an overflow area.
	/// </summary>
	public static readonly AttachedProperty<bool> IsOverflowedProperty
		= AvaloniaProperty.RegisterAttached<AvaloniaObject, bool>("IsOverflowed", typeof(ThemeProperties));

	/// <summary>
	/// The subscriptions that keep copied classes in step, per target element.
	/// </summary>
	private static readonly ConditionalWeakTable<StyledElement, ClassCopier> classCopiers = new();

	static ThemeProperties() {
		CopyClassesFromProperty.Changed.AddClassHandler<StyledElement>((target, e) => OnCopyClassesFromChanged(target, e.NewValue as StyledElement));
	}

	/// <summary>Gets the value of the <c>CopyClassesFrom</c> attached property.</summary>
	/// <param name="element">The element.</param>
	/// <returns>The value.</returns>
	public static StyledElement? GetCopyClassesFrom(StyledElement element) => element.GetValue(CopyClassesFromProperty);

	/// <summary>Sets the value of the <c>CopyClassesFrom</c> attached property.</summary>
	/// <param name="element">The element.</param>
	/// <param name="value">The value.</param>
	public static void SetCopyClassesFrom(StyledElement element, StyledElement? value) => element.SetValue(CopyClassesFromProperty, value);

	/// <summary>Gets the value of the <c>IsActive</c> attached property.</summary>
	/// <param name="obj">The object.</param>
	/// <returns>The value.</returns>
	public static bool GetIsActive(AvaloniaObject obj) => obj.GetValue(IsActiveProperty);

	/// <summary>Sets the value of the <c>IsActive</c> attached property.</summary>
	/// <param name="obj">The object.</param>
	/// <param name="value">The value.</param>
	public static void SetIsActive(AvaloniaObject obj, bool value) => obj.SetValue(IsActiveProperty, value);

	/// <summary>Gets the value of the <c>IsAnimationEnabled</c> attached property.</summary>
	/// <param name="obj">The object.</param>
	/// <returns>The value.</returns>
	public static bool GetIsAnimationEnabled(AvaloniaObject obj) => obj.GetValue(IsAnimationEnabledProperty);

	/// <summary>Sets the value of the <c>IsAnimationEnabled</c> attached property.</summary>
	/// <param name="obj">The object.</param>
	/// <param name="value">The value.</param>
	public static void SetIsAnimationEnabled(AvaloniaObject obj, bool value) => obj.SetValue(IsAnimationEnabledProperty, value);

	/// <summary>Gets the value of the <c>IsOverflowed</c> attached property.</summary>
	/// <param name="obj">The object.</param>
	/// <returns>The value.</returns>
	public static bool GetIsOverflowed(AvaloniaObject obj) => obj.GetValue(IsOverflowedProperty);

	/// <summary>Sets the value of the <c>IsOverflowed</c> attached property.</summary>
	/// <param name="obj">The object.</param>
	/// <param name="value">The value.</param>
	public static void SetIsOverflowed(AvaloniaObject obj, bool value) => obj.SetValue(IsOverflowedProperty, value);

	private static void OnCopyClassesFromChanged(StyledElement target, StyledElement? source) {
		if (classCopiers.TryGetValue(target, out var oldCopier)) {
			oldCopier.Detach();
			classCopiers.Remove(target);
		}

		if (source is not null)
			classCopiers.Add(target, new ClassCopier(target, source));
	}

	/// <summary>
	/// Copies the style classes (not pseudo-classes) of a source element onto a target element and follows their changes.
	/// </summary>
	private sealed class ClassCopier {

		private readonly StyledElement target;
		private readonly StyledElement source;
		private readonly List<string> copied = new();

		public ClassCopier(StyledElement target, StyledElement source) {
			this.target = target;
			this.source = source;
			source.Classes.CollectionChanged += this.OnSourceClassesChanged;
			this.Copy();
		}

		public void Detach() {
			this.source.Classes.CollectionChanged -= this.OnSourceClassesChanged;
			this.target.Classes.RemoveAll(this.copied);
			this.copied.Clear();
		}

		private void Copy() {
			this.target.Classes.RemoveAll(this.copied);
			this.copied.Clear();
			foreach (var name in this.source.Classes) {
				if (name.StartsWith(':') || this.target.Classes.Contains(name))
					continue;
				this.copied.Add(name);
			}
			this.target.Classes.AddRange(this.copied);
		}

		private void OnSourceClassesChanged(object? sender, NotifyCollectionChangedEventArgs e) => this.Copy();

	}

}
