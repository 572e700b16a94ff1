using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using QuaneniaSoftware.UI.Avalonia.Controls.Primitives;
using Avalonia;
using Avalonia.Data;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides an attached service to support a <see cref="Badge"/>.
/// </summary>
public class BadgeService {
	/// <summary>
	/// Keys are held weakly and an adorner lives only as long as its visual, so the lookup keeps
	/// neither alive although each adorner refers to its visual.
	/// </summary>
	private static readonly ConditionalWeakTable<Visual, BadgeAdorner> adornerLookup = new();
	private static readonly object lookupSyncLock = new();

	/// <summary>
	/// Identifies the BadgeService.Badge attached property.
	/// </summary>
	public static readonly AttachedProperty<Badge?> BadgeProperty =
		AvaloniaProperty.RegisterAttached<Visual, Badge?>("Badge", typeof(BadgeService), null, false, BindingMode.OneWay);

	/// <summary>
	/// Identifies the BadgeService.HorizontalAlignment attached property.
	/// </summary>
	public static readonly AttachedProperty<AdornmentHorizontalAlignment> HorizontalAlignmentProperty = 
		AvaloniaProperty.RegisterAttached<Visual, AdornmentHorizontalAlignment>("HorizontalAlignment", typeof(BadgeService), AdornmentHorizontalAlignment.RightOuter, false, BindingMode.OneWay);

	/// <summary>
	/// Identifies the BadgeService.HorizontalOffset attached property.
	/// </summary>
	public static readonly AttachedProperty<double> HorizontalOffsetProperty = 
		AvaloniaProperty.RegisterAttached<Visual, double>("HorizontalOffset", typeof(BadgeService), 0d, false, BindingMode.OneWay);

	/// <summary>
	/// Identifies the BadgeService.VerticalAlignment attached property.
	/// </summary>
	public static readonly AttachedProperty<AdornmentVerticalAlignment> VerticalAlignmentProperty = 
		AvaloniaProperty.RegisterAttached<Visual, AdornmentVerticalAlignment>("VerticalAlignment", typeof(BadgeService), AdornmentVerticalAlignment.TopOuter, false, BindingMode.OneWay);

	/// <summary>
	/// Identifies the BadgeService.VerticalOffset attached property.
	/// </summary>
	public static readonly AttachedProperty<double> VerticalOffsetProperty = 
		AvaloniaProperty.RegisterAttached<Visual, double>("VerticalOffset", typeof(BadgeService), 0d, false, BindingMode.OneWay);

	/// <summary>
	/// Class handlers are registered once for the type, so they run for every Visual that gets one
	/// of these attached properties.
	/// </summary>
	static BadgeService() {
		BadgeProperty.Changed.AddClassHandler<Visual>((c, e) => {
			if (c is Visual visual) {
				var (oldBadge, newBadge) = e.GetOldAndNewValue<Badge?>();
				// Clearing a badge that was never set changes nothing, so it is skipped without
				// taking the lock.
				if (oldBadge is null && newBadge is null)
					return;

				// This is the same lock TryGetAdorner takes, so placement updates never see the
				// lookup halfway through a badge swap.
				lock (lookupSyncLock) {
					// If there is an old badge, discard its adorner
					if ((oldBadge is not null) && adornerLookup.TryGetValue(visual, out var oldAdorner)) {
						adornerLookup.Remove(visual);
						// The adorner is disposed only after its entry leaves the lookup, so
						// TryGetAdorner cannot return an adorner that is already disposed.
						oldAdorner.Dispose();
					}

					// If there is a new badge, create a new adorner
					if (newBadge is not null) {
						var adorner = new BadgeAdorner(newBadge, visual);
						// Any earlier entry for the visual was removed above when an old badge
						// existed.
						adornerLookup.AddOrUpdate(visual, adorner);
					}
				}
			}
		});

		// Each array holds properties of a single value type, so the alignment and offset
		// properties are grouped by type. All of them share UpdateAdorner, which only repositions
		// and never replaces the adorner.
		foreach (var property in new AttachedProperty<AdornmentHorizontalAlignment>[] { HorizontalAlignmentProperty })
			property.Changed.AddClassHandler<Visual>(UpdateAdorner);
		foreach (var property in new AttachedProperty<AdornmentVerticalAlignment>[] { VerticalAlignmentProperty })
			property.Changed.AddClassHandler<Visual>(UpdateAdorner);
		foreach (var property in new AttachedProperty<double>[] { HorizontalOffsetProperty, VerticalOffsetProperty })
			property.Changed.AddClassHandler<Visual>(UpdateAdorner);
	}

	/// <summary>
	/// Updates the adorner when a property has changed.
	/// </summary>
	/// <param name="c">The visual updated.</param>
	/// <param name="e">The event data.</param>
	private static void UpdateAdorner(AvaloniaObject c, AvaloniaPropertyChangedEventArgs e) {
		// Attached properties can be set on any AvaloniaObject, but adorners exist only for
		// visuals.
		if (c is not Visual visual)
			return;
		// Placement changes on a visual without a badge find no adorner and are ignored.
		if (TryGetAdorner(visual, out var adorner))
			adorner.UpdatePosition();
	}

	/// <summary>
	/// Attempts to retrieve an adorner.
	/// </summary>
	/// <param name="visual">The visual whose adorner is requested.</param>
	/// <param name="adorner">The adorner for the visual, if found; otherwise, <see langword="null"/>.</param>
	/// <returns>
	/// <see langword="true"/> if an adorner was found; otherwise, <see langword="false"/>.
	/// </returns>
	private static bool TryGetAdorner(Visual visual, [NotNullWhen(true)] out BadgeAdorner? adorner) {
		// The out value is null whenever the method returns false, matching NotNullWhen(true).
		lock (lookupSyncLock)
			return adornerLookup.TryGetValue(visual, out adorner);
	}

	#region BadgeProperty

	/// <summary>
	/// Gets the badge attached property, which is a helper that defines that a single <see cref="BadgeAdorner"/> is shown.
	/// </summary>
	/// <param name="obj">The object from which to retrieve the property.</param>
	/// <returns>
	/// A <see cref="Badge"/> object, if any; otherwise, <see langword="null"/>.
	/// </returns>
	public static Badge? GetBadge(AvaloniaObject obj) => obj.GetValue(BadgeProperty);

	/// <summary>
	/// Sets the badge attached property, which is a helper that defines that a single BadgeAdorner is shown.
	/// </summary>
	/// <param name="obj">The object to which the property should be written.</param>
	/// <param name="value">
	/// A <see cref="Badge"/> object, or <see langword="null"/> to remove the badge).
	/// </param>
	public static void SetBadge(AvaloniaObject obj, Badge? value) {
		// The badge is marked inactive while the attached value is set, so the change handler
		// builds the adorner for an inactive badge. The flag is restored only after the adorner
		// exists. A null value reads as inactive and skips both toggles.
		var badgeIsActive = value?.IsActive ?? false;
		if (badgeIsActive)
			value!.IsActive = false;

		// Avalonia raises the Changed handler registered in the static constructor synchronously
		// here, so the adorner swap is finished when this call returns.
		obj.SetValue(BadgeProperty, value);

		// Restore internal IsActive
		if (badgeIsActive)
			value!.IsActive = true;
	}

	#endregion

	#region HorizontalAlignmentProperty

	/// <summary>
	/// Gets the HorizontalAlignment attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object from which to retrieve the property.</param>
	/// <returns>
	/// An <see cref="AdornmentHorizontalAlignment"/> enumerated value that indicates the badge horizontal alignment.
	/// </returns>
	public static AdornmentHorizontalAlignment GetHorizontalAlignment(AvaloniaObject obj) => obj.GetValue(HorizontalAlignmentProperty);

	/// <summary>
	/// Sets the HorizontalAlignment attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object to which the property should be written.</param>
	/// <param name="value">
	/// An <see cref="AdornmentHorizontalAlignment"/> enumerated value that indicates the badge horizontal alignment.
	/// </param>
	public static void SetHorizontalAlignment(AvaloniaObject obj, AdornmentHorizontalAlignment value) => obj.SetValue(HorizontalAlignmentProperty, value);

	#endregion

	#region HorizontalOffsetProperty

	/// <summary>
	/// Gets the HorizontalOffset attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object from which to retrieve the property.</param>
	/// <returns>
	/// A Double value that represents the badge's horizontal offset.
	/// </returns>
	public static double GetHorizontalOffset(AvaloniaObject obj) => obj.GetValue(HorizontalOffsetProperty);

	/// <summary>
	/// Sets the HorizontalOffset attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object to which the property should be written.</param>
	/// <param name="value">
	/// A Double value that represents the badge's horizontal offset.
	/// </param>
	public static void SetHorizontalOffset(AvaloniaObject obj, double value) => obj.SetValue(HorizontalOffsetProperty, value);

	#endregion

	#region VerticalAlignmentProperty

	/// <summary>
	/// Gets the VerticalAlignment attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object from which to retrieve the property.</param>
	/// <returns>
	/// An <see cref="AdornmentVerticalAlignment"/> enumerated value that indicates the badge vertical alignment.
	/// </returns>
	public static AdornmentVerticalAlignment GetVerticalAlignment(AvaloniaObject obj) => obj.GetValue(VerticalAlignmentProperty);

	/// <summary>
	/// Sets the VerticalAlignment attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object to which the property should be written.</param>
	/// <param name="value">
	/// An <see cref="AdornmentVerticalAlignment"/> enumerated value that indicates the badge vertical alignment.
	/// </param>
	public static void SetVerticalAlignment(AvaloniaObject obj, AdornmentVerticalAlignment value) => obj.SetValue(VerticalAlignmentProperty, value);

	#endregion

	#region VerticalOffsetProperty

	/// <summary>
	/// Gets the VerticalOffset attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object from which to retrieve the property.</param>
	/// <returns>
	/// A Double value that represents the badge's vertical offset.
	/// </returns>
	public static double GetVerticalOffset(AvaloniaObject obj) => obj.GetValue(VerticalOffsetProperty);

	/// <summary>
	/// Sets the VerticalOffset attached property for a <see cref="Badge"/>.
	/// </summary>
	/// <param name="obj">The object to which the property should be written.</param>
	/// <param name="value">
	/// A Double value that represents the badge's vertical offset.
	/// </param>
	public static void SetVerticalOffset(AvaloniaObject obj, double value) => obj.SetValue(VerticalOffsetProperty, value);

	#endregion

	/* CTOR
	---------------------------------------------------------------------------------------------------- */
	private BadgeService() { }
}
