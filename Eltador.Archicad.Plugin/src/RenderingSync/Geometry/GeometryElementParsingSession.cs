using Eltador.Archicad.ArchicadApi;
using Eltador.Archicad.ArchicadApi.Marshaling;
using Eltador.Archicad.Plugin.Materials;
using Eltador.Archicad.Plugin.RenderingSync.Geometry;
using Eltador.Archicad.Plugin.RenderingSync.Lights;
using Eltador.Cad.ExportedWorld;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

#nullable enable
namespace Eltador.Archicad.Plugin.RenderingSync.Geometry
{
    /// <summary>
    /// Runs one host export pass. It reuses cached instances whose GenId is unchanged and builds a
    /// new cache containing only the elements seen in this pass.
    /// </summary>
    public class GeometryElementParsingSession
    {
        public ArchicadExportCache ExportCache { get; }
        public List<ExportedModelInstance> Elements { get; }

        private readonly IHostApi _hostApi;
        private readonly ViewMaterialCache _viewMaterialCache;
        private readonly IProgressReporter _progressReporter;
        private readonly CancellationToken _cancellationToken;
        private readonly IArchicadLightParser _archicadLightParser;
        private readonly ILogger _logger;
        private IGeometryElementParsingPass? _currentPass;
        private Guid _elementId;
        private uint _elementGenId;
        private readonly ArchicadExportCache _previousExportCache;

        public GeometryElementParsingSession(
            IHostApi hostApi,
            IProgressReporter progressReporter,
            ArchicadExportCache exportCache,
            ViewMaterialCache viewMaterialCache,
            IArchicadLightParser archicadLightParser,
            ILogger logger,
            CancellationToken cancellationToken)
        {
            _hostApi = hostApi;
            _viewMaterialCache = viewMaterialCache;
            _progressReporter = progressReporter ?? new NullProgressReporter();
            _cancellationToken = cancellationToken;
            _archicadLightParser = archicadLightParser;

            // Entries are read only from the previous cache and written only to a new one, so
            // elements that no longer exist drop out.
            _previousExportCache = exportCache ?? new ArchicadExportCache();
            ExportCache = new ArchicadExportCache();

            _logger = logger;
            Elements = new List<ExportedModelInstance>();
        }

        public HostApiErrCode Parse()
        {
            // Guid.Empty is passed as the element filter. The callbacks below are driven by the
            // host.
            return _hostApi.ACWAPI_ExportElement(
                in Guid.Empty,
                OnElementCount,
                OnElementBegin,
                OnElementEnd,
                OnBodyBegin,
                OnBodyEnd,
                OnBodyGeometryData,
                OnLightBegin,
                OnLightEnd,
                OnParameterList,
                OnEltadorAsset,
                OnLocation);
        }

        public void OnElementCount(uint count)
        {
            // A count above int.MaxValue would wrap to a negative number.
            _progressReporter.TotalNumOfObjects = (int)count;
        }

        /// <summary>
        /// When the <see cref="ArchicadExportCache"/> is used and parsing is not a full re-parse, this method is called
        /// when eltador cache is enabled and the method will check if the element exists in cache using the GUID and GenId.
        /// If the version of the element in the cache does not match current version, the element needs to be re-parsed.
        /// Otherwise, if the element exists in cache, there is no need to re-parse it and the parsed <see cref="ExportedModelInstance"/>
        /// is used from the cache instead.
        /// </summary>
        public ExportAction OnElementBegin(in Guid guid, uint genId)
        {
            // The id is recorded before the cancellation check, so it always belongs to the
            // current element.
            _elementId = guid;
            _elementGenId = genId;

            if (_cancellationToken.IsCancellationRequested)
            {
                return ExportAction.StopParsing;
            }

            if (_previousExportCache.TryGetValue(guid, out var previousGenId, out var info, out var previousInstance) && previousGenId == genId)
            {
                // If the element is parsed already and it is in cache, we do not want to parse the element twice.
                // We add the element instance from the cache to ensure the element is still rendered.
                Elements.Add(previousInstance);
                // Add to the new cache, so the object can be fetched from cache next time as well.
                ExportCache.SetOrAdd(guid,
                    previousGenId,
                    info,
                    previousInstance);

                // A null pass marks the element as served from the cache, so OnElementEnd adds
                // nothing for it.
                _currentPass = null;
                return ExportAction.SkipThisElement;
            }

            _currentPass = new GeometryElementParsingPass(_archicadLightParser, new ArchicadGeometryBodyParser(_viewMaterialCache), _logger);

            return ExportAction.ExportThisElement;
        }

        public void OnElementEnd(string name, in API_HierarchyElement layer, in UnmanagedSpan<API_HierarchyElement> groups)
        {
            if (_currentPass != null)
            {
                var instance = _currentPass.CreateModelInstance(_elementId);
                Elements.Add(instance);

                // Layer and group data are copied into managed objects and kept in the cache for
                // later reuse.
                var info = new ExportElementInfo(name, layer.Demarshal(), [.. groups.Demarshal().Select(x => x.Demarshal())]);
                ExportCache.SetOrAdd(_elementId, _elementGenId, info, instance);
            }

            _currentPass = null;
            // Progress is reported for every element, whether it was cached or parsed.
            _progressReporter.ReportObjectFinished();
        }

        public ExportAction OnBodyBegin(int bodyIndex)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return ExportAction.StopParsing;
            }
            return ExportAction.ExportThisElement;
        }

        public void OnBodyGeometryData(
            int numVertices,
            VertexParams[] vertices,
            UvCoordinateParams[] uvs,
            int numPolygons,
            int[] polygonSizes,
            int[] polygonMaterials,
            VectorParams[] polygonNormals,
            int numEdges,
            int[] edges)
        {
            // Assumes the host sends geometry only for elements marked for export. A skipped
            // element leaves the pass null.
            _currentPass!.ParseBodyGeometryData(vertices, uvs, numPolygons, polygonSizes, polygonMaterials, polygonNormals, edges);
        }

        public void OnBodyEnd()
        {

        }

        public ExportAction OnLightBegin(in LightParams lightParams, int lightIndex)
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return ExportAction.StopParsing;
            }

            if (!_currentPass!.SetupLightParsing(lightParams, _elementId, lightIndex))
            {
                // Never reached today, because SetupLightParsing always returns true.
                return ExportAction.SkipThisElement;
            }

            return ExportAction.ExportThisElement;
        }

        public void OnLightEnd()
        {
            _currentPass!.ParseLight();
        }

        public void OnParameterList(in API_ParameterListGroup parameterListGroup)
        {
            _currentPass!.ApplyLightParameters(parameterListGroup);
        }

        /// <summary>
        /// Asset reuse also requires the parametric options to match, not only GenId, since an
        /// options change might not change GenId.
        /// </summary>
        public ExportAction OnEltadorAsset(in Guid guid, uint genId, in EltadorPlacedAssetData _placedAsset)
        {
            bool GetElementInstanceFromCache(EltadorPlacedAssetData placedAsset, Guid guid)
            {
                if (_previousExportCache.TryGetValue(guid, out var previousGenId, out var info, out var previousInstance) &&
                    previousGenId == genId &&
                    previousInstance.AssetParametricOptionsData == placedAsset.ParametricOptionsData)
                {
                    // If the element is parsed already and it is in cache, we do not want to parse the element twice.
                    // We add the element instance from the cache to ensure the element is still rendered.
                    Elements.Add(previousInstance);
                    // Add to the new cache, so the object can be fetched from cache next time as well.
                    ExportCache.SetOrAdd(guid,
                        previousGenId,
                        info,
                        previousInstance);

                    _currentPass = null;

                    return true;
                }

                return false;
            }

            bool CreateElementInstance(EltadorPlacedAssetData placedAsset)
            {
                _currentPass = new AssetElementParsingPass(new AssetElement
                {
                    AssetId = placedAsset.AssetId,
                    SourceType = placedAsset.AssetSourceType,
                    Transform = (ArchicadTransform)placedAsset.Transform,
                    ParametricOptionsData = placedAsset.ParametricOptionsData
                });

                return true;
            }

            if (_cancellationToken.IsCancellationRequested)
            {
                return ExportAction.StopParsing;
            }

            // hasParsed is always true. A cache hit leaves the pass null, and a miss sets an asset
            // pass.
            var hasParsed = GetElementInstanceFromCache(_placedAsset, guid) ?
                            true : CreateElementInstance(_placedAsset);

            // This is set after the cache lookup and overrides any id recorded in OnElementBegin
            // for OnElementEnd.
            _elementId = guid;
            _elementGenId = genId;

            return ExportAction.ExportThisElement;
        }

        public ExportAction OnLocation()
        {
            if (_cancellationToken.IsCancellationRequested)
            {
                return ExportAction.StopParsing;
            }

            // Only a geometry pass can handle this. Called on an asset pass it throws, and with a
            // null pass it throws NullReferenceException.
            _currentPass!.OnLocation();
            return ExportAction.ExportThisElement;
        }
    }
}
