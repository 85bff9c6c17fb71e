using System.Threading.Tasks;
using Eltador.Cad.RenderingSync;

namespace Eltador.Archicad.Plugin.Rendering
{
    public interface IArchicadRenderingSync : ICadRenderingSync
    {
        /// <summary>
        /// Notify <see cref="ICadRenderingSync.Commands"/> that renderer was started by C# (not by Archicad). This will cause
        /// the listening EltadorArchicadCommands to process commands provides by C# (e.g. DoPause).
        /// </summary>
        /// <returns>Task that can be awaited to know when Archicad completed the action.</returns>
        /// <seealso cref="IRenderingQuality.NotifyRendererStarted"/>
        Task RequestStartRendererAsync();
    }
}
