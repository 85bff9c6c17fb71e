namespace Eltador.Rhino.Plugin
{
  using System;
  using System.Threading.Tasks;

  using Eltador.Cad.EmbeddedData;

  /// <summary>
  /// Rhino documents hold no embedded renderer data here (<see cref="Documents.RhinoDocument.SupportsEmbeddedData"/> is false).
  /// </summary>
  public class RhinoEmbeddedData : ICadEmbeddedData
  {
    public ICadEmbeddedDataObjects EltadorViews => null;
    public ICadEmbeddedDataObjects VisualSettingPresets => null;
    public ICadEmbeddedDataObjects CollaborationIssues => null;
    public ICadEmbeddedDataObjects SiteContextConfiguration => null;
    public ICadEmbeddedDataObjects SiteContextData => null;
    public ICadEmbeddedDataObjects BuildingPerformance => null;
    public ICadEmbeddedDataObjects RoomDetection => null;
    public ICadEmbeddedDataObjects LightPresets => null;
  }
}
