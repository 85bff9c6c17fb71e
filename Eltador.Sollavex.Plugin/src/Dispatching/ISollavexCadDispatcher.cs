using System;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Threading;

namespace Eltador.Sollavex.Plugin.Dispatching;

/// <summary>
/// Dispatcher bound to the Sollavex main thread.
/// </summary>
public interface ISollavexCadDispatcher
{
    /// <summary>
    /// Represents the current state of the Cad API.
    /// </summary>
    ICadApiState ApiState { get; }

    /// <summary>
    /// Schedules a <see cref="Action"/> to be executed asynchronously using the main CAD thread (unless
    /// the current / calling thread already is the main thread which then will be used).
    /// </summary>
    /// <param name="document">Document to execute the action on.</param>
    /// <param name="action">Action that should be executed and awaited.</param>
    /// <param name="dispatchSource">Specifies the source of this call</param>
    /// <returns>Task, completes after the invoked method has completed.</returns>
    Task InvokeAsync(ICadDocument? document, Action action, DispatchSource dispatchSource);

    /// <summary>
    /// Schedules a <see cref="Func{T}"/> to be executed asynchronously using the main CAD thread (unless
    /// the current / calling thread already is the main thread which then will be used).
    /// </summary>
    /// <param name="document">Document to execute the action on.</param>
    /// <param name="func">Func that should be executed and awaited.</param>
    /// <param name="dispatchSource">Specifies the source of this call</param>
    /// <typeparam name="T">Type of the value that is returned by the func.</typeparam>
    /// <returns>Task, completes after the invoked method has completed and results the value returned by the func.</returns>
    Task<T> InvokeAsync<T>(ICadDocument? document, Func<T> func, DispatchSource dispatchSource);

    /// <summary>
    /// Schedules a <see cref="Action"/> to be executed asynchronously on the main thread, which will work
    /// with any document as it will be bound to the current "active" / focused document.
    /// </summary>
    /// <param name="action">Action that should be executed and awaited.</param>
    /// <param name="dispatchSource">Specifies the source of this call.</param>
    /// <returns>Task, completes after the invoked method has completed.</returns>
    Task InvokeOnAnyDocumentAsync(Action action, DispatchSource dispatchSource);

    /// <summary>
    /// Schedules a <see cref="Func{T}"/> to be executed asynchronously using the main CAD thread,
    /// which will work with any document as it will be bound to the current "active" / focused document.
    /// </summary>
    /// <param name="func">Func that should be executed and awaited.</param>
    /// <param name="dispatchSource">Specifies the source of this call.</param>
    /// <typeparam name="T">Type of the value that is returned by the func.</typeparam>
    /// <returns>Task, completes after the invoked method has completed and results the value returned by the func.</returns>
    Task<T> InvokeOnAnyDocumentAsync<T>(Func<T> func, DispatchSource dispatchSource);
}
