/*
 * Wraps one Revit 3D view as a CAD view. When the cached View3D is no longer a valid object, it
 * finds the view again by its unique id. Each public operation except RefreshProperties runs on
 * the dispatcher and calls VerifyAccess first, so a closed document or a deleted view fails with
 * ObjectInvalidException instead of touching the Revit API. Export takes the observer's pending
 * document transaction and adds the differences between the view being rendered now and this view.
 * It runs that transaction against the shared world tree, then either attaches V-Ray scene names
 * or applies graphics overrides. Name is read at construction and changes only when
 * RefreshProperties is called.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Documents;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.FlatWorld;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.Documents;
using Eltador.Revit.Plugin.RenderingSync;
using Eltador.Revit.Plugin.RenderingSync.VRay;
using Eltador.Threading;
using Eltador.WorldExport;

namespace Eltador.Revit.Plugin.Views;

public class RevitView : ICadView 
{
    private readonly SunAndLocationParser _sunAndLocationParser;
    private readonly ICadDispatcher _dispatcher;
    private readonly ViewEditor _viewEditor;
    private readonly ISynchronizedEventQueue _eventQueue;
    private readonly CurrentRenderingStateProvider _renderingStateProvider;
    private readonly ViewDifferenceCalculator _viewDifferenceCalculator;
    private readonly IRevitModifiableWorldTree _modifiableWorldTree;
    private readonly IModifiableMaterialsCollection _modifiableMaterialsCollection;
    private readonly IRevitTransactionExecutor _transactionExecutor;
    private readonly IDocumentObserver _documentObserver;
    private readonly GraphicsOverrideParser _graphicsOverrideParser;
    private readonly RevitVRaySceneNamesParser _vRaySceneNamesParser;
    /// <summary>
    /// Cached Revit element. It can become invalid after document changes, so read it through
    /// View3D, which looks it up again.
    /// </summary>
    private View3D _view3D;

    public ICadDocument Document { get; }
    public View3D View3D
    {
        get
        {
            // True when the cache is null or refers to an element Revit has invalidated.
            if (_view3D is not { IsValidObject: true })
            {
                var document = ((RevitDocument)Document).Document;
                // A closed document yields null and leaves the stale cache alone, so IsValid
                // reports false and VerifyAccess throws.
                if (!document.IsValidObject)
                {
                    return null;
                }
                // Looks the view up by UniqueId among the document's 3D views. If nothing matches,
                // the cache stays null and the next read searches again.
                _view3D = ViewUtils.GetAll3DViews(document).FirstOrDefault(v => v.UniqueId == UniqueId);
            }
            return _view3D;
        }
    }
    public string Name { get; private set; }
    /// <summary>
    /// Captured once in the constructor and used as the key for looking the view up again, so it
    /// must never change.
    /// </summary>
    public string UniqueId { get; }
    
    public RevitView(
        ICadDocument document,
        View3D view3D,
        SunAndLocationParser sunAndLocationParser,
        ICadDispatcher dispatcher, 
        ViewEditor viewEditor, 
        ISynchronizedEventQueue eventQueue, 
        CurrentRenderingStateProvider renderingStateProvider, 
        ViewDifferenceCalculator viewDifferenceCalculator,
        IRevitModifiableWorldTree modifiableWorldTree, 
        IModifiableMaterialsCollection modifiableMaterialsCollection,
        IRevitTransactionExecutor transactionExecutor,
        IDocumentObserver documentObserver, 
        GraphicsOverrideParser graphicsOverrideParser,
        RevitVRaySceneNamesParser vRaySceneNamesParser)
    {
        _sunAndLocationParser = sunAndLocationParser;
        _dispatcher = dispatcher;
        _viewEditor = viewEditor;
        _eventQueue = eventQueue;
        _renderingStateProvider = renderingStateProvider;
        _viewDifferenceCalculator = viewDifferenceCalculator;
        _modifiableWorldTree = modifiableWorldTree;
        _modifiableMaterialsCollection = modifiableMaterialsCollection;
        _transactionExecutor = transactionExecutor;
        _documentObserver = documentObserver;
        _graphicsOverrideParser = graphicsOverrideParser;
        _vRaySceneNamesParser = vRaySceneNamesParser;
        Document = document;
        _view3D = view3D;
        // Name is a snapshot. RevitViews.UpdateViews compares it before and after
        // RefreshProperties to detect renames.
        Name = view3D.Name;
        UniqueId = view3D.UniqueId;
    }

    public async Task<SunPosition> GetSunPositionAsync()
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            return _sunAndLocationParser.Parse(View3D.SunAndShadowSettings);
        }, DispatchSource.External);
    }

    public async Task<Cad.Views.Camera> GetCameraAsync()
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            return RevitCameraUtils.CalculateCamera(new ViewData {View3D = View3D});
        }, DispatchSource.External);
    }

    public async Task<ViewSectionPlanes> GetViewSectionPlanesAsync()
    {
        return await _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            // This is always the constant result, but VerifyAccess still runs first, so an invalid
            // view throws instead of returning it.
            return ViewSectionPlanes.NoAssociatedSectionPlanes;
        }, DispatchSource.External);
    }

    /// <summary>
    /// This overload satisfies the interface and always targets ExportTarget.Eltador.
    /// </summary>
    public Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress) => ExportWorldAsync(exportProgress, ExportTarget.Eltador);

    public async Task<IFlatWorldHandle> ExportWorldAsync(IExportProgress exportProgress, ExportTarget exportTarget = ExportTarget.Eltador)
    {
        return await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
        {
            VerifyAccess();
            // The view being rendered now is the baseline for the view diff. With no rendered
            // view, currentView is null.
            var currentView = ((RevitView)_renderingStateProvider.CurrentState.RenderedView)?.View3D;
            var transaction = _documentObserver.GetPendingTransactionClone();
            // Extends the pending transaction with the changes between the rendered view and this
            // one, so the export reflects this view's settings.
            transaction.Include(_viewDifferenceCalculator.Calculate(currentView, View3D));
            var world = new RevitExportedWorld
            {
                Geometry = _modifiableWorldTree.RootInstance,
                Materials = _modifiableMaterialsCollection.CreateSnapshot(),
                Decals = _modifiableWorldTree.Decals
            };
            
            // Progress reports are routed through the event queue. The already available progress
            // object is wrapped in a completed task.
            var synchronizedExportProgress = new SynchronizedExportProgress(Task.FromResult(exportProgress), _eventQueue);
            // The diff transaction runs to completion, because no cancellation token is passed.
            ExportedWorld exportedWorld = _transactionExecutor.ExecuteDiffTransaction(View3D, transaction, world, synchronizedExportProgress, CancellationToken.None);
            if (exportTarget == ExportTarget.VRayScene)
            {
                var document = ((RevitDocument)Document).Document;

                // Diffing from a null tree makes every model in the exported geometry count as
                // added, so scene names cover the whole model set.
                var modelDifferences = new TreeDifferences(null, exportedWorld.Geometry);
                PathedModelDefinition[] addedModels = modelDifferences.AddedModels.ToArray();

                // Rebuilt from Geometry and Materials plus the scene names. Graphics overrides are
                // applied only on the other branch.
                exportedWorld = new ExportedWorld
                {
                    Geometry = exportedWorld.Geometry,
                    Materials = exportedWorld.Materials,
                    VRaySceneNames = _vRaySceneNamesParser.CreateVRaySceneNames(document, addedModels)
                };
            }
            else
            {
                exportedWorld = _graphicsOverrideParser.ProcessGraphicsOverrides(View3D, exportedWorld);
            }

            // A transaction that needs a full export gets a fresh FlatWorldContext instead of the
            // observer's shared context.
            var context = transaction.NeedsFullExport ? new FlatWorldContext() : _documentObserver.WorldContext;
            return new FlatWorldHandle(exportedWorld, context);
        }, DispatchSource.External);
    }

    /// <summary>
    /// Reads View3D without VerifyAccess. It is called by RevitViews on the Revit side after
    /// document changes.
    /// </summary>
    public void RefreshProperties()
    {
        Name = View3D.Name;
    }

    public Task<ViewProperty[]> GetLockedPropertiesAsync()
    {
        return _dispatcher.InvokeAsync(() =>
        {
            VerifyAccess();
            return _viewEditor.GetLockedProperties(View3D);
        }, DispatchSource.External);
    }

    public async Task<(ViewProperty Property, ViewPropertySetResult Result)[]> SetAsync(ViewProperties viewProperties)
    {
        // Like ExportWorldAsync, this uses the flushing dispatcher call with the event queue,
        // because editing the view can raise queued events.
        return await _dispatcher.InvokeAndFlushAsync(_eventQueue, () =>
        {
            VerifyAccess();
            return _viewEditor.ModifyView(
                View3D,
                viewProperties.Name,
                viewProperties.Camera,
                viewProperties.SunPosition);
        }, DispatchSource.External);
    }

    /// <summary>
    /// Reading View3D here may trigger the lookup. The result is false when the document is closed
    /// or no view with this UniqueId exists.
    /// </summary>
    public bool IsValid() => View3D is { IsValidObject: true };
    /// <summary>
    /// Document access is checked first, then view validity. Either failure throws before any Revit
    /// data is read.
    /// </summary>
    public void VerifyAccess()
    {
        ((RevitDocument)Document).VerifyAccess();
        if (!IsValid())
        {
            throw new ObjectInvalidException(this);
        }
    }
}
