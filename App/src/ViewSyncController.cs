/*
 * Keeps the exported scene of a Revit 3D view in step with the model. A full refresh runs through
 * the scheduler and exports the whole view into a new DecalScene. It then wraps the scene's
 * definitions under a synthetic root instance and pushes that root, its decals and its materials
 * to the decal provider, material registry and material applier. An incremental update starts from
 * the root and materials pushed earlier and removes entries for changed or deleted elements. It
 * widens the change set to dependent instances and painted elements, runs the mesh exporter when
 * added or modified ids remain, and applies the changes. Both export paths clear the UI selection
 * while they run and cancel a token when EltadorStopRequested fires; the UIApplication they need
 * arrives through a host callback.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace App
{
  public class ViewSyncController
  {
    /// <summary>
    /// Shared by every RunAsyncTask call in this class, for both full and incremental exports.
    /// </summary>
    private static readonly ProgressHelper.ExportProgressConfiguration ViewExportProgressConfiguration = new ProgressHelper.ExportProgressConfiguration()
    {
      InvisibleTime = TimeSpan.FromSeconds(2.0),
      ProgressThresholdToMakeVisible = 80.0
    };
    private readonly IMaterialApplier _materialApplier;
    private readonly MaterialConverter _materialConverter;
    private readonly ExportSettings _exportSettings;
    private readonly MeshExporter2 _meshExporter;
    private readonly IApiProvider _apiProvider;
    private readonly EltadorSync _eltadorSync;
    private readonly ILogger2 _logger;
    private readonly IMaterialRegistry _materialRegistry;
    private readonly IDecalProvider _decalProvider;
    private readonly IScheduler _scheduler;
    private readonly ViewFilterUpdater _viewFilterUpdater;
    private readonly IExportService2 _exportService;
    /// <summary>
    /// Not set by the constructor; it stays null until the host invokes the callback registered
    /// below, and RunWithoutSelection dereferences it.
    /// </summary>
    private UIApplication _uiApplication;

    public ViewSyncController(IScheduler scheduler, EltadorSync eltadorSync, ViewFilterUpdater viewFilterUpdater, IDecalProvider decalProvider, IMaterialRegistry materialRegistry, IApiProvider apiProvider, MeshExporter2 meshExporter, IMaterialApplier materialApplier, ApplicationHost host, MaterialConverter materialConverter, ExportSettings exportSettings, IExportService2 exportService, ILogger2 logger)
    {
      this._scheduler = scheduler;
      this._eltadorSync = eltadorSync;
      this._viewFilterUpdater = viewFilterUpdater;
      this._decalProvider = decalProvider;
      this._materialRegistry = materialRegistry;
      this._apiProvider = apiProvider;
      this._meshExporter = meshExporter;
      this._materialApplier = materialApplier;
      this._materialConverter = materialConverter;
      this._exportSettings = exportSettings;
      this._exportService = exportService;
      this._logger = logger;
      // This callback is the only place _uiApplication gets a value.
      host.RegisterUIApplicationCallback(new Action<UIApplication>(this.OnUIApplicationChanged));
    }

    public void RefreshView(View3D inputView)
    {
      // Queues the full refresh on the scheduler, which supplies the ExportResult handed to the
      // two-argument overload.
      this._scheduler.RunAsyncTask(result => this.RefreshView(inputView, result), ViewSyncController.ViewExportProgressConfiguration);
    }

    /// <summary>
    /// The cancel handler is removed in the outer finally, so it never stays subscribed after this
    /// call, even when the export throws.
    /// </summary>
    public void RefreshView(View3D inputView, ExportResult result)
    {
      CancellationTokenSource cancellationSource = new CancellationTokenSource();
      EventHandler onStopRequested = (sender, e) => cancellationSource.Cancel();
      this._apiProvider.EltadorStopRequested += onStopRequested;
      try
      {
        using (this._logger.WithStartMessage(EmbeddedStrings.GetString(6767), EmbeddedStrings.GetString(6828)))
        {
          // Paired with EndExport in the inner finally, so EndExport is still reached when
          // ExportViewToScene throws.
          this._exportService.BeginExport();
          try
          {
            this.RunWithoutSelection(() => this.ExportViewToScene(inputView, result, cancellationSource.Token));
          }
          finally
          {
            // EndExport runs on a background task after WaitForRenderedFrames, so this method
            // returns without waiting for rendering and EndExport happens after it has returned.
            Task.Run(() =>
            {
              this.WaitForRenderedFrames();
              this._exportService.EndExport();
            });
          }
        }
      }
      finally
      {
        this._apiProvider.EltadorStopRequested -= onStopRequested;
      }
    }

    /// <summary>
    /// Starts from a new scene with an empty decal registry, so the provider's decals are replaced
    /// rather than merged; the provider, registry and applier are then updated in that order.
    /// </summary>
    private void ExportViewToScene(View3D inputView, ExportResult result, CancellationToken cancellationToken)
    {
      DecalScene scene = new DecalScene() { Decals = new DecalRegistry() };
      this._meshExporter.ExportView(inputView, scene, result, cancellationToken);
      ComponentInstance rootInstance = this.CreateSpecialRootInstance(scene);
      Dictionary<ElementKey, EltadorMaterial> materials = scene.Materials;
      this._decalProvider.Update(rootInstance);
      this._decalProvider.Decals = scene.Decals;
      this._materialRegistry.Update(materials);
      this._materialApplier.ApplyScene(rootInstance, materials, true);
    }

    public void UpdateElement(View3D inputView, ElementChangeTracker changes)
    {
      // A null or deleted view ends the call with no work.
      if (inputView == null || !inputView.IsValidObject)
        return;
      if (changes.NeedsFullExport)
      {
        this.RefreshView(inputView);
        return;
      }
      // Drops the camera element from the added and modified sets so that its changes are not
      // exported as geometry.
      ElementId cameraElementId = this._eltadorSync.CameraElementId;
      if (cameraElementId != null)
      {
        changes.AddedElementIds.Remove(cameraElementId);
        changes.ModifiedElementIds.Remove(cameraElementId);
      }
      this._viewFilterUpdater.RefreshViewElements(changes, inputView);
      if (!changes.HasChanges)
        return;
      // Widening must happen before CreateChangedScene, which removes the cached definition of
      // every modified id so it can be exported again.
      this.MarkTypeInstancesModified(changes, inputView);
      this.MarkDecalChanges(changes, inputView, this._decalProvider.Decals);
      DecalScene scene = this.CreateChangedScene(changes);
      // CreateChangedScene drops deleted ids that had no cached definition or material, so
      // deleting only never-exported elements can leave nothing to do.
      if (!changes.HasChanges)
        return;
      using (this._logger.WithStartMessage(EmbeddedStrings.GetString(6889), EmbeddedStrings.GetString(6950)))
      {
        // Runs before the export because it converts modified materials directly and removes them
        // from ModifiedElementIds, leaving only geometry ids for the exporter.
        this.ApplyMaterialOverrides(inputView, changes, scene);
        // When only materials changed, no export runs and the cached definitions are applied with
        // the updated materials.
        if (changes.AddedElementIds.Any() || changes.ModifiedElementIds.Any())
        {
          CancellationTokenSource cancellationSource = new CancellationTokenSource();
          EventHandler onStopRequested = (sender, e) => cancellationSource.Cancel();
          this._apiProvider.EltadorStopRequested += onStopRequested;
          try
          {
            // The stop handler stays subscribed only while RunAsyncTask is being called, and the
            // selection is restored when that call returns.
            this.RunWithoutSelection(() => this._scheduler.RunAsyncTask(result => this._meshExporter.ExportView(inputView, scene, result, cancellationSource.Token), ViewSyncController.ViewExportProgressConfiguration));
          }
          finally
          {
            this._apiProvider.EltadorStopRequested -= onStopRequested;
          }
        }
        // The root is rebuilt from the cached definitions left in the scene plus any the exporter
        // added, and is passed to ApplyChanges instead of ApplyScene.
        ComponentInstance rootInstance = this.CreateSpecialRootInstance(scene);
        Dictionary<ElementKey, EltadorMaterial> materials = scene.Materials;
        this._decalProvider.Update(rootInstance);
        this._decalProvider.Decals = scene.Decals;
        this._materialRegistry.Update(materials);
        this._materialApplier.ApplyChanges(rootInstance, materials);
      }
    }

    /// <summary>
    /// The collector over the modified ids keeps only Material elements; each one is converted with
    /// the active material selection and overwrites any cached entry under its id.
    /// </summary>
    private void ApplyMaterialOverrides(View3D inputView, ElementChangeTracker changes, DecalScene scene)
    {
      if (!changes.ModifiedElementIds.Any())
        return;
      MaterialSelection materialSelection = this._exportSettings.MaterialSelection.ActiveValue;
      List<Material> changedMaterials = new FilteredElementCollector(inputView.Document, changes.ModifiedElementIds).OfClass(typeof(Material)).ToElements().OfType<Material>().ToList();
      foreach (Material material in changedMaterials)
      {
        ElementId materialId = material.Id;
        EltadorMaterial materialData = this._materialConverter.ConvertMaterial(material, materialSelection, null);
        scene.Materials[new ElementKey(materialId)] = materialData;
        changes.ModifiedElementIds.Remove(materialId);
      }
    }

    private void MarkTypeInstancesModified(ElementChangeTracker changes, View3D inputView)
    {
      HashSet<ElementId> instanceIds = this.CollectInstancesOfModifiedTypes(changes, inputView.Document);
      changes.RecordModified(instanceIds);
    }

    /// <summary>
    /// Adds each non-type element of the one category whose type id is modified; e.g. if type 42 is
    /// modified and instances 100 and 101 use it, both are returned.
    /// </summary>
    private HashSet<ElementId> CollectInstancesOfModifiedTypes(ElementChangeTracker changes, Document document)
    {
      HashSet<ElementId> instanceIds = new HashSet<ElementId>();
      if (changes.ModifiedElementIds.Count == 0)
        return instanceIds;
      foreach (Element element in new FilteredElementCollector(document).WhereElementIsNotElementType().OfCategory((BuiltInCategory) (-2001352)).ToElements())
      {
        if (changes.ModifiedElementIds.Contains(element.GetTypeId()))
          instanceIds.Add(element.Id);
      }
      return instanceIds;
    }

    /// <summary>
    /// Decal ids are recorded first, so CollectModifiedInView, which reads ModifiedElementIds,
    /// already includes them.
    /// </summary>
    private void MarkDecalChanges(ElementChangeTracker changes, View3D inputView, DecalRegistry decals)
    {
      HashSet<ElementId> decalIds = this.CollectDecalsOfModifiedTypes(changes, inputView.Document, decals);
      changes.RecordModified(decalIds);
      ICollection<ElementId> addedIds = this.CollectAddedInView(changes, inputView);
      ICollection<ElementId> modifiedIds = this.CollectModifiedInView(changes, inputView, decals);
      ICollection<ElementId> deletedIds = this.CollectPaintedOfDeleted(changes, decals);
      changes.RecordModified(addedIds);
      changes.RecordModified(modifiedIds);
      changes.RecordModified(deletedIds);
    }

    /// <summary>
    /// Restricting the collector to the modified ids and to element types keeps only modified
    /// types; the HashSet removes duplicates when several types share decal elements.
    /// </summary>
    private HashSet<ElementId> CollectDecalsOfModifiedTypes(ElementChangeTracker changes, Document document, DecalRegistry decals)
    {
      HashSet<ElementId> decalIds = new HashSet<ElementId>();
      if (changes.ModifiedElementIds.Count == 0)
        return decalIds;
      foreach (ElementId typeId in new FilteredElementCollector(document, changes.ModifiedElementIds).WhereElementIsElementType().ToElementIds())
      {
        foreach (ElementId decalId in decals.GetDecalElements(typeId))
          decalIds.Add(decalId);
      }
      return decalIds;
    }

    /// <summary>
    /// Keeps only added ids that pass FilterExisting and then the view's bounding-box filter.
    /// </summary>
    private ICollection<ElementId> CollectAddedInView(ElementChangeTracker changes, View3D inputView)
    {
      ICollection<ElementId> existingIds = this.FilterExisting(inputView.Document, changes.AddedElementIds);
      return this.FilterInView(inputView, existingIds);
    }

    /// <summary>
    /// Besides the modified ids still present in the view, adds the elements painted by decals that
    /// are being modified, so those surfaces are exported again.
    /// </summary>
    private ICollection<ElementId> CollectModifiedInView(ElementChangeTracker changes, View3D inputView, DecalRegistry decals)
    {
      ICollection<ElementId> existingIds = this.FilterExisting(inputView.Document, changes.ModifiedElementIds);
      List<ElementId> list = new List<ElementId>(this.FilterInView(inputView, existingIds));
      list.AddRange(this.ReleasePaintedElements(decals, changes.ModifiedElementIds));
      return list;
    }

    private ICollection<ElementId> CollectPaintedOfDeleted(ElementChangeTracker changes, DecalRegistry decals)
    {
      return this.ReleasePaintedElements(decals, changes.DeletedElementIds);
    }

    /// <summary>
    /// Returns early on an empty set because the Revit collector constructor rejects an empty id
    /// collection.
    /// </summary>
    private ICollection<ElementId> FilterExisting(Document document, ICollection<ElementId> elementIds)
    {
      if (elementIds.Count == 0)
        return new ElementId[0];
      return FilteredElementCollectorExtensions.FilterNonNegativeParameter(new FilteredElementCollector(document, elementIds)).ToElementIds();
    }

    /// <summary>
    /// Same empty guard; the collector is limited to elements visible in the view and then to the
    /// bounding-box filter built for these ids.
    /// </summary>
    private ICollection<ElementId> FilterInView(View3D inputView, ICollection<ElementId> elementIds)
    {
      if (elementIds.Count == 0)
        return new ElementId[0];
      ElementFilter filter = ViewHelpers.BuildBoundingBoxFilter(inputView.Document, inputView, elementIds);
      return new FilteredElementCollector(inputView.Document, inputView.Id).WhereElementIsNotElementType().WherePasses(filter).ToElementIds();
    }

    /// <summary>
    /// For each id, every element it painted is returned and its decal entry is removed from the
    /// registry; e.g. a decal on two walls yields both wall ids.
    /// </summary>
    private ICollection<ElementId> ReleasePaintedElements(DecalRegistry decals, ICollection<ElementId> elementIds)
    {
      List<ElementId> list = new List<ElementId>();
      foreach (ElementId elementId in elementIds)
      {
        foreach (ElementId paintedId in decals.GetPaintedElements(elementId))
        {
          decals.RemoveDecal(elementId);
          list.Add(paintedId);
        }
      }
      return list;
    }

    /// <summary>
    /// Starts from the cached root's sub-instance definitions and a copy of all registered
    /// materials, removes what must be exported again, and returns the rest as a scene that reuses
    /// the current decal registry.
    /// </summary>
    private DecalScene CreateChangedScene(ElementChangeTracker changes)
    {
      Dictionary<ElementKey, ComponentDefinition> definitions = this._decalProvider.RootInstance.Definition.SubInstances.ToDictionary(instance => instance.Id, instance => instance.Definition);
      Dictionary<ElementKey, EltadorMaterial> materials = new Dictionary<ElementKey, EltadorMaterial>(this._materialRegistry.AllMaterials);
      // Materials from a linked project whose link element was modified or deleted are dropped;
      // ToList prevents changing the dictionary while enumerating its keys.
      foreach (ElementKey key in materials.Keys.Where(key => ViewSyncController.MatchesLinkedProject(changes, key)).ToList())
        materials.Remove(key);
      // Because of the short-circuit, a deleted id found in definitions is removed only there and
      // stays in the deleted set; an id found in neither dictionary is removed from the deleted
      // set.
      changes.DeletedElementIds.RemoveWhere(deletedId =>
      {
        ElementKey key = new ElementKey(deletedId);
        return !definitions.Remove(key) && !materials.Remove(key);
      });
      foreach (ElementId modifiedElementId in changes.ModifiedElementIds)
      {
        ElementKey key = new ElementKey(modifiedElementId);
        definitions.Remove(key);
        materials.Remove(key);
      }
      DecalRegistry decals = this._decalProvider.Decals;
      DecalScene scene = new DecalScene() { Decals = decals };
      foreach (KeyValuePair<ElementKey, ComponentDefinition> pair in definitions)
        scene.Elements.Add(pair.Key, pair.Value);
      foreach (KeyValuePair<ElementKey, EltadorMaterial> pair in materials)
        scene.Materials.Add(pair.Key, pair.Value);
      return scene;
    }

    /// <summary>
    /// Returns true only for a LinkedElementKey whose LinkedProjectId is modified or deleted; any
    /// other key returns false.
    /// </summary>
    private static bool MatchesLinkedProject(ElementChangeTracker changes, ElementKey key)
    {
      object id = key.Id;
      if (id is LinkedElementKey)
      {
        LinkedElementKey linkedKey = (LinkedElementKey) id;
        return ViewSyncController.IsElementChanged(changes, linkedKey.LinkedProjectId);
      }
      return false;
    }

    private static bool IsElementChanged(ElementChangeTracker changes, ElementId elementId)
    {
      if (!changes.ModifiedElementIds.Contains(elementId))
        return changes.DeletedElementIds.Contains(elementId);
      return true;
    }

    /// <summary>
    /// Each instance takes its definition's Id, which CreateChangedScene later uses as the key when
    /// it reads the sub-instances back.
    /// </summary>
    private ComponentInstance CreateSpecialRootInstance(DecalScene scene)
    {
      ComponentInstance[] subInstances = scene.Elements.Values.Select(definition => new ComponentInstance() { Definition = definition, Transformation = mat4.Identity, IsLayerVisible = true, IsVisible = true, Id = definition.Id }).ToArray();
      ComponentDefinition rootDefinition = new ComponentDefinition() { Id = ElementKey.SpecialRootDefinition, SubInstances = subInstances };
      return new ComponentInstance() { Id = ElementKey.SpecialRootInstance, IsVisible = true, IsLayerVisible = true, Transformation = MeshExporter2.WorldTransformation, Definition = rootDefinition };
    }

    /// <summary>
    /// Passes 2 as the frame count; if API access is null the wait is skipped and EndExport follows
    /// at once.
    /// </summary>
    private void WaitForRenderedFrames()
    {
      using (ApiAccess apiAccess = this._apiProvider.RequestApiAccess())
      {
        if (apiAccess == null)
          return;
        apiAccess.Api.Eltador_WaitForNumFramesRendered(apiAccess.Instance, 2UL);
      }
    }

    /// <summary>
    /// Restores the saved selection in finally, so it comes back even when the action throws; this
    /// needs the UI callback to have run and a document to be active.
    /// </summary>
    private void RunWithoutSelection(Action action)
    {
      UIDocument uiDocument = this._uiApplication.ActiveUIDocument;
      ICollection<ElementId> selectedIds = uiDocument.Selection.GetElementIds();
      uiDocument.Selection.SetElementIds(new List<ElementId>());
      try
      {
        action();
      }
      finally
      {
        uiDocument.Selection.SetElementIds(selectedIds);
      }
    }

    private void OnUIApplicationChanged(UIApplication uiApplication)
    {
      this._uiApplication = uiApplication;
    }
  }
}
