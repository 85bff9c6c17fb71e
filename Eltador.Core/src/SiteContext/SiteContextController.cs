using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Cad.Documents;
using Eltador.Gui;
using Eltador.Renderer;
using Eltador.RendererApi;
using Eltador.SiteContext.DataTypes;
using Eltador.SiteContext.Elevation;
using Eltador.SiteContext.OpenStreetMap;
using GlmSharp;

namespace Eltador.SiteContext
{
    /// <summary>
    /// Imports the site context around the model through the map and elevation providers, embeds
    /// it in the active document and keeps the renderer showing the document's site context.
    /// Transformation edits are staged on placeholders until they are applied or discarded.
    /// </summary>
    public class SiteContextController : ObservableObject, ISiteContextController
    {
        private static readonly ElevationData NoElevation = new() { Points = [], TriangleIndices = [] };

        private readonly ISiteContextProvider _siteContextProvider;
        private readonly IElevationProvider _elevationProvider;
        private readonly ISiteContextVisualizer _visualizer;
        private readonly ISiteContextStorage _storage;
        private readonly IRendererActiveDocumentObserver _documentObserver;
        private readonly IEltadorInstance _instance;
        private readonly SiteContextState _siteContextState;
        private readonly SiteContextModeState _siteContextModeState;
        private readonly ILogger _logger;

        private IReadOnlyCollection<SiteContextMetaData> _loadedMetaData = [];
        private SiteContextConfiguration? _configuration;
        private SiteContextBuilder? _terrainBuilder;
        private SiteContextInteractionTool _activeTool;
        private bool _isTranslating;
        private GroupTranslationDirection _translationDirection;
        private mat4? _pendingTransformation;
        private mat4 _dragStartTransformation;
        private vec3 _cadModelPivot;
        private IDisposable? _translationSubscription;

        public event EventHandler<mat4>? PendingTransformationChangedByRenderer;

        public SiteContextController(ISiteContextProvider siteContextProvider, IElevationProvider elevationProvider, ISiteContextVisualizer visualizer,
            ISiteContextStorage storage, IRendererActiveDocumentObserver documentObserver, IEltadorInstance instance,
            SiteContextState siteContextState, SiteContextModeState siteContextModeState, ILogger logger)
        {
            _siteContextProvider = siteContextProvider;
            _elevationProvider = elevationProvider;
            _visualizer = visualizer;
            _storage = storage;
            _documentObserver = documentObserver;
            _instance = instance;
            _siteContextState = siteContextState;
            _siteContextModeState = siteContextModeState;
            _logger = logger;

            _instance.EltadorStarted += (_, _) => SendStoredSiteContext();
            PropertyChangedEventManager.AddHandler(documentObserver, DocumentObserver_OnSourceChanged, nameof(IRendererActiveDocumentObserver.Source));
            PropertyChangedEventManager.AddHandler(siteContextModeState, SiteContextModeState_OnIsEnabledChanged, nameof(SiteContextModeState.IsEnabled));
            SendStoredSiteContext();
        }

        public IReadOnlyCollection<SiteContextMetaData> LoadedMetaData
        {
            get => _loadedMetaData;
            private set => SetProperty(ref _loadedMetaData, value);
        }

        public SiteContextInteractionTool ActiveTool
        {
            get => _activeTool;
            private set => SetProperty(ref _activeTool, value);
        }

        public bool IsTranslating
        {
            get => _isTranslating;
            private set => SetProperty(ref _isTranslating, value);
        }

        public GroupTranslationDirection TranslationDirection
        {
            get => _translationDirection;
            set
            {
                if (SetProperty(ref _translationDirection, value) && ActiveTool == SiteContextInteractionTool.Translation)
                {
                    using IEltadorApiScope scope = _instance.BeginApiScope();
                    if (scope.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                    {
                        interactionApi.SetGroupTranslationDirection(value);
                    }
                }
            }
        }

        public bool HasPendingTransformationChanges =>
            _pendingTransformation.HasValue && _pendingTransformation.Value != (_configuration?.Transformation ?? _visualizer.SiteContextTransformation);

        public vec3 CadModelPivot => _cadModelPivot;

        private ICadDocument Document => _documentObserver.Source;

        public bool TryLoadImportParameters(out SiteContextImportParameters importParameters)
        {
            importParameters = null;
            if (_storage.SiteContextConfiguration.TryGetStoredData(Document, out SiteContextConfiguration configuration) && configuration?.ImportParameters != null)
            {
                importParameters = configuration.ImportParameters;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Queries the map data and, with topography, the elevation of the area, builds the site
        /// model, embeds it in the document and shows it aligned to the model: the model's geo
        /// location lands on the centre of the model's bounding box at floor level.
        /// </summary>
        public async Task ImportSiteContextAsync(SiteContextImportParameters importParameters, IProgressInfo progressInfo, CancellationToken cancellationToken)
        {
            ICadDocument document = Document ?? throw new InvalidOperationException(Localization.SiteContext.Import_DocumentClosed_Body);
            progressInfo?.SetIndeterminate(Localization.SiteContext.Import_Progress_Title, Localization.SiteContext.PreparingData_Progressbar_Title);

            BoundingBox bounds = GetBounds(importParameters);
            GeometrySelections selection = (importParameters.ImportBuildings ? GeometrySelections.Buildings | GeometrySelections.Landmarks : 0)
                | (importParameters.ImportStreets ? GeometrySelections.Streets : 0)
                | (importParameters.ImportTopography ? GeometrySelections.Topography : 0);
            List<SiteContextPseudo3dData> pseudo3dData = await _siteContextProvider.GetSiteContextInstancesAsync(new MapImportConfiguration
            {
                BoundingBox = bounds,
                GeometrySelection = selection,
                Location = importParameters.AreaCenter
            }, cancellationToken);
            ElevationData elevation = importParameters.ImportTopography
                ? await _elevationProvider.GetElevationMeshAsync(bounds, cancellationToken)
                : NoElevation;
            cancellationToken.ThrowIfCancellationRequested();

            SiteContext3dData[] model = await Task.Run(() => new SiteContextBuilder(elevation, bounds).Build3dModel(pseudo3dData), cancellationToken);
            var data = new SiteContextData
            {
                Models = model.Where(d => d is not SiteContextTerrainSegment).ToArray(),
                TerrainSegments = model.OfType<SiteContextTerrainSegment>().ToArray(),
                ElevationData = elevation,
                Streets = pseudo3dData.OfType<SiteContextStreetData>().ToArray()
            };

            dvec3 location = CoordinateConverter.GeographicToRelativePosition((dvec2)importParameters.AreaCenter,
                (double)importParameters.CurrentGeoLocation.Latitude, (double)importParameters.CurrentGeoLocation.Longitude);
            if (!elevation.IsEmpty)
            {
                location = ElevationInterpolator.InterpolateElevation(elevation, location);
            }
            var configuration = new SiteContextConfiguration
            {
                ImportParameters = importParameters,
                Visibility = SiteContextVisibility.Empty,
                Transformation = await _visualizer.GetAlignmentTransformationAsync((vec3)location, importParameters.CadModelRotation)
            };

            await _storage.SiteContextData.StoreDataAsync(document, data);
            await _storage.SiteContextConfiguration.StoreDataAsync(document, configuration);
            Show(data, configuration, withWorldUpdate: true);
            progressInfo?.Complete();
        }

        public async Task RemoveSiteContextAsync()
        {
            _visualizer.RemoveSiteContextWithWorldUpdate();
            Forget();
            if (Document is { } document)
            {
                await _storage.SiteContextData.DeleteDataAsync(document);
                await _storage.SiteContextConfiguration.DeleteDataAsync(document);
            }
        }

        public SiteContextVisibility LoadVisibility()
        {
            return _configuration?.Visibility ?? SiteContextVisibility.Empty;
        }

        public async Task SaveVisibilityAsync(SiteContextVisibility visibility)
        {
            if (_configuration == null)
            {
                return;
            }
            _configuration = _configuration with { Visibility = visibility };
            await _storage.SiteContextConfiguration.StoreDataAsync(Document, _configuration);
            HashSet<SiteContextMetaData> hidden = SiteContextVisibilityEvaluator.GetHiddenItems(LoadedMetaData, visibility).ToHashSet();
            _visualizer.HideItems(hidden);
            _visualizer.ShowItems(LoadedMetaData.Where(m => !hidden.Contains(m)));
        }

        public async Task<ICadModelOutlines> LoadModelOutlinesAsync(CancellationToken cancellationToken = default)
        {
            using IEltadorApiScope scope = _instance.BeginApiScope();
            if (!scope.TryGetFootprintImageApi(out IEltadorFootprintPathApi footprintApi))
            {
                return new CadModelOutlines([]);
            }
            FootprintPathDataResult result = await footprintApi.RequestFootprintPaths(cancellationToken);
            if (result.Result == EltadorResult.CANCELLED)
            {
                throw new OperationCanceledException(cancellationToken);
            }
            if (result.Result != EltadorResult.SUCCESS)
            {
                throw new EltadorRendererException(result.Result, "Could not calculate the model outlines");
            }
            return new CadModelOutlines(result.Paths);
        }

        /// <summary>
        /// Rebuilds the terrain under the streets whose visibility changed, so that hidden streets
        /// leave ground instead of a gap.
        /// </summary>
        public void RebuildTerrain(IEnumerable<SiteContextStreetMetaData> visibleStreets)
        {
            if (_terrainBuilder == null)
            {
                return;
            }
            _visualizer.UpdateTerrain(_terrainBuilder.BuildElevationMeshDelta(visibleStreets));
        }

        public async Task EnterTransformationEditModeAsync(CancellationToken cancellationToken = default)
        {
            using (IEltadorApiScope scope = _instance.BeginApiScope())
            {
                if (!scope.TryGetInteractionApi(out IEltadorInteractionApi interactionApi) || !scope.TryGetEntityGroupApi(out IEltadorEntityGroupApi entityGroupApi))
                {
                    return;
                }
                // The pivot is the centre of the model's box at floor level, in site axes.
                BoundingBoxResult box = await entityGroupApi.GetEntityGroupBoundingBox(SiteContextVisualizer.UngroupedEntitiesId);
                if (box.Result == EltadorResult.SUCCESS)
                {
                    vec3 center = vec3.Mix(box.BoundingBox.Min, box.BoundingBox.Max, 0.5f);
                    _cadModelPivot = new vec3(center.x, -center.z, box.BoundingBox.Min.y);
                }
                interactionApi.SetGroupTranslationCallback(OnGroupTranslation, out _translationSubscription);
            }
            _pendingTransformation = GetEffectiveTransformation();
            _visualizer.ReplaceSiteContextWithPlaceholder(cancellationToken);
            _siteContextState.IsEditModeEnabled = true;
        }

        public void CancelOngoingTransformationOperation()
        {
            using IEltadorApiScope scope = _instance.BeginApiScope();
            if (IsTranslating && scope.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
            {
                interactionApi.CancelGroupTranslation();
                SetPendingTransformation(_dragStartTransformation);
                IsTranslating = false;
            }
        }

        public mat4 GetEffectiveTransformation()
        {
            return _pendingTransformation ?? _configuration?.Transformation ?? _visualizer.SiteContextTransformation;
        }

        public void SetPendingTransformation(mat4 transformation)
        {
            _pendingTransformation = transformation;
            _visualizer.UpdateSiteContextPlaceholderTransformation(transformation);
            RaisePropertyChanged(nameof(HasPendingTransformationChanges));
        }

        /// <summary>
        /// Tools switch only in edit mode; the rotation marker sits on the model pivot and the
        /// translation drags the placeholder group.
        /// </summary>
        public bool TrySwitchTool(SiteContextInteractionTool tool)
        {
            if (!_siteContextState.IsEditModeEnabled || IsTranslating)
            {
                return false;
            }
            using IEltadorApiScope scope = _instance.BeginApiScope();
            if (!scope.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
            {
                return false;
            }
            LeaveTool(interactionApi);
            EltadorResult result = tool switch
            {
                SiteContextInteractionTool.Translation => interactionApi.EnterGroupTranslationMode(SiteContextVisualizer.PlaceHolderEntityGroupId) == EltadorResult.SUCCESS
                    ? interactionApi.SetGroupTranslationDirection(TranslationDirection)
                    : EltadorResult.GENERIC_ERROR,
                SiteContextInteractionTool.Rotation => interactionApi.ShowGroupRotationMarker(CadModelPivot),
                _ => EltadorResult.SUCCESS
            };
            ActiveTool = result == EltadorResult.SUCCESS ? tool : SiteContextInteractionTool.None;
            return result == EltadorResult.SUCCESS;
        }

        public async Task ApplyTransformationChangesAsync()
        {
            mat4 transformation = GetEffectiveTransformation();
            LeaveEditMode();
            _visualizer.ReplacePlaceholderWithSiteContext(transformation);
            if (_configuration != null)
            {
                _configuration = _configuration with { Transformation = transformation };
                await _storage.SiteContextConfiguration.StoreDataAsync(Document, _configuration);
            }
        }

        public Task DiscardTransformationChangesAsync()
        {
            LeaveEditMode();
            _visualizer.ReplacePlaceholderWithSiteContext();
            return Task.CompletedTask;
        }

        public Task<IEnumerable<SiteContextMetaData>> GetOverlappingItemsAsync()
        {
            return _visualizer.GetOverlappingItemsAsync();
        }

        /// <summary>
        /// Drags move the placeholders from where they were when the drag started.
        /// </summary>
        private void OnGroupTranslation(GroupDragState dragState, vec3 translation)
        {
            if (dragState == GroupDragState.DRAG_STARTED)
            {
                _dragStartTransformation = GetEffectiveTransformation();
                IsTranslating = true;
            }
            mat4 transformation = mat4.Translate(translation) * _dragStartTransformation;
            SetPendingTransformation(transformation);
            PendingTransformationChangedByRenderer?.Invoke(this, transformation);
            if (dragState == GroupDragState.DRAG_ENDED)
            {
                IsTranslating = false;
            }
        }

        private void LeaveEditMode()
        {
            using (IEltadorApiScope scope = _instance.BeginApiScope())
            {
                if (scope.TryGetInteractionApi(out IEltadorInteractionApi interactionApi))
                {
                    LeaveTool(interactionApi);
                }
            }
            ActiveTool = SiteContextInteractionTool.None;
            _translationSubscription?.Dispose();
            _translationSubscription = null;
            _pendingTransformation = null;
            IsTranslating = false;
            _siteContextState.IsEditModeEnabled = false;
            RaisePropertyChanged(nameof(HasPendingTransformationChanges));
        }

        private void LeaveTool(IEltadorInteractionApi interactionApi)
        {
            if (ActiveTool == SiteContextInteractionTool.Translation)
            {
                interactionApi.LeaveGroupTranslationMode();
            }
            else if (ActiveTool == SiteContextInteractionTool.Rotation)
            {
                interactionApi.HideGroupRotationMarker();
            }
        }

        private void DocumentObserver_OnSourceChanged(object sender, PropertyChangedEventArgs e)
        {
            _visualizer.RemoveSiteContextWithWorldUpdate();
            Forget();
            SendStoredSiteContext();
        }

        private void SiteContextModeState_OnIsEnabledChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_siteContextModeState.IsEnabled)
            {
                _visualizer.EnterInteractiveMode();
            }
            else
            {
                _visualizer.LeaveInteractiveMode();
            }
        }

        /// <summary>
        /// Shows the site context embedded in the active document, if it has one.
        /// </summary>
        private void SendStoredSiteContext()
        {
            try
            {
                if (_storage.SiteContextData.TryGetStoredData(Document, out SiteContextData data) && data != null
                    && _storage.SiteContextConfiguration.TryGetStoredData(Document, out SiteContextConfiguration configuration) && configuration?.ImportParameters != null)
                {
                    Show(data, configuration, withWorldUpdate: false);
                }
            }
            catch (Exception exception)
            {
                _logger.LogException(exception);
            }
        }

        /// <summary>
        /// The stored terrain was cut around every street; streets hidden since are given their
        /// ground back.
        /// </summary>
        private void Show(SiteContextData data, SiteContextConfiguration configuration, bool withWorldUpdate)
        {
            _configuration = configuration;
            LoadedMetaData = data.AllData.Select(d => d.MetaData).Distinct().ToArray();
            _terrainBuilder = data.ElevationData?.IsEmpty == false
                ? new SiteContextBuilder(data.ElevationData, GetBounds(configuration.ImportParameters), data.Streets,
                    data.Streets.Select(s => new SiteContextMetaDataKey(s.Id, SiteContextMetaDataType.Streets)))
                : null;

            HashSet<SiteContextMetaData> hidden = SiteContextVisibilityEvaluator.GetHiddenItems(LoadedMetaData, configuration.Visibility ?? SiteContextVisibility.Empty).ToHashSet();
            var transferArgs = new SiteContextTransferArgs
            {
                Data = data.AllData.ToArray(),
                Transformation = configuration.Transformation,
                ElevationData = data.ElevationData,
                HiddenData = hidden
            };
            if (withWorldUpdate)
            {
                _visualizer.SendSiteContextWithWorldUpdate(transferArgs);
            }
            else
            {
                _visualizer.SendSiteContext(transferArgs);
            }
            if (hidden.OfType<SiteContextStreetMetaData>().Any())
            {
                RebuildTerrain(LoadedMetaData.OfType<SiteContextStreetMetaData>().Where(s => !hidden.Contains(s)));
            }
        }

        private void Forget()
        {
            _configuration = null;
            _terrainBuilder = null;
            LoadedMetaData = [];
        }

        private static BoundingBox GetBounds(SiteContextImportParameters importParameters)
        {
            return new BoundingBox(importParameters.AreaCenter, new dvec2(importParameters.AreaSize.Width, importParameters.AreaSize.Height), importParameters.AreaRotation);
        }
    }
}
