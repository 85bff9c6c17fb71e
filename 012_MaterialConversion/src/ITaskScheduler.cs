using System;
using System.Threading.Tasks;

// ReSharper disable once CheckNamespace
namespace MaterialConversion
{
    /// <summary>
    ///     Schedules work to be executed.
    /// </summary>
    public interface ITaskScheduler
    {
        /// <summary>
        ///     Runs the specified action.
        /// </summary>
        Task RunAsync(Action action);

        /// <summary>
        ///     Runs the specified function and returns its result.
        /// </summary>
        Task<TResult> RunAsync<TResult>(Func<TResult> action);

        /// <summary>
        ///     Executes the specified asynchronous function.
        /// </summary>
        void ExecuteAsync(Func<Task> asyncAction);
    }
}
