/*
 * Holds an already-built world and returns it on request, without loading or building anything.
 */
using Eltador.Cad.ExportedWorld;

namespace Eltador.Cad.Remote;

using System.Threading.Tasks;

public class ExportedWorldHandle : IExportedWorldHandle
{
    public Eltador.Cad.ExportedWorld.ExportedWorld World { get; init; }
    public ExportedWorldSerializer Serializer { get; init; }

    public Task<Eltador.Cad.ExportedWorld.ExportedWorld> GetWorldAsync(IExportedWorldHandle baseWorldHandle)
    {
        // The base handle is ignored, and the stored World comes back as an already-completed
        // task, null if never set.
        return Task.FromResult(World);
    }
}
