using System;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Base class for unified memory object release on destructor call.
    /// </summary>
    public abstract class RendererDisposable : IDisposable
    {
        /// <summary>
        /// Standard dispose pattern: user code calls Dispose(true), and the finalizer is then
        /// suppressed.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reached only when Dispose was never called. It passes false to Dispose(bool).
        /// </summary>
        ~RendererDisposable()
        {
            Dispose(false);
        }

        /// <summary>
        /// Overrides release resources here. When disposing is false they are running from the
        /// finalizer and must not touch other managed objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
