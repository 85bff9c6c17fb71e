/*
 * Runs actions on a dispatcher, either right away or when the application is idle, and returns
 * awaitable tasks.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Archicad.Plugin
{
    public interface ICadDispatcher
    {
        Task InvokeAsync(Action action);
        Task InvokeOnApplicationIdleAsync(Action action);
        Task<T> InvokeAsync<T>(Func<T> action);
        void VerifyAccess();
    }
}
