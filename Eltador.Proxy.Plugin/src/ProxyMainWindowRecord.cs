/*
 * Supplies the host CAD application's main window handle, fetched from the environment on first
 * read and cached after that.
 */
using Eltador.Cad;
using Eltador.Gui.WindowManagement;
using JetBrains.Annotations;
using System;
using Eltador.Cad.Documents;
using Eltador.Cad.Views;
using ViewportContext = Eltador.Cad.RenderingSync.ViewportContext;

namespace Eltador.Proxy.Plugin
{
    public class ProxyMainWindowRecord : ProcessMainWindowRecord
    {
        private readonly ICadEnvironment _environment;

        private IntPtr _handle;

        public ProxyMainWindowRecord(ICadEnvironment environment, [NotNull]ILogger logger) : base(logger)
        {
            _environment = environment;
        }

        public override IntPtr Handle
        {
            get
            {
                // Zero means not yet fetched, so if the environment returns zero, the lookup is
                // repeated on the next read.
                if (_handle == IntPtr.Zero)
                {
                    RefreshHandle();
                }
                return _handle;
            }
        }

        /// <summary>
        /// Overwrites the cached handle every time it is called, replacing even a non-zero value.
        /// </summary>
        public void RefreshHandle()
        {
            _handle = _environment.GetHostWindowHandle();
        }
    }
}
