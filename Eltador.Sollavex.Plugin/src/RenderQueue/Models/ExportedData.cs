using Eltador.Cad.Views;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// What a render queue has exported so far: camera, sun position and world; each is null
    /// until first exported.
    /// </summary>
    public record ExportedData(Cad.Views.Camera Camera, SunPosition SunPosition, Cad.ExportedWorld.ExportedWorld ExportedWorld);
}
