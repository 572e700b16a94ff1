namespace QuaneniaSoftware.Extensions;

/// <summary>
/// Forwards an event to an instance that is held weakly, so the event source does not keep the instance alive.
/// </summary>
/// <typeparam name="TInstance">The type of the instance that handles the event.</typeparam>
/// <typeparam name="TEventArgs">The type of the event arguments.</typeparam>
public class WeakEventListener<TInstance, TEventArgs> where TInstance : class {

	private readonly WeakReference<TInstance> weakInstance;
	private Action<TInstance, object?, TEventArgs>? onEventAction;
	private Action<WeakEventListener<TInstance, TEventArgs>>? onDetachAction;

	/// <summary>
	/// Initializes a new instance of the class.
	/// </summary>
	/// <param name="instance">The instance that handles the event.</param>
	/// <param name="onEventAction">The action invoked with the instance, the event source and the arguments.</param>
	/// <param name="onDetachAction">The action that unsubscribes this listener from the event source.</param>
	public WeakEventListener(TInstance instance, Action<TInstance, object?, TEventArgs> onEventAction, Action<WeakEventListener<TInstance, TEventArgs>> onDetachAction) {
		ArgumentNullException.ThrowIfNull(instance);
		this.weakInstance = new WeakReference<TInstance>(instance);
		this.onEventAction = onEventAction ?? throw new ArgumentNullException(nameof(onEventAction));
		this.onDetachAction = onDetachAction;
	}

	/// <summary>
	/// Detaches the listener from the event source. Only the first call has an effect.
	/// </summary>
	public void Detach() {
		this.onEventAction = null;
		var detach = Interlocked.Exchange(ref this.onDetachAction, null);
		detach?.Invoke(this);
	}

	/// <summary>
	/// Handles the event: forwards it while the instance is alive, and detaches once it has been collected.
	/// </summary>
	/// <param name="source">The event source.</param>
	/// <param name="eventArgs">The event arguments.</param>
	public void OnEvent(object? source, TEventArgs eventArgs) {
		var action = this.onEventAction;
		if (action is not null && this.weakInstance.TryGetTarget(out var instance))
			action(instance, source, eventArgs);
		else
			this.Detach();
	}

}
