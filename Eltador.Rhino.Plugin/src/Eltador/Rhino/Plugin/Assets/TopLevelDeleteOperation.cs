namespace Eltador.Rhino.Plugin.Assets
{
  using global::Rhino.DocObjects;

  /// <summary>
  /// Built only for assets at top level. Nested deletes go through the definition working copies
  /// instead.
  /// </summary>
  public class TopLevelDeleteOperation : TopLevelOperation
  {
    /// <summary>
    /// The object that should be deleted.
    /// Note that this must be a valid reference throughout the whole <see cref="AssetRepository"/> lifecycle.
    /// </summary>
    public InstanceObject ObjectToDelete { get; init; }
  }
}
