namespace QuaneniaSoftware;

/// <summary>
/// Provides a base class for objects that implement the standard dispose pattern.
/// </summary>
public abstract class DisposableObjectBase : IDisposable {

	private int isDisposed;

	/// <summary>
	/// Finalizes the object, releasing unmanaged resources only.
	/// </summary>
	~DisposableObjectBase() {
		this.Dispose(false);
	}

	/// <summary>
	/// Gets whether the object has been disposed.
	/// </summary>
	public bool IsDisposed => Volatile.Read(ref this.isDisposed) != 0;

	/// <summary>
	/// Releases the resources of the object. Only the first call has an effect.
	/// </summary>
	public void Dispose() {
		if (Interlocked.Exchange(ref this.isDisposed, 1) != 0)
			return;

		this.Dispose(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Releases the resources of the object.
	/// </summary>
	/// <param name="disposing"><see langword="true"/> when called from <see cref="Dispose()"/>; <see langword="false"/> when called from the finalizer.</param>
	protected virtual void Dispose(bool disposing) {
	}

}
