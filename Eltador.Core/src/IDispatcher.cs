using System.Threading.Tasks;

namespace Eltador;

/// <summary>
/// Provides access to a message thread.
/// </summary>
public interface IDispatcher
{
    /// <summary>
    /// Places an asynchronous request for execution on a managed message thread.
    /// <para>Post(Action) is a "fire and forget" type of method for posting an operation.
    /// If you need to receive notification of the operation's completion, use InvokeAsync(Action) instead.</para>
    /// </summary>
    /// <param name="action">an Action pointer for the operation.</param>
    void Post(Action action);

    /// <summary>
    /// Places a synchronous request for execution on a managed message thread.
    /// </summary>
    void Invoke(Action action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Places a synchronous request for execution on a managed message thread.
    /// </summary>
    void Invoke(Func<Task> function, CancellationToken cancellationToken = default);

    /// <summary>
    /// Places a synchronous request for execution on a managed message thread.
    /// </summary>
    T Invoke<T>(Func<T> func, CancellationToken cancellationToken = default);

    /// <summary>
    /// Places an asynchronous request for execution on a managed message thread.
    /// </summary>
    Task InvokeAsync(Action action, CancellationToken cancellationToken = default);

    /// <summary>
    /// Places an asynchronous request for execution on a managed message thread.
    /// </summary>
    Task InvokeAsync(Func<Task> function, CancellationToken cancellationToken = default);

    /// <summary>
    /// Determines whether the calling thread is the message thread.
    /// </summary>
    bool CheckAccess();
}
