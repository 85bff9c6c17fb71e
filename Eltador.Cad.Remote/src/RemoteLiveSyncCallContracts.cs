/*
 * Contracts for the remote proxies: a world handle fetched optionally relative to a base handle,
 * and a call exposing its live viewport.
 */
using System.Threading.Tasks;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.RenderingSync;
using GlmSharp;

namespace Eltador.Cad.Remote
{
    public interface IExportedWorldHandle
    {
        Task<ExportedWorld.ExportedWorld> GetWorldAsync(IExportedWorldHandle? baseWorldHandle);
    }

    public interface ILiveSyncCall
    {
        ILiveViewport LiveViewport { get; }
    }
}
