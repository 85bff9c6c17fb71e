using Eltador.Cad.Documents;
using System;
using System.Threading.Tasks;

namespace Eltador.Sollavex.Plugin
{
  /// <summary>
  /// Provides a mechanism to to invoke an Action either synchronously or asynchronously on the thread
  /// that runs the host's UI.
  /// </summary>
  public interface ICadDispatcher
  {
    /// <summary>
    /// Invokes a synchronous Action on the Dispatcher.
    /// </summary>
    /// <param name="action">Action to be invoked on the Dispatcher thread.</param>
    void Invoke(Action action);

    /// <summary>
    /// Invokes a synchronous Func on the Dispatcher, returning the result.
    /// </summary>
    /// <typeparam name="T">Return type of the Func.</typeparam>
    /// <param name="func">Func to be invoked on the Dispatcher thread, returning a value of type T.</param>
    T Invoke<T>(Func<T> func);

    /// <summary>
    /// Invokes a synchronous Action on the Dispatcher. The Dispatcher tries to switch to the document
    /// before executing the Action. If it fails, the Action is not executed. Thus, (most) functions that
    /// access the document are safe to execute within this block.
    /// </summary>
    /// <param name="document">Document to be swtiched to before executing.</param>
    /// <param name="action">Action to be invoked on the Dispatcher thread.</param>
    Task InvokeAsync(ICadDocument document, Action action);

    /// <summary>
    /// Invokes a synchronous Func on the Dispatcher, returning the result. The Dispatcher tries to switch to the
    /// document before executing the Func. If it fails, the Func is not executed. Thus, (most) functions that access
    /// the document are safe to execute within this block.
    /// </summary>
    /// <typeparam name="T">Return type of the Func.</typeparam>
    /// <param name="document">Document to be swtiched to before executing.</param>
    /// <param name="func">Func to be invoked on the Dispatcher thread, returning a value of type T.</param>
    Task<T> InvokeAsync<T>(ICadDocument document, Func<T> func);

    /// <summary>
    /// Invokes a synchronous Action on the Dispatcher thread, but first attempts to switch to any document. If no
    /// document can be acquired, then the action is canceled and never executed. This ensures that no document
    /// can be closed while the action is executed.
    ///
    /// This is intended for functions that don't access the document.
    /// </summary>
    /// <param name="action">Action to be invoked on the Dispatcher thread.</param>
    void InvokeOnAnyDocument(Action action);
    Task InvokeOnAnyDocumentAsync(Action action);

    /// <summary>
    /// Invokes a synchronous Func on the Dispatcher, returning the result. A document is randomly acquired, then the
    /// Func is invoked. This ensures that no document can be closed while the action is executed.
    ///
    /// This is intended for functions that don't access the document.
    /// </summary>
    /// <typeparam name="T">Return type of the Func.</typeparam>
    /// <param name="func">Func to be invoked on the Dispatcher thread, returning a value of type T.</param>
    Task<T> InvokeOnAnyDocumentAsync<T>(Func<T> func);

    /// <summary>
    /// Checks if the current thread is the original thread this object was created on.
    /// </summary>
    bool CheckAccess();

    /// <summary>
    /// If the current thread is not the original thread this object was created on, an InvalidOperationException is
    /// thrown with access violation reason.
    /// </summary>
    void VerifyAccess();

    /// <summary>
    /// Returns true if this dispatcher is shutting down or has been shut down.
    /// </summary>
    bool HasShutdownStarted { get; }
  }
}
