using QuaneniaSoftware.UI.Avalonia.Controls.Automation.Peers;
using Avalonia;
using Avalonia.Automation.Peers;
using Avalonia.Controls;
using System;

namespace QuaneniaSoftware.UI.Avalonia.Controls;

/// <summary>
/// Provides a numeric badge for simple metric presentation.
/// </summary>
public class NumericBadge : Badge
{
	/// <summary>
	/// Identifies the <see cref="Count"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> CountProperty
		= AvaloniaProperty.Register<NumericBadge, int>(nameof(Count), -1);

	/// <summary>
	/// Identifies the <see cref="IsActiveWhenZero"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<bool> IsActiveWhenZeroProperty
		= AvaloniaProperty.Register<NumericBadge, bool>(nameof(IsActiveWhenZero), false);

	/// <summary>
	/// Identifies the <see cref="OverflowCount"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<int> OverflowCountProperty
		= AvaloniaProperty.Register<NumericBadge, int>(nameof(OverflowCount), 99);

	/// <summary>
	/// Identifies the <see cref="OverflowStringFormat"/> dependency property.
	/// </summary>
	public static readonly StyledProperty<string> OverflowStringFormatProperty
		= AvaloniaProperty.Register<NumericBadge, string>(nameof(OverflowStringFormat), "{0}+");

	/// <summary>
	/// Initializes the <see cref="NumericBadge"/> type.
	/// </summary>
	static NumericBadge()
	{
		// Modify global styled properties
		ContentControl.ContentProperty.OverrideMetadata<NumericBadge>(
			new StyledPropertyMetadata<object?>(
				coerce: static (obj, _) =>
				{
					// Overrides any assigned content. For example, Count 150 with OverflowCount 99
					// shows "99+", Count 5 shows "5", and a negative count shows an empty string.
					// An OverflowCount of zero or less disables the cap.
					return (obj is NumericBadge numericBadge)
						? (numericBadge.OverflowCount > 0) && (numericBadge.Count > numericBadge.OverflowCount)
							? string.Format(numericBadge.OverflowStringFormat, numericBadge.OverflowCount)
							: (numericBadge.Count >= 0)
								? numericBadge.Count.ToString()
								: string.Empty
						: _;
				}
			)
		);
		IsActiveProperty.OverrideMetadata<NumericBadge>(
			new StyledPropertyMetadata<bool>(
				coerce: static (obj, _) =>
				{
					// Positive counts are active and negative counts are inactive. A count of zero
					// follows IsActiveWhenZero.
					return (obj is NumericBadge numericBadge)
						? (numericBadge.Count == 0)
							? numericBadge.IsActiveWhenZero
							: (numericBadge.Count > 0)
						: _;
				}
			)
		);

		// Handle count, overflow count and active-when-zero changing to coerce global properties
		CountProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(ContentProperty));
		// Content depends on Count, OverflowCount and the format, so each tracked change re-runs
		// the content coercion.
		OverflowCountProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(ContentProperty));
		// Count feeds both coercions, so it is registered again for IsActive.
		CountProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(IsActiveProperty));
		IsActiveWhenZeroProperty.Changed.AddClassHandler<Badge>((c, e) => c.CoerceValue(IsActiveProperty));
	}

	/// <summary>
	/// Coerces all properties whose values depend on other properties.
	/// </summary>
	protected override void CoerceAllProperties()
	{
		// The base coercions run first, then the two values derived from Count are refreshed.
		base.CoerceAllProperties();
		CoerceValue(ContentProperty);
		CoerceValue(IsActiveProperty);
	}

	/// <summary>
	/// Gets or sets the number to display.
	/// </summary>
	/// <value>The number to display; a negative value indicates no number should appear.</value>
	public int Count
	{
		get => GetValue(CountProperty);
		set => SetValue(CountProperty, value);
	}

	/// <summary>
	/// Gets or sets a value indicating whether the badge is considered active when the count is at zero.
	/// </summary>
	/// <value><see langword="true"/> if the badge is considered active when the count is at zero, otherwise <see langword="false"/>.</value>
	public bool IsActiveWhenZero
	{
		get => GetValue(IsActiveWhenZeroProperty);
		set => SetValue(IsActiveWhenZeroProperty, value);
	}

	/// <summary>
	/// Returns an <see cref="AutomationPeer"/> for use by the automation infrastructure.
	/// </summary>
	/// <returns>An <see cref="NumericBadgeAutomationPeer"/> subclass for this instance.</returns>
	protected override AutomationPeer? OnCreateAutomationPeer()
	{
		return new NumericBadgeAutomationPeer(this);
	}

	/// <summary>
	/// Gets or sets the number to display when there is an overflow.
	/// </summary>
	/// <value>The number to display when <see cref="Count"/> is greater than the overflow value.</value>
	public int OverflowCount
	{
		get => GetValue(OverflowCountProperty);
		set => SetValue(OverflowCountProperty, value);
	}

	/// <summary>
	/// Gets or sets the value to use when formatting the overflow count when <see cref="OverflowCount"/> is greater than zero.
	/// </summary>
	/// <value>The string format used when formatting the overflow count.</value>
	public string OverflowStringFormat
	{
		get => GetValue(OverflowStringFormatProperty);
		set => SetValue(OverflowStringFormatProperty, value);
	}

	/// <summary>
	/// Gets the key referenced by the default style of this type.
	/// </summary>
	protected override Type StyleKeyOverride => typeof(Badge);

	/// <summary>
	/// Returns a string that represents this instance.
	/// </summary>
	/// <returns>The fully qualified type name and <see cref="Count"/> dependency property value.</returns>
	public override string ToString()
	{
		// This can help simplify binding debugging
		return $"{GetType().FullName}[Count='{Count}']";
	}
}
