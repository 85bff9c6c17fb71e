using System;
using System.Collections.Generic;
using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.Plugin.Export;
using Eltador.Archicad.Plugin.Lights;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Cad.ExportedWorld;

namespace Eltador.Archicad.Plugin.Geometry;

public class GeometryElementParsingSession
{
    private readonly IHostApi _hostApi;
    private readonly IProgressReporter _progressReporter;
    private readonly IArchicadMaterialCollector _archicadMaterialCollector;
    private readonly IArchicadLightParser _archicadLightParser;
    private readonly ILogger _logger;

    public ArchicadGenIdCache GenIdCache { get; }
    /// <summary>
    /// Holds the previous export's ids; GenIdCache is refilled from scratch so entries of deleted
    /// elements drop out.
    /// </summary>
    private readonly ArchicadGenIdCache _previousIdCache;
    public List<ExportedModelInstance> Elements { get; }

    private IList<ExportId> _materialIds;

    public GeometryElementParsingSession(IHostApi hostApi, IProgressReporter progressReporter,
        ArchicadGenIdCache genIdCache, IArchicadMaterialCollector archicadMaterialCollector, IArchicadLightParser archicadLightParser,
        ILogger logger)
    {
        _hostApi = hostApi;
        _progressReporter = progressReporter ?? new NullProgressReporter();
        _archicadMaterialCollector = archicadMaterialCollector;
        _archicadLightParser = archicadLightParser;
        // Without a previous cache, nothing is reused and every element is parsed.
        _previousIdCache = genIdCache ?? new ArchicadGenIdCache();
        GenIdCache = new ArchicadGenIdCache();
        _logger = logger;
        Elements = new List<ExportedModelInstance>();
    }

    public void Init()
    {
        _materialIds = _archicadMaterialCollector.GetAllMaterialIds();
    }

    /// <summary>
    /// Exports all elements through the Archicad host, which reports their data via the callbacks below.
    /// </summary>
    public HostApiErrCode Parse()
    {
        return _hostApi.ACWAPI_ExportElement(
            rootElementGuid: Guid.Empty,
            onExportBegin: OnElementCount,
            onElementBegin: OnElementBegin,
            onElementEnd: OnElementEnd,
            onBodyBegin: OnBodyBegin,
            onBodyEnd: OnBodyEnd,
            onBodyGeometryData: OnBodyGeometryData,
            onLightBegin: OnLightBegin,
            onLightEnd: OnLightEnd,
            onParameterList: OnParameterList,
            onEltadorAsset: OnEltadorAsset,
            onLocation: OnLocation);
    }

    public void OnElementCount(UInt32 count)
    {
        // Throws OverflowException if the host reports more than int.MaxValue elements.
        _progressReporter.TotalNumOfObjects = checked((int)count);
    }

    private GeometryElementParsingPass _currentPass = null;
    private Guid _elementId;
    private UInt32 _elementGenId;

    /// <summary>
    /// A new element is about to be parsed.
    /// guid is a unique identifier for this element, genId its generation.
    /// Returns false when the element is unchanged since the previous export and its cached instance is reused.
    /// </summary>
    public bool OnElementBegin(Guid guid, UInt32 genId)
    {
        _elementId = guid;
        _elementGenId = genId;

        // Reuse needs the same guid and the same generation id; any change of genId forces a fresh
        // parse.
        if (_previousIdCache.TryGetValue(guid, out UInt32 prevGenId, out ExportedModelInstance instance) && prevGenId == genId)
        {
            Elements.Add(instance);
            // The reused entry is copied into the new cache so it is still available on the next
            // export.
            GenIdCache.SetOrAdd(guid, prevGenId, instance);
            // A null pass makes OnElementEnd skip creating an instance; body and light callbacks
            // for a skipped element would throw.
            _currentPass = null;
            return false;
        }

        // Each element gets a fresh pass, so faces and lights never carry over between elements.
        _currentPass = new(_archicadLightParser, new ArchicadGeometryBodyParser(_materialIds), _logger);

        return true;
    }

    /// <summary>
    /// The currently processed element is finished,
    /// all of its data (bodies, parameter lists) have been already passed to the user.
    /// </summary>
    public void OnElementEnd()
    {
        if (_currentPass != null)
        {
            var instance = _currentPass.CreateModelInstance(_elementId);
            Elements.Add(instance);
            GenIdCache.SetOrAdd(_elementId, _elementGenId, instance);
        }

        // Reported for reused and parsed elements alike, so progress reaches the total count.
        _progressReporter.ReportObjectFinished();
    }

    /// <summary>
    /// A new body is about to be parsed for the currently processed element. (Elements can provide multiple bodies.)
    /// Returns true when we need the geometry data of the body.
    /// </summary>
    public bool OnBodyBegin(int bodyIndex)
    {
        // Always requests geometry; returning false would leave the element without that body's
        // faces.
        return true;
    }

    /// <summary>
    /// Geometry (position, surface and normal data) of the currently processed body.
    /// </summary>
    public void OnBodyGeometryData(int numVertices, VertexParams[] vertices, UvCoordinateParams[] uvs, int numPolygons,
        int[] polygonSizes, int[] polygonMaterials, VectorParams[] polygonNormals, int numEdges, int[] edges)
    {
        // The count arguments are not passed on; array lengths and numPolygons are taken as given.
        _currentPass.ParseBodyGeometryData(vertices, uvs, numPolygons, polygonSizes, polygonMaterials, polygonNormals,
            edges);
    }

    /// <summary>
    /// The current body is finished, its geometry data has been streamed.
    /// </summary>
    public void OnBodyEnd()
    {
    }

    #region Lighting

    public bool OnLightBegin(ref LightParams lightParams)
    {
        return _currentPass.SetupLightParsing(ref lightParams, _elementId);
    }

    public void OnLightEnd()
    {
        _currentPass.ParseLight();
    }

    #endregion

    /// <summary>
    /// Parameter list of the current element, applied to the light being parsed.
    /// </summary>
    public void OnParameterList(API_ParameterListGroup parameterListGroup)
    {
        _currentPass.ApplyLightParameters(parameterListGroup);
    }

    public void OnEltadorAsset(Guid guid, UInt32 genId, EltadorPlacedAssetData placedAsset)
    {
        // Assets use the same reuse rule as elements but are added directly, without a pass.
        if (_previousIdCache.TryGetValue(guid, out UInt32 prevGenId, out ExportedModelInstance instance) && prevGenId == genId)
        {
            Elements.Add(instance);
            GenIdCache.SetOrAdd(guid, prevGenId, instance);
            return;
        }

        AssetElement asset = new()
        {
            AssetId = placedAsset.AssetId,
            SourceType = placedAsset.AssetSourceType,
            Transform = (ArchicadTransform)placedAsset.Transform,
            ParametricOptionsData = placedAsset.ParametricOptionsData
        };

        var newInstance = asset.CreateModelInstance(guid);
        Elements.Add(newInstance);
        GenIdCache.SetOrAdd(guid, genId, newInstance);
    }

    public void OnLocation()
    {
        // Assumes a location is only reported inside an element that is being parsed.
        _currentPass.OnLocation();
    }
}
