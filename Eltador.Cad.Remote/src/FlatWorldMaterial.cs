/*
 * Pairs a material id with its exported world-graph material, both init-only.
 */
using ExportedWorld = Eltador.Cad.ExportedWorld;

namespace Eltador.Cad.Remote
{
  public class FlatWorldMaterial
  {
    public FlatWorldMaterialId Id { get; init; }
    public ExportedWorld.WorldGraphMaterial Material { get; init; }
  }
}
