using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// A host material that was added or whose content changed, with its full host data.
    /// </summary>
    public record LegacyChangedMaterial(string Name, NativeMaterial NativeMaterial);
}
