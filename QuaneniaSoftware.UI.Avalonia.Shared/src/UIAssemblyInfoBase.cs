using System.Collections.Concurrent;
using QuaneniaSoftware.Logging;

namespace QuaneniaSoftware;

/// <summary>
/// Provides the base class for the assembly information of a user interface product, including its licence check.
/// </summary>
public abstract class UIAssemblyInfoBase {

	/// <summary>
	/// The products whose unlicensed state has already been reported, so each is reported once per process.
	/// </summary>
	private static readonly ConcurrentDictionary<int, bool> reportedProducts = new();

	private static readonly Logger logger = LoggerFactory.DefaultInstance.CreateLogger<UIAssemblyInfoBase>();

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	protected UIAssemblyInfoBase() {
	}

	/// <summary>
	/// Gets the product identifier.
	/// </summary>
	public abstract int ProductId { get; }

	/// <summary>
	/// Gets the product name, taken from the assembly that defines the derived class.
	/// </summary>
	private string ProductName {
		get {
			var assembly = this.GetType().Assembly;
			return assembly.GetName().Name ?? assembly.FullName ?? this.GetType().FullName!;
		}
	}

	/// <summary>
	/// Validates the licence of the product for the specified instance.
	/// </summary>
	/// <param name="instance">The object (usually a control) that is being created.</param>
	/// <remarks>
	/// No licence exists for the product, so it is always found unlicensed. The first check for each product
	/// reports it through the shared <see cref="Logger"/> as a warning; the instance keeps working.
	/// </remarks>
	public void ValidateLicense(object instance) {
		if (!reportedProducts.TryAdd(this.ProductId, true))
			return;

		logger.LogWarning("{0} (product {1}) is not licensed; first used by {2}.", this.ProductName, this.ProductId, instance?.GetType().FullName ?? "(null)");
	}

}
