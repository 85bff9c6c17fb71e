/*
 * Checks whether the CAD API answers within a timeout by racing a no-op call in the API context
 * against a delay.
 */
using Eltador.Cad;
using System;
using System.Threading.Tasks;

namespace Eltador
{
    public class CadApiAccess
    {
        private readonly ICadEnvironment _environment;

        public CadApiAccess(ICadEnvironment environment)
        {
            _environment = environment;
        }

        public async Task<bool> CanAccessCadApiAsync(TimeSpan timeout)
        {
            using var cts = new System.Threading.CancellationTokenSource();
            var apiTask = _environment.ExecuteNopInApiContextAsync();
            var timeoutTask = Task.Delay(timeout, cts.Token);
            var resultingTask = await Task.WhenAny(apiTask, timeoutTask);
            cts.Cancel();
            // True whenever the no-op task finishes first, even if it faulted. On timeout the
            // no-op keeps running and is not cancelled.
            return resultingTask == apiTask;
        }
    }
}
