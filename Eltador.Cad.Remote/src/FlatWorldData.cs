/*
 * A flattened world snapshot as arrays of materials, definitions and instances, plus a diff that
 * pairs removed material and instance ids with a further FlatWorldData.
 */
namespace Eltador.Cad.Remote
{
  public class FlatWorldData
  {
    public FlatWorldMaterial[] Materials { get; init; }
    public FlatWorldDefinition[] Definitions { get; init; }
    public FlatWorldInstance[] Instances { get; init; }
  }

  public class FlatWorldDiff
  {
    public FlatWorldMaterialId[] RemovedMaterials { get; init; }
    public FlatWorldInstanceId[] RemovedInstances { get; init; }
    public FlatWorldData NewData { get; init; }
  }
}
