namespace Eltador.Rhino.Plugin.Assets
{
  using global::Rhino.DocObjects;

  using GlmSharp;

  /// <summary>
  /// Built only for top-level assets. TransformationDelta is applied on top of the object's current
  /// transform.
  /// </summary>
  public class TopLevelModifyOperation : TopLevelOperation
  {
    /// <summary>
    /// The object that should be modified.
    /// Note that this must be a valid reference throughout the whole <see cref="AssetRepository"/> lifecycle.
    /// </summary>
    public InstanceObject ObjectToModify { get; init; }

    public dmat4 TransformationDelta { get; init; }

    public string ParametricOptionsData { get; init; }
  }
}
