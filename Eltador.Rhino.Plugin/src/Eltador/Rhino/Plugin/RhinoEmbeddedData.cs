/*
 * Gives the renderer side every embedded data collection it expects, each backed by its own empty
 * object. Reads return nothing, change events never fire, and any write throws. This matches
 * documents that store no embedded data.
 */
namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad.Documents;
  using Eltador.Cad.EmbeddedData;

  /// <summary>
  /// Rhino documents hold no embedded renderer data here (<see cref="Documents.RhinoDocument.SupportsEmbeddedData"/> is false):
  /// every collection is there (the renderer side binds each one to the documents) and holds nothing.
  /// </summary>
  public class RhinoEmbeddedData : ICadEmbeddedData
  {
    public ICadEmbeddedDataObjects EltadorViews { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects VisualSettingPresets { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects CollaborationIssues { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects SiteContextConfiguration { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects SiteContextData { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects BuildingPerformance { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects RoomDetection { get; } = new NoEmbeddedDataObjects();
    public ICadEmbeddedDataObjects LightPresets { get; } = new NoEmbeddedDataObjects();

    private sealed class NoEmbeddedDataObjects : ICadEmbeddedDataObjects
    {
      /// <summary>
      /// The empty accessors drop every subscription, so no handler is ever called.
      /// </summary>
      public event EventHandler<DataObjectsModifiedEventArgs> DataObjectsModified { add { } remove { } }

      /// <summary>
      /// Every document reads as an empty collection, and any single lookup returns null.
      /// </summary>
      public DataObject[] GetAllStoredData(ICadDocument document) => [];

      public DataObject GetStoredData(ICadDocument document, DataObjectIdentifier identifier) => null;

      /// <summary>
      /// Throws at the call itself rather than returning a faulted task.
      /// </summary>
      public Task ExecuteOperationsAsync(ICadDocument document, CadEmbeddedDataOperation[] operations) =>
        throw new NotSupportedException("Rhino documents hold no embedded data.");
    }
  }
}
