/*
 * Produces an exported world from a Revit 3D view, either by a full export or by an incremental
 * update that reuses the previous world. The incremental path runs in a fixed order. It optionally
 * checks linked projects, drops the live camera id and sanitizes the transaction. It then widens
 * the modified set with elements affected indirectly through link types, decals, MEP system types
 * and family types. Finally it seeds an ExportCache with the untouched parts of the old world,
 * refreshes changed materials directly, and runs the geometry exporter only if added or modified
 * ids remain. The transaction's id sets and the old world's decal cache are mutated along the way,
 * so each step sees the results of the earlier ones.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Eltador.Cad;
using Eltador.Cad.ExportedWorld;
using Eltador.Revit.Plugin.Export;
using Eltador.Revit.Plugin.Revit;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Eltador.Revit.Plugin.UpdateLogic
{
    /// <summary>
    /// Holds only injected collaborators and keeps no mutable state of its own between calls.
    /// </summary>
    public class RevitTransactionExecutor
    {
        /// <summary>
        /// Fills an ExportCache from the view; both the full export and the diff export go through
        /// it.
        /// </summary>
        private readonly RevitGeometryParser _exporter;
        private readonly RevitApiDispatcher _revitApiDispatcher;
        private readonly ILogger _logger;
        private readonly RevitTransactionSanitizer _transactionSanitizer;
        private readonly UIApplication _application;
        /// <summary>
        /// Supplies the id of the live camera element, which is removed from every diff before
        /// sanitizing.
        /// </summary>
        private readonly RevitLiveCameraObserver _liveCameraObserver;
        private readonly IMaterialSourceSelector _materialSourceSelector;

        public RevitTransactionExecutor(
            RevitTransactionSanitizer transactionSanitizer,
            RevitGeometryParser exporter,
            RevitApiDispatcher revitApiDispatcher,
            UIApplication application,
            RevitLiveCameraObserver liveCameraObserver,
            IMaterialSourceSelector materialSourceSelector,
            ILogger logger)
        {
            _transactionSanitizer = transactionSanitizer;
            _exporter = exporter;
            _revitApiDispatcher = revitApiDispatcher;
            _logger = logger;
            _materialSourceSelector = materialSourceSelector;
            _application = application;
            _liveCameraObserver = liveCameraObserver;
        }

        /// <summary>
        /// Builds a world from scratch with an empty DecalCache, so decal-to-element relations are
        /// rebuilt entirely by the exporter.
        /// </summary>
        public RevitExportedWorld ExecuteFullUpdate(View3D view, IExportProgress exportProgress, CancellationToken cancellationToken)
        {
            using (_revitApiDispatcher.EnterLongRunningScope())
            using (_logger.BeginScope("---- Starting full update ----", "---- Finished full update ----"))
            {
                var exportCache = new ExportCache
                {
                    Decals = new DecalCache()
                };

                // The exporter runs with the UI selection cleared; the previous selection is
                // restored afterwards.
                ExecuteWithNoSelection(() =>
                {
                    _exporter.Export(view, exportCache, exportProgress, cancellationToken);
                });

                return exportCache.ToExportedWorld();
            }
        }

        /// <summary>
        /// Returns the old world instance itself when the view is null or no longer valid, for
        /// example after it was deleted. A transaction flagged as needing a full export is
        /// redirected to ExecuteFullUpdate, which opens its own long-running scope.
        /// </summary>
        public RevitExportedWorld ExecuteDiffTransaction(View3D view, RevitTransaction transaction, RevitExportedWorld oldWorld, IExportProgress exportProgress, CancellationToken cancellationToken)
        {
            if (view == null || !view.IsValidObject)
            {
                return oldWorld;
            }

            if (transaction.NeedsFullExport)
            {
                return ExecuteFullUpdate(view, exportProgress, cancellationToken);
            }

            using (_revitApiDispatcher.EnterLongRunningScope())
            {
                return ExecuteDiffTransactionInternal(view, transaction, oldWorld, exportProgress, cancellationToken);
            }
        }

        private RevitExportedWorld ExecuteDiffTransactionInternal(View3D view, RevitTransaction transaction, RevitExportedWorld oldWorld, IExportProgress exportProgress, CancellationToken cancellationToken)
        {
            if (transaction.NeedsLinkedProjectCheck)
            {
                // Runs before sanitizing so that link instances which vanished from the document
                // are already in the deleted set when the rest of the pipeline sees it.
                ExecuteLinkedProjectCheck(transaction, view, oldWorld.Geometry);
            }

            var revitLiveCameraId = _liveCameraObserver.RevitLiveCameraId;

            if (revitLiveCameraId != null)
            {
                // Changes to the live camera element alone therefore never cause a re-export; if
                // it was the only change, the transaction may end up empty and the old world is
                // returned.
                transaction.AddedElementIds.Remove(revitLiveCameraId);
                transaction.ModifiedElementIds.Remove(revitLiveCameraId);
            }

            _transactionSanitizer.Sanitize(transaction, view);

            // An empty transaction at this point returns the old world object unchanged, without
            // building a new cache.
            if (transaction.IsEmpty)
            {
                return oldWorld;
            }

            // These handlers only add ids to the modified set. HandleDecalChanges also removes
            // entries from oldWorld.Decals, and that same DecalCache is then carried into the new
            // cache by PrepareExportCache.
            HandleLinkedProjectChanges(transaction, view);

            HandleDecalChanges(transaction, view, oldWorld.Decals);
            HandleMepChanges(transaction, view.Document);
            HandleTypeChanges(transaction, view.Document);
            // PrepareExportCache also prunes deleted ids that the old world never contained, so
            // the transaction can become empty here even though it was not empty before.
            var exportCache = PrepareExportCache(transaction, oldWorld);

            if (transaction.IsEmpty)
            {
                // After pruning, an empty transaction still yields a new world: the old world
                // minus removed elements and materials, with no export run.
                return exportCache.ToExportedWorld();
            }

            using (_logger.BeginScope("---- Starting diff update ----", "---- Finished diff update ----"))
            {
                if (transaction.ModifiedElementIds.Any())
                {
                    // Modified materials are converted directly through the material selector and
                    // taken out of the modified set. If only a material changed, the set becomes
                    // empty and the geometry export below is skipped.
                    foreach (var material in new FilteredElementCollector(view.Document, transaction.ModifiedElementIds).OfClass(typeof(Material)).ToElements().OfType<Material>().ToList())
                    {
                        var id = material.Id;
                        exportCache.Materials[new ExportId(id)] = _materialSourceSelector.GetMaterialForWorld(material, null);
                        transaction.ModifiedElementIds.Remove(id);
                    }
                }

                // The exporter is called only when ids remain for it; the cache already holds
                // every surviving old element and material.
                if (transaction.AddedElementIds.Any() || transaction.ModifiedElementIds.Any())
                {
                    ExecuteWithNoSelection(() =>
                    {
                        _exporter.Export(view, exportCache, exportProgress, cancellationToken);
                    });
                }

                return exportCache.ToExportedWorld();
            }
        }

        /// <summary>
        /// Compares the link instances in the document with the link ids referenced by the old
        /// geometry, and marks the missing ones as deleted. Example: the old world references links
        /// A and B but only A remains, so B goes into the deleted set.
        /// </summary>
        private void ExecuteLinkedProjectCheck(RevitTransaction transaction, View3D view, ExportedModelInstance rootInstance)
        {
            var allKnownExportedLinkInstanceIds = new FilteredElementCollector(view.Document).WhereElementIsNotElementType().OfCategory(BuiltInCategory.OST_RvtLinks).ToElementIds();

            var ids = GetLinkedElementIds(rootInstance.Definition);
            var deletedIds = ids.Except(allKnownExportedLinkInstanceIds);

            transaction.Delete(deletedIds);
        }

        /// <summary>
        /// Recurses depth-first. A sub-instance whose id points into a linked project contributes
        /// its link instance id and stops descent; any other sub-instance is searched through its
        /// definition. Distinct removes repeats when one link occurs several times.
        /// </summary>
        private IEnumerable<ElementId> GetLinkedElementIds(ExportedModelDefinition root)
        {
            var linkedElementIds = new List<ElementId>();

            foreach (var subInstance in root.SubInstances)
            {
                if (subInstance.Id.HasValue && subInstance.Id.Id is ElementIdInLinkedProject linkedElementeId)
                {
                    linkedElementIds.Add(linkedElementeId.LinkedProjectId);
                }
                else
                {
                    linkedElementIds.AddRange(GetLinkedElementIds(subInstance.Definition));
                }
            }

            return linkedElementIds.Distinct();
        }

        /// <summary>
        /// For each MEPSystemType among the ids, it adds two rules: one matching the piping system
        /// type parameter and one matching the duct system type parameter. Two system types
        /// therefore give four filters in the OR. It returns null when no system type is present,
        /// and the caller then skips the query.
        /// </summary>
        private LogicalOrFilter ConstructParameterFilter(Document document, HashSet<ElementId> elementIds)
        {
            var parameterFilters = new List<ElementFilter>();

            var systemTypes = new FilteredElementCollector(document, elementIds).OfClass(typeof(MEPSystemType)).ToElementIds();
            foreach (var mepSystemTypeId in systemTypes)
            {
                var filterAssemblyCode = new FilterNumericEquals();
                var filterRule = new FilterElementIdRule(new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)), filterAssemblyCode, mepSystemTypeId);
                parameterFilters.Add(new ElementParameterFilter(filterRule));

                filterRule = new FilterElementIdRule(new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)), filterAssemblyCode, mepSystemTypeId);
                parameterFilters.Add(new ElementParameterFilter(filterRule));
            }
            if (parameterFilters.Count == 0)
            {
                return null;
            }

            return new LogicalOrFilter(parameterFilters);
        }

        /// <summary>
        /// A changed FamilySymbol can alter every placed instance of that type, so all instances of
        /// the modified symbols are added to the modified set.
        /// </summary>
        private void HandleTypeChanges(RevitTransaction transaction, Document document)
        {
            if (transaction.ModifiedElementIds.Count == 0)
            {
                return;
            }

            var modifiedFamilySymbols = new FilteredElementCollector(document, transaction.ModifiedElementIds).OfClass(typeof(FamilySymbol)).ToElementIds();
            if (modifiedFamilySymbols.Count == 0)
            {
                return;
            }

            // Builds one FamilyInstanceFilter per modified symbol and combines them, so a single
            // collector pass finds instances of any of them.
            var filter = new LogicalOrFilter(modifiedFamilySymbols.Select((familySymbolId) => new FamilyInstanceFilter(document, familySymbolId)).ToList<ElementFilter>());


            var newChangedInstances = new FilteredElementCollector(document)
                .WherePasses(filter);

            transaction.Modify(newChangedInstances.ToElementIds().ToList());
        }

        /// <summary>
        /// Elements whose pipe or duct system type was modified are marked modified. Only element
        /// instances are considered, not types.
        /// </summary>
        private void HandleMepChanges(RevitTransaction transaction, Document document)
        {
            if (transaction.ModifiedElementIds.Count == 0)
            {
                return;
            }

            var filter = ConstructParameterFilter(document, transaction.ModifiedElementIds);

            if (filter != null)
            {
                var newChangedInstances = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                    .WherePasses(filter);

                transaction.Modify(newChangedInstances.ToElementIds().ToList());
            }
        }

        /// <summary>
        /// Marks link instances as modified when their link type changed, so their geometry is
        /// exported again.
        /// </summary>
        private void HandleLinkedProjectChanges(RevitTransaction transaction, View3D view)
        {
            var modifiedLinkedProjectsBecauseOfLinkType = LinkedProjectsWithModifiedLinkType(transaction, view.Document);

            transaction.Modify(modifiedLinkedProjectsBecauseOfLinkType);
        }

        private HashSet<ElementId> LinkedProjectsWithModifiedLinkType(RevitTransaction transaction, Document document)
        {
            var linkedProjectIds = new HashSet<ElementId>();

            if (transaction.ModifiedElementIds.Count == 0)
            {
                return linkedProjectIds;
            }

            var allRevitLinkInstances = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .ToElements();

            foreach (var linkInstance in allRevitLinkInstances)
            {
                // A link instance is affected when its type id, not its own id, is in the modified
                // set.
                if (transaction.ModifiedElementIds.Contains(linkInstance.GetTypeId()))
                {
                    linkedProjectIds.Add(linkInstance.Id);
                }
            }

            return linkedProjectIds;
        }

        /// <summary>
        /// The order matters. Decals whose type changed are added to the modified set first, so
        /// ElementsWithModifiedDecal then treats them as modified decals and also refreshes the
        /// elements they cover.
        /// </summary>
        private void HandleDecalChanges(RevitTransaction transaction, View3D view, DecalCache decals)
        {
            var decalsWithModifiedDecalType = DecalsWithModifiedDecalType(transaction, view.Document, decals);
            transaction.Modify(decalsWithModifiedDecalType);

            var elementsWithAddedDecal = ElementsWithAddedDecal(transaction, view);
            var elementsWithModifiedDecal = ElementsWithModifiedDecal(transaction, view, decals);
            var elementsWithRemovedDecal = ElementsWithRemovedDecal(transaction, decals);

            transaction.Modify(elementsWithAddedDecal);
            transaction.Modify(elementsWithModifiedDecal);
            transaction.Modify(elementsWithRemovedDecal);
        }

        /// <summary>
        /// Only element types among the modified ids are checked, and the cached decals of each
        /// such type are collected. Decal instances of an unmodified type are not added here.
        /// </summary>
        private HashSet<ElementId> DecalsWithModifiedDecalType(RevitTransaction transaction, Document document, DecalCache decals)
        {
            var modifiedDecals = new HashSet<ElementId>();

            if (transaction.ModifiedElementIds.Count == 0)
            {
                return modifiedDecals;
            }

            var modifiedTypeIds = new FilteredElementCollector(document, transaction.ModifiedElementIds)
                .WhereElementIsElementType()
                .ToElementIds();

            foreach (var modifiedTypeId in modifiedTypeIds)
            {
                foreach (var decalId in decals.GetDecalsOfType(modifiedTypeId))
                {
                    modifiedDecals.Add(decalId);
                }
            }

            return modifiedDecals;
        }

        /// <summary>
        /// Returns the elements that newly added decals sit on, so those elements are exported
        /// again with the decal.
        /// </summary>
        private ICollection<ElementId> ElementsWithAddedDecal(RevitTransaction transaction, View3D view)
        {
            var newDecalIds = FilterForDecals(view.Document, transaction.AddedElementIds);

            return ElementsBehindDecals(view, newDecalIds);

        }

        /// <summary>
        /// Combines the elements a modified decal covers now with the elements the cache says it
        /// covered before. An element the decal moved away from is therefore also refreshed.
        /// </summary>
        private ICollection<ElementId> ElementsWithModifiedDecal(RevitTransaction transaction, View3D view, DecalCache decals)
        {
            var modifiedDecalIds = FilterForDecals(view.Document, transaction.ModifiedElementIds);

            var elements = new List<ElementId>(ElementsBehindDecals(view, modifiedDecalIds));
            elements.AddRange(PreviousElementsBehindDecals(decals, transaction.ModifiedElementIds));

            return elements;
        }

        /// <summary>
        /// For deleted decals only the cached previous host elements are available, so those are
        /// refreshed.
        /// </summary>
        private ICollection<ElementId> ElementsWithRemovedDecal(RevitTransaction transaction, DecalCache decals)
        {
            return PreviousElementsBehindDecals(decals, transaction.DeletedElementIds);
        }

        private ICollection<ElementId> FilterForDecals(Document document, ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0)
            {
                // Returns early because a FilteredElementCollector cannot be built over an empty
                // id collection.
                return new ElementId[0];
            }

            var collector = new FilteredElementCollector(document, elementIds);
            return collector.WhereIsDecal().ToElementIds();
        }

        private ICollection<ElementId> ElementsBehindDecals(View3D view, ICollection<ElementId> decalIds)
        {
            if (decalIds.Count == 0)
            {
                return new ElementId[0];
            }

            var filter = ViewUtils.FilterForElementsBehindDecals(view.Document, view, decalIds);
            // The collector is limited to elements in the given view, and element types are
            // excluded before the decal filter is applied.
            var collector = new FilteredElementCollector(view.Document, view.Id);
            return collector.WhereElementIsNotElementType().WherePasses(filter).ToElementIds();
        }

        /// <summary>
        /// Looks up the cached host elements for each id, removes that id's entry from the shared
        /// DecalCache, and returns the hosts. Ids without cached hosts contribute nothing.
        /// </summary>
        private ICollection<ElementId> PreviousElementsBehindDecals(DecalCache decals, ICollection<ElementId> elementIds)
        {
            var result = new List<ElementId>();

            foreach (var elementId in elementIds)
            {
                foreach (var decalId in decals.GetElementsWithDecal(elementId))
                {
                    decals.Remove(elementId);
                    result.Add(decalId);
                }
            }

            return result;
        }

        private ExportCache PrepareExportCache(RevitTransaction transaction, RevitExportedWorld oldWorld)
        {
            // Keyed by the ids of the root's direct sub-instances; ToDictionary throws if two
            // sub-instances share an id.
            var oldElements = oldWorld.Geometry.Definition.SubInstances.ToDictionary(i => i.Id, i => i);
            // This is a copy, so removals here do not touch oldWorld.Materials.
            var oldMaterials = new Dictionary<ExportId, WorldGraphMaterial>(oldWorld.Materials);

            bool IdWasModifiedOrDeleted(ElementId id)
            {
                return transaction.ModifiedElementIds.Contains(id) || transaction.DeletedElementIds.Contains(id);
            }

            // Drops materials that belong to a linked project whose link instance was modified or
            // deleted.
            foreach (var exportId in oldMaterials.Keys.Where(x =>
                x.Id is ElementIdInLinkedProject elementIdInLinkedProject && IdWasModifiedOrDeleted(elementIdInLinkedProject.LinkedProjectId)
                ).ToList())
            {
                oldMaterials.Remove(exportId);
            }

            // A deleted id found in the old elements or materials is removed from that map and
            // stays in the deleted set. An id found in neither is removed from the set. Example:
            // with deletions {10, 11} and only element 10 in the old world, element 10 is dropped
            // from the map and 11 leaves the deleted set.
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

            // Modified ids are removed from both maps so the entries the exporter writes for them
            // are the only ones in the new cache.
            foreach (var id in transaction.ModifiedElementIds)
            {
                // remove instances that will be re-added during this modification
                var exportId = new ExportId(id);
                oldElements.Remove(exportId);
                oldMaterials.Remove(exportId);
            }

            // The old DecalCache is reused rather than copied, including the entries already
            // removed by the decal handling.
            var transactionExportCache = new ExportCache
            {
                Decals = oldWorld.Decals
            };
            foreach (var element in oldElements)
            {
                transactionExportCache.Elements.Add(element.Key, element.Value);
            }

            foreach (var element in oldMaterials)
            {
                transactionExportCache.Materials.Add(element.Key, element.Value);
            }

            return transactionExportCache;
        }

        /// <summary>
        /// Saves the current selection, clears it while the action runs, and restores the saved ids
        /// in finally, even when the action throws.
        /// </summary>
        private void ExecuteWithNoSelection(Action action)
        {
            var uiDocument = _application.ActiveUIDocument;
            var selectedElements = uiDocument.Selection.GetElementIds();
            uiDocument.Selection.SetElementIds(new List<ElementId>());
            try
            {
                action();
            }
            finally
            {
                uiDocument.Selection.SetElementIds(selectedElements);
            }
        }
    }
}
