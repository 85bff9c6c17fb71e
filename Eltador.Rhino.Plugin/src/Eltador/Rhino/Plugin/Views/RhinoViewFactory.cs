/*
 * Builds a RhinoView for one named view of a Rhino document and passes the factory itself into it,
 * so every view reaches the same dispatcher, parsers and file-finder session factory through the
 * factory's properties.
 */
namespace Eltador.Rhino.Plugin.Views
{
  using Eltador.Rhino.Plugin.Documents;
  using Eltador.Rhino.Plugin.Rendering;

  /// <summary>
  /// Creates the views of a document with the parsers they export through.
  /// </summary>
  public class RhinoViewFactory : IRhinoViewFactory
  {
    /// <summary>
    /// Every collaborator is stored exactly as given, without null checks, and is shared by all
    /// views this factory creates.
    /// </summary>
    public RhinoViewFactory(
      ICadDispatcher dispatcher,
      RhinoGeometryParser geometryParser,
      RhinoMaterialParser materialParser,
      IFileFinderSessionFactory fileFinderSessionFactory,
      RhinoCameraParser cameraParser,
      RhinoSunParser sunParser)
    {
      Dispatcher = dispatcher;
      GeometryParser = geometryParser;
      MaterialParser = materialParser;
      FileFinderSessionFactory = fileFinderSessionFactory;
      CameraParser = cameraParser;
      SunParser = sunParser;
    }

    public ICadDispatcher Dispatcher { get; }
    public RhinoGeometryParser GeometryParser { get; }
    public RhinoMaterialParser MaterialParser { get; }
    public IFileFinderSessionFactory FileFinderSessionFactory { get; }
    public RhinoCameraParser CameraParser { get; }
    public RhinoSunParser SunParser { get; }

    public RhinoView CreateView(RhinoDocument document, string name) => new RhinoView(document, name, this);
  }
}
