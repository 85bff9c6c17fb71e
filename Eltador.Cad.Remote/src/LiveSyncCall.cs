/*
 * Keeps the most recent exported world handle for a live sync call, using one private lock for
 * every read and write so threads see a consistent reference.
 */
using System.Buffers;
using Eltador.Cad.RenderingSync;
using Eltador.Cad.Abstractions;
using Newtonsoft.Json;
using ExportedWorld = Eltador.Cad.ExportedWorld;
using Eltador.Cad.Documents;

namespace Eltador.Cad.Remote
{
  public class LiveSyncCall : ILiveSyncCall
  {
    private readonly object _lock = new object();
    private IExportedWorldHandle _lastWorld;

    public ILiveViewport LiveViewport { get; init; }

    public IExportedWorldHandle GetLastWorld ()
    {
      lock (_lock)
      {
        return _lastWorld;
      }
    }

    public void SetLastWorld (IExportedWorldHandle lastWorld)
    {
      lock (_lock)
      {
        _lastWorld = lastWorld;
      }
    }

    /// <summary>
    /// Cancelling only clears the stored handle; a later GetLastWorld returns null.
    /// </summary>
    public void Cancel ()
    {
      lock (_lock)
      {
        _lastWorld = null;
      }
    }
  }
}
