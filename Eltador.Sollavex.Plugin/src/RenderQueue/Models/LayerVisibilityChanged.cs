using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Models
{
    /// <summary>
    /// A layer whose visibility changed: the layer before and after the change.
    /// </summary>
    public record LayerVisibilityChanged(Layer OldLayer, Layer NewLayer);
}
