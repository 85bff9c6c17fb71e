using System.Collections.Generic;
using System.Threading;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.FileSystem;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.RenderingSync.Lights;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.RenderingSync.Geometry;

public class ArchicadGeometryParser : IArchicadGeometryParser
{
  private readonly IHostApi _hostApi;
  private readonly ArchicadLightParser _archicadLightParser;
  private readonly ILogger _logger;

  /// <summary>
  /// One locator session is created per parser and reused across every export this parser makes.
  /// </summary>
  public ArchicadGeometryParser(IHostApi hostApi, ArchicadLightFileLocator archicadLightFileLocator, ILogger logger)
  {
    _hostApi = hostApi;
    _archicadLightParser = new ArchicadLightParser(archicadLightFileLocator.CreateIesFileLocatorSession());
    _logger = logger;
  }

  /// <summary>
  /// Only these element types count as visible. Anything else, such as zones or annotations, is
  /// reported as invisible.
  /// </summary>
  private static readonly HashSet<API_ElemTypeID> VisibleTypes = new()
  {
    API_ElemTypeID.API_WallID,
    API_ElemTypeID.API_ColumnID,
    API_ElemTypeID.API_BeamID,
    API_ElemTypeID.API_WindowID,
    API_ElemTypeID.API_DoorID,
    API_ElemTypeID.API_ObjectID,
    API_ElemTypeID.API_LampID,
    API_ElemTypeID.API_SlabID,
    API_ElemTypeID.API_RoofID,
    API_ElemTypeID.API_MeshID
  };

  public bool IsVisible(API_ElemTypeID type) => VisibleTypes.Contains(type);

  /// <summary>
  /// Parses the scene elements and places them in a root definition and instance.
  /// </summary>
  /// <param name="exportCache">Optional cache of already exported objects to speed up export.</param>
  /// <param name="viewMaterialCache">Cache of materials defined in the current view.</param>
  /// <param name="progressReporter">Receiver of progress updates.</param>
  /// <param name="cancellationToken">Token to cancel the parsing.</param>
  /// <returns>Root instance and cache of exported objects to speed up future exports.</returns>
  public (ExportedModelInstance, ArchicadExportCache) ParseCompleteDocument(ArchicadExportCache exportCache, ViewMaterialCache viewMaterialCache, IProgressReporter progressReporter, CancellationToken cancellationToken)
  {
    // The cache that comes back replaces the cache that was passed in, for use by the next export.
    var (elements, newCache) = ParseElements(exportCache, viewMaterialCache, progressReporter, cancellationToken);

    var definition = new ExportedModelDefinition
    {
      Id = ExportId.SpecialRootDefinition,
      SubInstances = elements.ToArray()
    };

    var instance = new ExportedModelInstance
    {
      Id = ExportId.SpecialRootInstance,
      Definition = definition,
      IsLayerVisible = true,
      IsVisible = true,
      Transformation = ArchicadTransformations.WorldTransformation
    };
    return (instance, newCache);
  }

  /// <summary>
  ///  Parses scene elements and converts them to Eltador viewer instances.
  /// </summary>
  /// <returns>A tuple containing a list of viewer instances and the export cache.</returns>
  private (List<ExportedModelInstance> Elements, ArchicadExportCache Cache) ParseElements(ArchicadExportCache exportCache, ViewMaterialCache viewMaterialCache, IProgressReporter progressReporter, CancellationToken cancellationToken)
  {
    var session = new GeometryElementParsingSession(_hostApi, progressReporter, exportCache, viewMaterialCache, _archicadLightParser, _logger, cancellationToken);

    var error = session.Parse();
    // A parsing error is only logged. Whatever elements and cache were collected are still
    // returned, so a partial scene can result.
    if (error != HostApiErrCode.NoError)
    {
      _logger.LogError($"Could not export the Geometry. Error: {error}");
    }

    return (session.Elements, session.ExportCache);
  }
}
