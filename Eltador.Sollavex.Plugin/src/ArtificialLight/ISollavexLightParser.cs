using System.Collections.Generic;

using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.ArtificialLight {
  public interface ISollavexLightParser {
    /// <summary>
    /// Translates an enumerable of Sollavex light descriptions to the Eltador world light representation.
    /// </summary>
    /// <param name="lights">Sollavex light descriptions.</param>
    /// <param name="tessellations">Tessellations for which mesh lights should be created.</param>
    /// <returns>An enumerable of Eltador exported model instances.</returns>
    IEnumerable<ExportedModelInstance> CreateLights(IEnumerable<SollavexLightBase> lights, ExportedTessellations tessellations);

    /// <summary>
    /// Decides from the light and the given tessellations whether a mesh light becomes geometry.
    /// </summary>
    bool IsGeometricLight(SollavexMeshLight light, ExportedTessellations tessellations);

    /// <summary>
    /// Builds the emissive material for a mesh light; the light's tessellation is not passed in.
    /// </summary>
    RenderQueueLuminousMaterial CreateLuminousMaterial(SollavexMeshLight light);
  }
}
