namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using global::Rhino;
  using global::Rhino.Runtime;

  /// <summary>
  /// Gives access to the UI thread, where Rhino document and prompt calls are made.
  /// </summary>
  public interface ICadDispatcher
  {
    /// <summary>
    /// Runs <paramref name="action"/> on the UI thread and returns a task that completes when the work item completes.
    /// </summary>
    /// <param name="action">An Action that represents the work item to execute on the UI thread.</param>
    /// <returns>A task that represents the execution of the work item. When the underlying work item throws an exception, the Task return will rethrow that exception for any code awaiting the returned task.</returns>
    Task InvokeAsync(Action action);

    /// <summary>
    /// Runs <paramref name="action"/> on the UI thread and returns a task that completes when the work item completes.
    /// </summary>
    /// <typeparam name="T">The type of the result of asynchronously executing the working item.</typeparam>
    /// <param name="action">A function to get the result of executing the work item.</param>
    /// <returns>A task that represents the execution of the work item. When the underlying work item throws an exception, the Task return will rethrow that exception for any code awaiting the returned task.</returns>
    Task<T> InvokeAsync<T>(Func<T> action);

    /// <summary>
    /// Calls the CheckAccess method on the Dispatcher associated with this object.
    /// </summary>
    /// <returns>
    /// true if the calling thread has access to the object that the Dispatcher is associated with; otherwise, false.
    /// </returns>
    bool CheckAccess();
  }
}
