/*
 * Disposable source raising Elapsed with RefreshEventArgs, with its interval set as a TimeSpan.
 */
using System;

namespace MaterialConversion {
    public interface ITimerSource : IDisposable {
        event EventHandler<RefreshEventArgs> Elapsed;
        void SetInterval(TimeSpan interval);
    }
}
