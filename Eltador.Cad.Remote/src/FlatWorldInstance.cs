/*
 * One placed instance, tied to its definition and its front and back materials by id rather than
 * by reference, with a double-precision 4x4 transform and flags.
 */
using ExportedWorld = Eltador.Cad.ExportedWorld;
using GlmSharp;

namespace Eltador.Cad.Remote
{
  public class FlatWorldInstance
  {
    public FlatWorldInstanceId Id { get; init; }
    /// <summary>
    /// GroupId alone has a setter, so it can be reassigned after creation.
    /// </summary>
    public FlatWorldGroupId GroupId { get; set; }
    public FlatWorldDefinitionId DefinitionId { get; init; }
    public dmat4 Transformation { get; init; }
    public FlatWorldMaterialId FrontMaterialId { get; init; }
    public FlatWorldMaterialId BackMaterialId { get; init; }
    public bool IsReadonly { get; init; }
    public ExportedWorld.FamilyClass FamilyClass { get; init; }
    public string AssetParametricOptionsData { get; init; }
  }
}
