/*
 * Runs actions synchronously through Invoke, asynchronously through InvokeAsync or in the
 * background, reports busy and active state, and offers a separate Reset.
 */
using System;
using System.Threading.Tasks;

namespace MaterialConversion {
    public interface ITaskRunner {
        void Invoke(Action action);
        T Invoke<T>(Func<T> func);

        Task InvokeAsync(Action action);
        Task<T> InvokeAsync<T>(Func<T> func);

        Task RunInBackground(Action action);

        bool IsBusy();
        void Reset();
        bool IsActive { get; }
    }
}
