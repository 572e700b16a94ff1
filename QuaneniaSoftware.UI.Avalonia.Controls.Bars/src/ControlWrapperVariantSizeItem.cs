/*
 * Adapts any layoutable element to the variant-size item contract with one fixed step. Only Small
 * is reported as supported, there is no key, and measuring passes the container's ascent extent
 * while leaving the other dimension unbounded.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;

namespace QuaneniaSoftware.UI.Avalonia.Controls.Bars
{
	/// <summary>
	/// Wraps <see cref="Layoutable"/> so it looks like a <see cref="IVariantSizeItem"/>.
	/// </summary>
	internal class ControlWrapperVariantSizeItem : IVariantSizeItem {
		// Constructors

		public ControlWrapperVariantSizeItem(Layoutable wrappedElement) {
			WrappedElement = wrappedElement ?? throw new System.ArgumentNullException(nameof(wrappedElement));
		}

		// IVariantSizeItem implementation

		int IVariantSizeItem.GetVariantStepCount(VariantSize variantSize) {
			return 1;
		}

		bool IVariantSizeItem.IsVariantSizeSupported(IVariantSizeItemContainer container, VariantSize variantSize) {
			return variantSize == VariantSize.Small;
		}

		string IVariantSizeItem.Key {
			get { return null; }
		}

		Size IVariantSizeItem.MeasureDesiredSize(IVariantSizeItemContainer container, Size availableSize) {
			if (container == null)
				throw new System.ArgumentNullException(nameof(container));

			// Only the ascent from availableSize constrains the element; the other dimension is
			// infinite, so DesiredSize reflects the element's natural length.
			WrappedElement.Measure(container.CreateSize(double.PositiveInfinity, container.GetSizeAscent(availableSize)));
			return WrappedElement.DesiredSize;
		}

		private VariantSize variantSize = VariantSize.Small;
		VariantSize IVariantSizeItem.VariantSize {
			get { return variantSize; }
			set { variantSize = value; }
		}

		/// <summary>
		/// Always 0 and the setter discards values, consistent with the single step reported by
		/// GetVariantStepCount.
		/// </summary>
		int IVariantSizeItem.VariantStepIndex {
			get { return 0; }
			set { }
		}

		// Public Methods

		public static bool IsSupported(Layoutable element) {
			// Null, control groups, multi-row control groups and separators return false and are
			// not wrapped.
			return (element != null) && !(element is RibbonControlGroup || element is Separator || element is RibbonMultiRowControlGroup);
		}

		// Public Properties

		private Layoutable wrappedElement;
		public Layoutable WrappedElement {
			get { return wrappedElement; }
			private set { wrappedElement = value; }
		}
	}
}
