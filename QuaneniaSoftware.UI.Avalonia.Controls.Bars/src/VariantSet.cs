using System.Collections.Generic;
using Avalonia;
using Avalonia.Metadata;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Provides a collection of size variants.
	/// </summary>
	public class VariantSet : VariantBase, IVariantSet
	{
		// Fields

		/// <summary>
		/// Identifies the <see cref="SizeVariants"/> dependency property.
		/// </summary>
		public static readonly StyledProperty<SizeVariantCollection> SizeVariantsProperty = AvaloniaProperty.Register<VariantSet, SizeVariantCollection>(
			nameof(SizeVariants));

		// Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="VariantSet"/> class.
		/// </summary>
		public VariantSet() {
			// Each instance gets its own collection, because a default value given at registration
			// would be one list shared by every VariantSet.
			SizeVariants = new SizeVariantCollection();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VariantSet"/> class.
		/// </summary>
		/// <param name="variants">The collection of size variants to initialize with.</param>
		public VariantSet(IEnumerable<SizeVariant> variants)
			: this() {
			// A null sequence leaves the set empty instead of throwing. This also covers the
			// params overload when it is called with null.
			if (variants != null) {
				foreach (var variant in variants)
					SizeVariants.Add(variant);
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="VariantSet"/> class.
		/// </summary>
		/// <param name="variants">The collection of size variants to initialize with.</param>
		public VariantSet(params SizeVariant[] variants)
			: this((IEnumerable<SizeVariant>)variants) { }

		// Properties

		IEnumerable<ISizeVariant> IVariantSet.SizeVariants {
			// The interface exposes the current collection. If SizeVariants is set to null, this
			// returns null.
			get { return SizeVariants; }
		}

		/// <summary>
		/// Gets or sets the size variants that are part of the variant set.
		/// </summary>
		/// <value>
		/// The <see cref="SizeVariantCollection"/>.
		/// </value>
		[Content]
		public SizeVariantCollection SizeVariants {
			get { return GetValue(SizeVariantsProperty); }
			set { SetValue(SizeVariantsProperty, value); }
		}
	}
}
