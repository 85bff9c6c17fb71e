namespace Eltador
{
    using System;

    /// <summary>
    /// Base class for the dispose pattern: Dispose() calls Dispose(true) once, the finalizer calls
    /// Dispose(false) when Dispose was never called.
    /// </summary>
    public abstract class Disposable : IDisposable
    {
        private int _disposed;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _disposed, 1) != 0)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        ~Disposable()
        {
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
