using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction {
  /// <summary>
  /// Represents a class to modify the data from assets in the world tree.
  /// </summary>
  public interface IAssetWorldTreeModifications {
    /// <summary>
    /// Applies a delta to asset data; the layer call reports by its return value whether anything
    /// changed.
    /// </summary>
    void Apply(SollavexWorldTreeDelta worldTreeDelta);
    bool ApplyLayerVisibility(LayerVisibilityChanged[] changedLayers);
  }
}
