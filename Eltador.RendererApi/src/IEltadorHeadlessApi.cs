using GlmSharp;
using System.Linq;

namespace Eltador.RendererApi
{
    /// <summary>
    /// Eltador API for operating in HEADLESS mode.
    /// </summary>
    public interface IEltadorHeadlessApi
    {
        /// <summary>
        /// Check if the Eltador renderer in running in headless mode.
        /// </summary>
        /// <remarks>
        /// Must only be invoked after initializing Eltador.
        /// </remarks>
        /// <param name="isEnabled">
        /// Returns <code>true</code> if headless mode is active.
        /// </param>
        EltadorResult IsHeadlessModeEnabled(out bool isEnabled);

        /// <summary>
        /// Initializes capturing into Eltador's internal host memory buffer.
        /// The captured render image can be retrieved from the host memory buffer.
        /// This mode can only be started and run in headless mode.
        /// </summary>
        /// <param name="memory">
        /// Host memory the rendered frame, and additional layers if enabled, are written into.
        /// See <see cref="LayeredHostMemory"/> for how the buffers are managed.
        /// </param>
        /// <param name="onFinished">
        /// Callback invoked when the capture is complete and has been written into output buffer.
        /// Can be null in case notification isn't required.
        /// </param>
        EltadorResult StartHostMemoryScreenshotCapturing(LayeredHostMemory memory, EltadorAPI.EltadorCallbackProc? onFinished = null);
    }
}
