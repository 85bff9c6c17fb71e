/*
 * Represents one named view of a Rhino document by its name alone, looking up the saved view again
 * on each camera request. The factory supplies the dispatcher and the camera, sun, geometry and
 * material parsers, and every read of the document runs on that dispatcher. Only the camera
 * belongs to the view; the sun and the exported world come from the whole document.
 */
namespace Eltador.Rhino.Plugin.Views
{
  using System;
  using System.Linq;
  using System.Threading.Tasks;

  using Eltador.Cad;
  using Eltador.Cad.Documents;
  using Eltador.Cad.ExportedWorld;
  using Eltador.Cad.FlatWorld;
  using Eltador.Cad.Views;
  using Eltador.Rhino.Plugin.Documents;
  using Eltador.Rhino.Plugin.Rendering;

  /// <summary>
  /// A named view of a Rhino document: its saved camera, the document sun, and the whole document as
  /// its world.
  /// </summary>
  public class RhinoView : ICadView
  {
    private readonly RhinoDocument _document;
    private readonly RhinoViewFactory _factory;

    public RhinoView(RhinoDocument document, string name, RhinoViewFactory factory)
    {
      _document = document;
      Name = name;
      _factory = factory;
    }

    public ICadDocument Document => _document;

    public string Name { get; }

    /// <summary>
    /// Rhino saves only the camera under a view's name; its other properties follow the document.
    /// </summary>
    public Task<ViewProperty[]> GetLockedPropertiesAsync() => Task.FromResult(Array.Empty<ViewProperty>());

    /// <summary>
    /// Throws at the call itself rather than through the returned task.
    /// </summary>
    public Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties)
      => throw new NotSupportedException("Rhino views are changed in Rhino.");

    public Task<Camera> GetCameraAsync() => _factory.Dispatcher.InvokeAsync(() =>
    {
      var doc = _document.Document;
      // The name match is exact and case-sensitive, and the first match wins. A view renamed or
      // deleted after this object was created throws here.
      var viewInfo = doc.NamedViews.FirstOrDefault(v => v.Name == Name)
                     ?? throw new InvalidOperationException($"View {Name} no longer exists.");
      // The saved viewport is parsed together with the document's model unit system.
      return _factory.CameraParser.GetCamera(viewInfo.Viewport, doc.ModelUnitSystem);
    });

    public Task<SunPosition> GetSunPositionAsync() => _factory.Dispatcher.InvokeAsync(() => _factory.SunParser.ParseSun(_document.Document));

    public Task<ViewSectionPlanes> GetViewSectionPlanesAsync() => Task.FromResult(ViewSectionPlanes.NoAssociatedSectionPlanes);

    public async Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress)
    {
      var world = await _factory.Dispatcher.InvokeAsync(() =>
      {
        var doc = _document.Document;
        // Geometry and all materials are parsed on the dispatcher with empty progress callbacks,
        // using a new file finder session for this parse.
        var geometry = _factory.GeometryParser.ParseDocument(doc, () => { });
        var materials = _factory.MaterialParser.ParseAllMaterials(doc, _factory.FileFinderSessionFactory.CreateSession(doc), () => { });
        return new ExportedWorld { Geometry = geometry, Materials = new WorldGraphMaterials(materials) };
      });
      // Each export gets its own new flat world context, whereas a rendering session keeps one
      // context across its diffs.
      return new FlatWorldHandle(world, new FlatWorldContext());
    }
  }
}
