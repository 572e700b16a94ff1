using System;
using Avalonia;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Supplies the variant size for a target item.
	/// </summary>
	public class SizeVariant : VariantBase, ISizeVariant
	{
		// Fields

		/// <summary>
		/// Identifies the <see cref="Size"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<VariantSize> SizeProperty = AvaloniaProperty.Register<SizeVariant, VariantSize>(
			nameof(Size),
			defaultValue: VariantSize.Small);

		/// <summary>
		/// Identifies the <see cref="TargetKey"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<String> TargetKeyProperty = AvaloniaProperty.Register<SizeVariant, String>(
			nameof(TargetKey));

		// Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SizeVariant"/> class.
		/// </summary>
		public SizeVariant() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SizeVariant"/> class.
		/// </summary>
		/// <param name="targetKey">The target key for the size variant.</param>
		/// <param name="size">The <see cref="VariantSize"/> to be used.</param>
		public SizeVariant(String targetKey, VariantSize size)
			: this() {
			// The styled-property setters are used so the values go through the property system,
			// just as values set from XAML do.
			TargetKey = targetKey;
			Size = size;
		}

		// Properties

		/// <summary>
		/// Gets or sets the variant size.
		/// </summary>
		/// <value>The variant size.</value>
		public VariantSize Size {
			get { return GetValue(SizeProperty); }
			set { SetValue(SizeProperty, value); }
		}

		/// <summary>
		/// Gets or sets the target key.
		/// </summary>
		/// <value>The target key.</value>
		public String TargetKey {
			get { return GetValue(TargetKeyProperty); }
			set { SetValue(TargetKeyProperty, value); }
		}
	}
}
