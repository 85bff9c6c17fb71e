using System;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.Execution;

/// <summary>
/// Adapters around <see cref="Task.WaitAsync(CancellationToken)"/>.
/// </summary>
[Obsolete("Use Task.WaitAsync instead.")]
public static class TaskCancellationShim 
{
	/// <summary>
	/// Adapter that takes a <see cref="Task"/> and a <see cref="CancellationToken"/> and returns a new <see cref="Task"/>
	/// that completes when the original task completes or is canceled when the token is canceled.
	/// </summary>
	/// <typeparam name="TReturn">The return type of the task.</typeparam>
	/// <param name="task">The task to wrap.</param>
	/// <param name="cancellationToken">The <see cref="CancellationToken"/> to use when canceling the task.</param>
	/// <returns>A task that completes with the original task or is canceled when the token is canceled.</returns>
	public static Task<TReturn> Wrap<TReturn>(Task<TReturn> task, CancellationToken cancellationToken)
	{
		// Forwards to WaitAsync. Cancelling the token cancels only the returned task; the wrapped
		// task keeps running.
		return task.WaitAsync(cancellationToken);
	}

	/// <summary>
	/// Adapter that takes a <see cref="Task"/> and a <see cref="CancellationToken"/> and returns a new <see cref="Task"/>
	/// that completes when the original task completes or is canceled when the token is canceled.
	/// </summary>
	/// <param name="task">The task to wrap.</param>
	/// <param name="cancellationToken">The <see cref="CancellationToken"/> to use when canceling the task.</param>
	/// <returns>A task that completes with the original task or is canceled when the token is canceled.</returns>
	public static Task Wrap(Task task, CancellationToken cancellationToken)
	{
		// Same as the generic overload for tasks without a result. When the token is already
		// cancelled, WaitAsync returns a cancelled task immediately.
		return task.WaitAsync(cancellationToken);
	}
}
