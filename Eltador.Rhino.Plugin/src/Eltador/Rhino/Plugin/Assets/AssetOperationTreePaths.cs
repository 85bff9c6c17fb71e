namespace Eltador.Rhino.Plugin.Assets
{
  using Eltador.Cad.ExportedWorld;
  using Eltador.Cad.FlatWorld;

  using CadAssets = Eltador.Cad.Assets;

  /// <summary>
  /// The renderer names an asset by its flat-world instance id; the repository finds it by its tree
  /// path. The rendering session sets the context of the world it exported before running operations.
  /// </summary>
  public static class AssetOperationTreePaths
  {
    public static FlatWorldContext Context { get; set; }

    extension(CadAssets.DeleteOperation operation)
    {
      public TreePath TreePath => Context.ReverseMapInstanceId(operation.AssetInstanceId);
    }

    extension(CadAssets.ModifyOperation operation)
    {
      public TreePath TreePath => Context.ReverseMapInstanceId(operation.AssetInstanceId);
    }
  }
}
