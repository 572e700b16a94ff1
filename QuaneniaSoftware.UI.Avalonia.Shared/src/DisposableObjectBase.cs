namespace QuaneniaSoftware;

/// <summary>
/// Provides a base class for objects that implement the standard dispose pattern.
/// </summary>
public abstract class DisposableObjectBase : IDisposable {

	private bool isDisposed;

	/// <summary>
	/// Releases the resources of the object. Only the first call has an effect.
	/// </summary>
	public void Dispose() {
		if (this.isDisposed)
			return;

		this.isDisposed = true;
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Releases the resources of the object.
	/// </summary>
	/// <param name="disposing"><see langword="true"/> when called from <see cref="Dispose()"/>; <see langword="false"/> when called from a finalizer of a derived class.</param>
	protected virtual void Dispose(bool disposing) {
	}

}
