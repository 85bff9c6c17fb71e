/*
 * Declares a contract that runs a connection-restart delegate asynchronously and returns its
 * result.
 */
using System;
using System.Threading.Tasks;

namespace Eltador.Cad.Remote
{
    public interface ICadConnectionRestartDispatcher
    {
        Task<T> InvokeAsync<T>(Func<T> restartConnection);
    }
}
