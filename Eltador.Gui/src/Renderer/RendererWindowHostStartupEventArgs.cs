using System;

namespace Eltador.Gui.Renderer
{
    /// <summary>
    /// Provides data for the renderer window host startup event.<br />
    /// </summary>
    public class RendererWindowHostStartupEventArgs : EventArgs
    {
        #region Public properties

        /// <summary>
        /// True when the renderer window host started; callers check it before using the host.
        /// </summary>
        public bool StartupSucceded { get; }

        #endregion

        #region Construction

        /// <summary>
        /// The flag is fixed here and cannot change afterwards.
        /// </summary>
        public RendererWindowHostStartupEventArgs(bool startupSucceded)
        {
            StartupSucceded = startupSucceded;
        }

        #endregion
    }
}
