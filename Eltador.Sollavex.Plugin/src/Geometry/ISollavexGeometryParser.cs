using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.RenderQueue.Models;

namespace Eltador.Sollavex.Plugin.Geometry {
  /// <summary>
  /// Translates the Sollavex tessellations and geometry objects into the Eltador world format.
  /// The tessellations are translated into exported meshes, the geometry objects into world objects
  /// that share the exported meshes.
  /// </summary>
  public interface ISollavexGeometryParser
  {
    /// <summary>
    /// Tessellations are converted first; CreateObjects needs the result to share meshes.
    /// </summary>
    ExportedTessellations CreateTessellations(Tessellation[] tessellation);

    /// <summary>
    /// Every object references meshes from the given tessellations, so build them beforehand.
    /// </summary>
    ExportedModelInstance[] CreateObjects(SollavexObject[] objects, ExportedTessellations tessellation);

    /// <summary>
    /// Converts one object against an explicit array rather than the whole collection.
    /// </summary>
    ExportedModelInstance CreateObject(SollavexObject sollavexObject, ExportedTessellation[] tessellations);
  }
}
