/*
 * Produces a new exported world from a Revit transaction of added, modified and deleted element
 * ids. It either re-exports the whole 3D view or runs a diff update that reuses the previous
 * world. The diff path first drops live camera changes and sanitizes the transaction. It then
 * widens the modified set to cover link instances, decal hosts, MEP elements and family instances
 * whose types or decals changed. Next it carries unaffected elements and materials from the old
 * world into a fresh export cache and re-parses geometry only when added or modified ids remain.
 * The transaction is mutated in place by every step and serves as their shared state. The widening
 * steps must run before PrepareExportCache, so that the ids they add are also removed from the
 * carried-over elements.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Autodesk.Revit.DB;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;
using Eltador.Threading;

namespace Eltador.Revit.Plugin.UpdateLogic;

public class RevitTransactionExecutor
{
    private readonly RevitGeometryParser _geometryParser;
    private readonly ICadDispatcher _dispatcher;

    private readonly ILogger _logger;
    private readonly RevitTransactionSanitizer _transactionSanitizer;
    /// <summary>
    /// Supplies the element id of the live camera, whose additions and modifications are stripped
    /// from diff updates.
    /// </summary>
    private readonly RevitLiveCameraObserver _liveCameraObserver;
    private readonly IMaterialSourceSelector _materialSourceSelector;

    public RevitTransactionExecutor(
        RevitTransactionSanitizer transactionSanitizer,
        RevitGeometryParser geometryParser,
        ICadDispatcher dispatcher,
        RevitLiveCameraObserver liveCameraObserver,
        IMaterialSourceSelector materialSourceSelector,
        ILogger logger)
    {
        _transactionSanitizer = transactionSanitizer;
        _geometryParser = geometryParser;
        _dispatcher = dispatcher;
        _logger = logger;
        _materialSourceSelector = materialSourceSelector;
        _liveCameraObserver = liveCameraObserver;
    }

    public RevitExportedWorld ExecuteFullUpdate(View3D view, ISynchronizedExportProgress exportProgress, CancellationToken cancellationToken)
    {
        // The long-running API scope stays entered for the whole export and is released when the
        // method returns.
        using var apiHold = _dispatcher.ApiState.EnterLongRunningScope();
        using var _ = _logger.BeginScope("---- Starting full update ----", "---- Finished full update ----");
        // A full update starts from an empty cache with a new decal cache, so nothing from an
        // earlier world is carried over.
        var exportCache = new ExportCache
        {
            Decals = new()
        };

        _geometryParser.Export(view, exportCache, exportProgress, cancellationToken);

        return exportCache.ToExportedWorld();
    }
    public RevitExportedWorld ExecuteDiffTransaction(
        View3D view,
        RevitTransaction transaction,
        RevitExportedWorld oldWorld,
        ISynchronizedExportProgress exportProgress,
        CancellationToken cancellationToken)
    {
        // With no view, or a view that is no longer valid, nothing is exported and the previous
        // world is returned unchanged.
        if (view is null || !view.IsValidObject)
        {
            return oldWorld;
        }

        // The full update enters its own long-running scope, so this branch returns before the
        // scope below is entered.
        if (transaction.NeedsFullExport)
        {
            return ExecuteFullUpdate(view, exportProgress, cancellationToken);
        }

        using var apiHold = _dispatcher.ApiState.EnterLongRunningScope();
        return ExecuteDiffTransactionInternal(
            view,
            transaction,
            oldWorld,
            exportProgress,
            cancellationToken
            );
    }

    private RevitExportedWorld ExecuteDiffTransactionInternal(
        View3D view,
        RevitTransaction transaction,
        RevitExportedWorld oldWorld,
        ISynchronizedExportProgress exportProgress,
        CancellationToken cancellationToken)
    {
        // This runs before sanitizing, so link instances that have vanished from the document are
        // recorded as deletions and take part in the steps below.
        if (transaction.NeedsLinkedProjectCheck)
        {
            ExecuteLinkedProjectCheck(transaction, view, oldWorld.Geometry);
        }

        var liveCameraId = _liveCameraObserver.RevitLiveCameraId;

        // The camera id is removed only from the added and modified sets, so camera changes alone
        // never cause a geometry export.
        if (liveCameraId is not null)
        {
            transaction.AddedElementIds.Remove(liveCameraId);
            transaction.ModifiedElementIds.Remove(liveCameraId);
        }

        _transactionSanitizer.Sanitize(transaction, view);

        // When sanitizing leaves nothing to do, the very same old world instance is returned.
        if (transaction.IsEmpty)
        {
            return oldWorld;
        }

        // Each handler adds dependent ids to the modified set. HandleDecalChanges also removes
        // entries from oldWorld.Decals, and the new cache reuses that decal cache.
        HandleLinkedProjectChanges(transaction, view);
        HandleDecalChanges(transaction, view, oldWorld.Decals);
        HandleMepChanges(transaction, view.Document);
        HandleTypeChanges(transaction, view.Document);

        // This must follow the handlers, so that every id they marked as modified is dropped from
        // the carried-over elements and materials.
        var exportCache = PrepareExportCache(transaction, oldWorld);

        // Materials among the modified ids are converted directly through the selector. They are
        // then removed from the modified set, so the geometry parser never sees them.
        void ParseModifiedMaterials()
        {
            if (!transaction.ModifiedElementIds.Any())
            {
                return;
            }

            var importedMaterials = new FilteredElementCollector(view.Document, transaction.ModifiedElementIds)
                .OfClass(typeof(Material))
                .ToElements()
                .OfType<Material>()
                .ToList();

            foreach (var material in importedMaterials)
            {
                var elementId = material.Id;
                exportCache.Materials[new ExportId(elementId)] = _materialSourceSelector.GetMaterialForWorld(material, null);
                transaction.ModifiedElementIds.Remove(elementId);
            }
        }

        // PrepareExportCache drops deleted ids that the old world never contained. If the
        // transaction then reports empty, the rebuilt cache is returned without logging or
        // parsing.
        if (transaction.IsEmpty)
        {
            return exportCache.ToExportedWorld();
        }

        using var _ = _logger.BeginScope("---- Starting diff update ----", "---- Finished diff update ----");

        ParseModifiedMaterials();

        // A change that touches only materials or deletions skips parsing. The returned cache
        // still reflects the removals made in PrepareExportCache.
        if (transaction.AddedElementIds.Any() || transaction.ModifiedElementIds.Any())
        {
            _geometryParser.Export(view, exportCache, exportProgress, cancellationToken);
        }

        return exportCache.ToExportedWorld();
    }

    /// <summary>
    /// Compares the link instances now in the document with the linked project ids reachable from
    /// the old world's root. Any id found only in the old world is passed to Delete. For example,
    /// if the old world holds links A and B but the document holds only A, then B is deleted.
    /// </summary>
    private void ExecuteLinkedProjectCheck(RevitTransaction transaction, View3D view, ExportedModelInstance rootInstance)
    {
        var exportedLinkedModelIds = new FilteredElementCollector(view.Document)
            .WhereElementIsNotElementType()
            .OfCategory(BuiltInCategory.OST_RvtLinks)
            .ToElementIds();

        var currentLinkedModelIds = GetLinkedElementIds(rootInstance.Definition);

        var deletedLinkedModelIds = currentLinkedModelIds.Except(exportedLinkedModelIds);
        transaction.Delete(deletedLinkedModelIds);
    }

    /// <summary>
    /// A sub-instance whose id belongs to a linked project contributes its LinkedProjectId and is
    /// not descended into. Every other sub-instance is searched recursively, and Distinct removes
    /// repeats.
    /// </summary>
    private IEnumerable<ElementId> GetLinkedElementIds(ExportedModelDefinition root)
    {
        var linkedElementIds = new List<ElementId>();

        foreach (var subInstance in root.SubInstances)
        {
            if (subInstance.Id.HasValue && subInstance.Id.Id is ElementIdInLinkedProject idInLinkedProject)
            {
                linkedElementIds.Add(idInLinkedProject.LinkedProjectId);
            }
            else
            {
                linkedElementIds.AddRange(GetLinkedElementIds(subInstance.Definition));
            }
        }

        return linkedElementIds.Distinct();
    }

    /// <summary>
    /// Returns null when no modified id is an MEPSystemType, and the caller then skips the MEP
    /// step.
    /// </summary>
    private LogicalOrFilter ConstructParameterFilter(Document document, HashSet<ElementId> elementIds)
    {
        var filters = new List<ElementFilter>();

        var mepSystems = new FilteredElementCollector(document, elementIds)
            .OfClass(typeof(MEPSystemType))
            .ToElementIds();

        foreach (var connectorType in mepSystems)
        {
            // Each system type yields two filters, one on the duct system type parameter and one
            // on the piping system type parameter. The OR matches either, so two modified system
            // types produce four filters.
            var evaluator = new FilterNumericEquals();
            var filterRule = new FilterElementIdRule(
                new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)),
                evaluator,
                connectorType);
            filters.Add(new ElementParameterFilter(filterRule));

            filterRule = new FilterElementIdRule(
                new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)),
                evaluator,
                connectorType);
            filters.Add(new ElementParameterFilter(filterRule));
        }

        if (filters.Count == 0)
        {
            return null;
        }

        return new LogicalOrFilter(filters);
    }

    /// <summary>
    /// Every instance of a modified FamilySymbol is marked as modified, so it is re-exported with
    /// the changed type.
    /// </summary>
    private void HandleTypeChanges(RevitTransaction transaction, Document document)
    {
        if (transaction.ModifiedElementIds.Count == 0)
        {
            return;
        }

        var changedTypeIds = new FilteredElementCollector(document, transaction.ModifiedElementIds)
            .OfClass(typeof(FamilySymbol))
            .ToElementIds();

        if (changedTypeIds.Count == 0)
        {
            return;
        }

        // One FamilyInstanceFilter per changed symbol, combined with OR, lets a single collector
        // pass find the instances of any of them.
        var typeFilter = new LogicalOrFilter(changedTypeIds.Select(familySymbolId => new FamilyInstanceFilter(document, familySymbolId)).ToList<ElementFilter>());

        var collector = new FilteredElementCollector(document)
            .WherePasses(typeFilter);

        transaction.Modify(collector.ToElementIds().ToList());
    }

    /// <summary>
    /// Non-type elements whose duct or piping system type parameter points at a modified system
    /// type are marked as modified.
    /// </summary>
    private void HandleMepChanges(RevitTransaction transaction, Document document)
    {
        if (transaction.ModifiedElementIds.Count == 0)
        {
            return;
        }

        var typeFilter = ConstructParameterFilter(document, transaction.ModifiedElementIds);

        if (typeFilter is not null)
        {
            transaction.Modify(new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .WherePasses(typeFilter)
                .ToElementIds()
                .ToList());
        }
    }

    /// <summary>
    /// Link instances whose link type was modified are marked as modified themselves, so they are
    /// re-exported.
    /// </summary>
    private void HandleLinkedProjectChanges(RevitTransaction transaction, View3D view)
    {
        var linkedProjects = LinkedProjectsWithModifiedLinkType(transaction, view.Document);
        transaction.Modify(linkedProjects);
    }

    /// <summary>
    /// The type id of each link instance in the document is checked against the modified set. The
    /// result is empty when nothing was modified.
    /// </summary>
    private HashSet<ElementId> LinkedProjectsWithModifiedLinkType(RevitTransaction transaction, Document document)
    {
        var linkedProjects = new HashSet<ElementId>();

        if (transaction.ModifiedElementIds.Count == 0)
        {
            return linkedProjects;
        }

        var exportedLinkedModels = new FilteredElementCollector(document)
            .WhereElementIsNotElementType()
            .OfCategory(BuiltInCategory.OST_RvtLinks)
            .ToElements();

        foreach (var exportedLinkedModel in exportedLinkedModels)
        {
            if (transaction.ModifiedElementIds.Contains(exportedLinkedModel.GetTypeId()))
            {
                linkedProjects.Add(exportedLinkedModel.Id);
            }
        }

        return linkedProjects;
    }

    /// <summary>
    /// Decal instances whose decal type changed are added to the modified set first. The
    /// modified-decal lookup below reads that set afterwards, so the hosts of those decals are
    /// refreshed too.
    /// </summary>
    private void HandleDecalChanges(RevitTransaction transaction, View3D view, DecalCache decals)
    {
        var decalsWithModifiedType = DecalsWithModifiedDecalType(transaction, view.Document, decals);
        transaction.Modify(decalsWithModifiedType);

        var behindAddedDecal = ElementsWithAddedDecal(transaction, view);
        var behindModifiedDecal = ElementsWithModifiedDecal(transaction, view, decals);
        var behindRemovedDecal = ElementsWithRemovedDecal(transaction, decals);

        transaction.Modify(behindAddedDecal);
        transaction.Modify(behindModifiedDecal);
        transaction.Modify(behindRemovedDecal);
    }

    /// <summary>
    /// Only element types among the modified ids are looked up in the decal cache, and each one
    /// maps to the decals that use it.
    /// </summary>
    private HashSet<ElementId> DecalsWithModifiedDecalType(
        RevitTransaction transaction,
        Document document,
        DecalCache decals)
    {
        var decalsWithChangedType = new HashSet<ElementId>();

        if (transaction.ModifiedElementIds.Count == 0)
        {
            return decalsWithChangedType;
        }

        var elementTypes = new FilteredElementCollector(document, transaction.ModifiedElementIds)
            .WhereElementIsElementType()
            .ToElementIds();

        foreach (var elementType in elementTypes)
        {
            foreach (var decal in decals.GetDecalsOfType(elementType))
            {
                decalsWithChangedType.Add(decal);
            }
        }

        return decalsWithChangedType;
    }

    private ICollection<ElementId> ElementsWithAddedDecal(RevitTransaction transaction, View3D view)
    {
        var decals = FilterForDecals(view.Document, transaction.AddedElementIds);
        return ElementsBehindDecals(view, decals);
    }

    /// <summary>
    /// Both the elements behind the decal now and the elements the cache recorded earlier are
    /// refreshed. An element the decal moved away from is therefore re-exported without it.
    /// </summary>
    private ICollection<ElementId> ElementsWithModifiedDecal(RevitTransaction transaction, View3D view, DecalCache decals)
    {
        var decalIds = FilterForDecals(view.Document, transaction.ModifiedElementIds);
        var elementsBehindNewDecals = new List<ElementId>(ElementsBehindDecals(view, decalIds));
        var elementsFormerlyBehindDecals = PreviousElementsBehindDecals(decals, transaction.ModifiedElementIds);
        elementsBehindNewDecals.AddRange(elementsFormerlyBehindDecals);
        return elementsBehindNewDecals;
    }

    private ICollection<ElementId> ElementsWithRemovedDecal(RevitTransaction transaction, DecalCache decals)
    {
        return PreviousElementsBehindDecals(decals, transaction.DeletedElementIds);
    }

    /// <summary>
    /// An empty id collection returns early, because the id-set collector constructor rejects an
    /// empty collection.
    /// </summary>
    private ICollection<ElementId> FilterForDecals(Document document, ICollection<ElementId> elementIds)
    {
        if (elementIds.Count == 0)
        {
            return Array.Empty<ElementId>();
        }
        return new FilteredElementCollector(document, elementIds).WhereIsDecal().ToElementIds();
    }
    private ICollection<ElementId> ElementsBehindDecals(View3D view, ICollection<ElementId> decalIds)
    {
        if (decalIds.Count == 0)
        {
            return Array.Empty<ElementId>();
        }

        var filter = ViewUtils.FilterForElementsBehindDecals(view.Document, view, decalIds);
        // The collector is scoped to the view, so only elements in this view are considered as
        // decal hosts.
        return new FilteredElementCollector(view.Document, view.Id).WhereElementIsNotElementType().WherePasses(filter).ToElementIds();
    }

    /// <summary>
    /// Gathers the hosts that the cache records for each id and removes the entry for that id from
    /// the cache. Because the old world and the new export cache share this cache, both see the
    /// removal.
    /// </summary>
    private ICollection<ElementId> PreviousElementsBehindDecals(DecalCache decals, ICollection<ElementId> elementIds)
    {
        var elementsBehindDecals = new List<ElementId>();
        foreach (var elementId in elementIds)
        {
            foreach (var elementBehindDecal in decals.GetElementsWithDecal(elementId))
            {
                decals.Remove(elementId);
                elementsBehindDecals.Add(elementBehindDecal);
            }
        }
        return elementsBehindDecals;
    }

    private ExportCache PrepareExportCache(RevitTransaction transaction, RevitExportedWorld oldWorld)
    {
        // Compile a lookup dictionary to determine existing elements in the world.
        // It is not feasible to search through the entire list in long projects.
        var oldElements = oldWorld.Geometry.Definition.SubInstances
            .ToDictionary(i => i.Id, i => i);

        // Copied so that pruning below leaves the old world's material dictionary intact.
        var oldMaterials = new Dictionary<ExportId, WorldGraphMaterial>(oldWorld.Materials);
        // Materials that come from a linked project are discarded when that project's link
        // instance was modified or deleted, so they are read again.
        bool IsModifiedLinkedModelElement(ExportId x)
        {
            return x.Id is ElementIdInLinkedProject linkId && HasBeenModifiedOrDeleted(linkId.LinkedProjectId);
        }

        foreach (var id in oldMaterials.Keys.Where(IsModifiedLinkedModelElement).ToList())
        {
            oldMaterials.Remove(id);
        }

        bool HasBeenModifiedOrDeleted(ElementId id)
        {
            return transaction.ModifiedElementIds.Contains(id) || transaction.DeletedElementIds.Contains(id);
        }
        // A deleted id is kept only if it removed an old element or material. Ids unknown to the
        // old world are dropped from the deleted set. For example, with deletions {5, 9} and only
        // element 5 in the old world, 5 is removed from the elements and kept, while 9 is
        // discarded.
        transaction.DeletedElementIds.RemoveWhere(elementId =>
        {
            var id = new ExportId(elementId);

            if (oldElements.Remove(id))
            {
                return false;
            }

            if (oldMaterials.Remove(id))
            {
                return false;
            }

            return true;
        });

        // Remove elements that are/will be deleted. Changed elements will be re-added when parsing the geometry.
        foreach (var elementId in transaction.ModifiedElementIds)
        {
            // Modified elements and materials are dropped here; the parser or
            // ParseModifiedMaterials adds them back.
            var id = new ExportId(elementId);
            
            oldElements.Remove(id);
            oldMaterials.Remove(id);
        }

        // The old world's decal cache is reused by reference rather than copied.
        var exportCache = new ExportCache
        {
            Decals = oldWorld.Decals
        };

        // Build new export cache from remaining elements.
        foreach (var element in oldElements)
        {
            // Keys come from a dictionary, so Add cannot meet a duplicate here.
            exportCache.Elements.Add(element.Key, element.Value);
        }

        foreach (var material in oldMaterials)
        {
            exportCache.Materials.Add(material.Key, material.Value);
        }

        return exportCache;
    }
}
