using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction {
  /// <summary>
  /// Represents a class to modify the data in the world tree.
  /// </summary>
  public interface IWorldTreeModifications {
    /// <summary>
    /// Pass the tessellations already updated by ApplyTessellations so new objects find their
    /// meshes.
    /// </summary>
    ExportedModelDefinition ApplyDelta(ExportedModelDefinition currentRoot, SollavexWorldTreeDelta worldTreeDelta, ExportedTessellations tessellations);

    /// <summary>
    /// Run before ApplyDelta for the same delta.
    /// </summary>
    ExportedTessellations ApplyTessellations(ExportedTessellations currentTessellations, SollavexWorldTreeDelta worldTreeDelta);
  }
}
