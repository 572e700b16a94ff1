namespace QuaneniaSoftware.Properties.Fundamentals;

/// <summary>
/// Provides information about the assembly.
/// </summary>
public sealed class AssemblyInfo : UIAssemblyInfoBase {

	private static AssemblyInfo? instance;

	private AssemblyInfo() {
	}

	/// <summary>
	/// Gets the single instance of this class.
	/// </summary>
	public static AssemblyInfo Instance => instance ??= new AssemblyInfo();

	/// <summary>
	/// Gets the product identifier.
	/// </summary>
	public sealed override int ProductId => 1025;

}
