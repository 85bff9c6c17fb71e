/*
 * Exports the geometry and materials of a Revit 3D view to an export context, either as a complete
 * scene or as an incremental update driven by an element change set. A full export builds a fresh
 * painting document and wraps its elements in a root instance. It publishes that instance and
 * stores it, with its decals and materials, in the decal source and material store. An incremental
 * export reads that stored state back and widens the change set to linked, decal, MEP-system and
 * family-symbol dependents. It then drops changed entries from a copy of the stored state,
 * re-exports only added and modified elements, and republishes. The stored root instance, decal
 * registry and material cache are therefore shared between successive calls.
 */
namespace MaterialConversion
{
    using System;
    using System.Linq;
    using System.Threading;
    using System.Collections.Generic;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using GlmSharp;

    public class ViewExporter
    {
        private readonly MaterialConverter materialConverter;
        
        private readonly SceneExporter sceneExporter;
        
        private readonly Logger logger;
        
        private readonly MaterialStore materialStore;
        
        /// <summary>
        /// Holds the root instance and decal registry written by the last export; the incremental
        /// path reads both back as its starting point.
        /// </summary>
        private readonly IDecalSource decalSource;
        
        /// <summary>
        /// Narrows a change set to the view before the dependents are added; the change set may be
        /// empty afterwards.
        /// </summary>
        private readonly ViewFilter viewFilter;
        
        private readonly UIApplication uiApplication;
        
        public ViewExporter(
            ViewFilter viewFilter,
            IDecalSource decalSource,
            MaterialStore materialStore,
            SceneExporter sceneExporter,
            MaterialConverter materialConverter,
            UIApplication uiApplication,
            Logger logger
        ) => (this.viewFilter, this.decalSource, this.materialStore, this.sceneExporter, this.materialConverter, this.logger, this.uiApplication) = (viewFilter, decalSource, materialStore, sceneExporter, materialConverter, logger, uiApplication);

        /// <summary>
        /// Rebuilds the whole scene between BeginUpdate and EndUpdate inside a logging scope, with
        /// the UI selection emptied while the scene is exported and published.
        /// </summary>
        public void ExportFullGeometry(
            View3D view,
            IViewRequest exportContext,
            CancellationToken cancellationToken)
        {
            using (logger.BeginScope(
                "Fully update scene",
                "Initializes the session's scene geometry and materials, updating all elements"))
            {
                exportContext.BeginUpdate();

                RunWithEmptySelection(() =>
                {
                    // A new decal registry is used here, so no decal entries from an earlier
                    // export are carried into the full scene.
                    var paintingDocument = new PaintingDocument { Decals = new DecalRegistry() };

                    sceneExporter.ExportScene(
                        view,
                        paintingDocument,
                        exportContext,
                        cancellationToken);

                    // The elements the scene exporter put into the document become the direct
                    // children of a single root instance.
                    var rootInstance = BuildRootInstance(paintingDocument);

                    var materials = paintingDocument.Materials;

                    exportContext.PublishGeometry(
                        new GeometryPayload
                        {
                            Geometry = rootInstance,
                            Materials = new MaterialMap(materials)
                        });

                    // Stores the new root, decals and materials so that a later ExportChanges call
                    // can start from this exact state.
                    decalSource.Update(rootInstance);
                    decalSource.Decals = paintingDocument.Decals;
                    materialStore.Update(materials);
                });

                exportContext.EndUpdate();
            }
        }

        /// <summary>
        /// Applies a change set to the previously exported scene; ExportFullGeometry takes over
        /// when the change set asks for it. The steps run in a fixed order: link removal, view
        /// filtering, widening with dependents, document rebuild, material replacement, geometry
        /// export and publish.
        /// </summary>
        public void ExportChanges(
            View3D view,
            ElementChangeSet changeSet,
            IViewRequest exportContext,
            CancellationToken cancellationToken)
        {
            // A null or no-longer-valid view returns before BeginUpdate, so nothing is published
            // and no update is opened.
            if (view == null
                || !view.IsValidObject)
            {
                return;
            }

            if (changeSet.NeedsFullExport)
            {
                ExportFullGeometry(
                    view,
                    exportContext,
                    cancellationToken);
                return;
            }

            // Previously exported links that no longer exist in the document are recorded as
            // deleted before filtering and the document rebuild see the change set.
            if (changeSet.NeedsLinkedProjectCheck)
            {
                RemoveMissingLinkedProjects(
                    changeSet,
                    view);
            }

            viewFilter.FilterView(
                changeSet,
                view);

            // When filtering leaves nothing to do, the method returns before any dependents are
            // collected or any update is opened.
            if (changeSet.IsEmpty)
            {
                return;
            }

            // Each of these steps adds the ids of elements that depend on a modified or deleted id
            // to the modified set, so their geometry is exported again.
            AddInstancesOfModifiedLinkTypes(
                changeSet,
                view);

            AddDecalChanges(
                changeSet,
                view,
                decalSource.Decals);

            AddElementsOfModifiedMepSystemTypes(
                changeSet,
                view.Document);

            AddInstancesOfModifiedFamilySymbols(
                changeSet,
                view.Document);


            // Removes deleted and modified entries from a copy of the stored scene; deleted ids
            // that matched nothing stored are dropped from the change set here.
            var elementBundle =
                BuildIncrementalDocument(
                    changeSet);

            // Checked again because BuildIncrementalDocument can empty the deleted set, which may
            // leave the change set with nothing in it.
            if (changeSet.IsEmpty)
            {
                return;
            }

            using (logger.BeginScope(
                "Update scene",
                "Initializes the session's scene geometry and materials"))
            {
                exportContext.BeginUpdate();

                // Runs before the geometry check because it removes material ids from the modified
                // set; a change to materials alone then skips the scene export.
                ReplaceModifiedMaterials();

                if (changeSet.AddedElementIds.Any()
                    || changeSet.ModifiedElementIds.Any())
                {
                    RunWithEmptySelection(
                        ExportBundleGeometry);
                }

                // Built from the incremental document after the export, so the root holds the
                // kept, re-exported and newly added elements together.
                var rootInstance = BuildRootInstance(elementBundle);
                var materials = elementBundle.Materials;

                decalSource.Update(rootInstance);
                decalSource.Decals = elementBundle.Decals;

                materialStore.Update(materials);

                exportContext.PublishGeometry(
                    new GeometryPayload
                    {
                        Geometry = rootInstance,
                        Materials = new MaterialMap(materials)
                    });

                exportContext.EndUpdate();
            }

            // Passed as the action to RunWithEmptySelection; it exports into the incremental
            // document, filling the entries that BuildIncrementalDocument removed.
            void ExportBundleGeometry()
            {
                sceneExporter.ExportScene(view, elementBundle, exportContext, cancellationToken);
            }

            // Converts each modified Material again, stores the result in the incremental document
            // under its element key and takes its id out of the modified set. That id was removed
            // from the copied materials in BuildIncrementalDocument.
            void ReplaceModifiedMaterials()
            {
                if (!changeSet.ModifiedElementIds.Any())
                {
                    return;
                }

                // The collector is restricted to the modified ids, so only materials that are
                // themselves in the change set are converted again.
                var modifiedMaterials = new FilteredElementCollector(view.Document, changeSet.ModifiedElementIds)
                    .OfClass(typeof(Material))
                    .ToElements()
                    .OfType<Material>()
                    .ToList();

                foreach (var material in modifiedMaterials)
                {
                    var materialId = material.Id;
                    var materialResult = materialConverter.ConvertMaterial(material, null);
                    elementBundle.Materials[new ElementKey(materialId)] = materialResult;
                    // Removal goes through the change set while the loop runs over the separately
                    // built list of materials.
                    changeSet.ModifiedElementIds.Remove(materialId);
                }
            }
        }

        /// <summary>
        /// Compares the linked project ids in the stored root tree with the RVT link instances now
        /// in the document. For example, if the tree references links 10 and 11 but only 10
        /// remains, 11 is recorded as deleted.
        /// </summary>
        private void RemoveMissingLinkedProjects(ElementChangeSet changeSet, View3D view)
        {
            ICollection<ElementId> linkInstanceIds = new FilteredElementCollector(view.Document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .ToElementIds();

            var missingLinkIds = CollectLinkedProjectIds(decalSource.RootInstance.Definition).Except(linkInstanceIds);

            changeSet.RecordDeleted(missingLinkIds);
        }

        /// <summary>
        /// Walks the definition tree depth first and takes the linked project id from each linked
        /// instance without descending below it. Non-linked instances are searched recursively, and
        /// Distinct removes repeats at every level.
        /// </summary>
        private IEnumerable<ElementId> CollectLinkedProjectIds(ElementDefinition definition)
        {
            var linkedProjectIds = new List<ElementId>();

            foreach (var instance in definition.SubInstances)
            {
                if (instance.Id.IsLinked && instance.Id.Id is LinkedElementKey linkedKey)
                {
                    linkedProjectIds.Add(linkedKey.LinkedProjectId);
                    continue;
                }

                linkedProjectIds.AddRange(CollectLinkedProjectIds(instance.Definition));
            }

            return linkedProjectIds.Distinct();
        }

        /// <summary>
        /// Builds two parameter rules for each MEPSystemType among the ids, one matching the duct
        /// system type parameter and one matching the piping system type parameter, and ORs them
        /// together. For example, two system types yield four filters. It returns null when none
        /// are found, so callers test for null rather than receive an empty OR filter.
        /// </summary>
        private LogicalOrFilter BuildMepSystemTypeFilter(Document document, HashSet<ElementId> elementIds)
        {
            var filters = new List<ElementFilter>();

            var systemTypeIds = new FilteredElementCollector(document, elementIds)
                .OfClass(typeof(MEPSystemType))
                .ToElementIds();

            foreach (var systemTypeId in systemTypeIds)
            {
                // One equality evaluator is shared by both rules of the same system type.
                var evaluator = new FilterNumericEquals();

                var rule = new FilterElementIdRule(
                    new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_DUCT_SYSTEM_TYPE_PARAM)),
                    evaluator,
                    systemTypeId);
                filters.Add(new ElementParameterFilter(rule));

                rule = new FilterElementIdRule(
                    new ParameterValueProvider(new ElementId(BuiltInParameter.RBS_PIPING_SYSTEM_TYPE_PARAM)),
                    evaluator,
                    systemTypeId);
                filters.Add(new ElementParameterFilter(rule));
            }

            if (filters.Count == 0)
            {
                return null;
            }

            return new LogicalOrFilter(filters);
        }

        /// <summary>
        /// Adds every family instance of a modified FamilySymbol to the modified set, because a
        /// change to the type alters the geometry of its instances.
        /// </summary>
        private void AddInstancesOfModifiedFamilySymbols(ElementChangeSet changeSet, Document document)
        {
            // The early returns keep empty id sets from reaching the id-restricted collector and
            // the OR filter.
            if (changeSet.ModifiedElementIds.Count == 0)
            {
                return;
            }

            ICollection<ElementId> symbolIds = new FilteredElementCollector(document, changeSet.ModifiedElementIds)
                .OfClass(typeof(FamilySymbol))
                .ToElementIds();

            if (symbolIds.Count == 0)
            {
                return;
            }

            var symbolFilter = new LogicalOrFilter(
                symbolIds.Select(symbolId => new FamilyInstanceFilter(document, symbolId)).ToList<ElementFilter>());

            var collector = new FilteredElementCollector(document).WherePasses(symbolFilter);

            changeSet.RecordModified(collector.ToElementIds().ToList());
        }

        /// <summary>
        /// Adds every non-type element whose duct or piping system type parameter equals a modified
        /// MEP system type.
        /// </summary>
        private void AddElementsOfModifiedMepSystemTypes(ElementChangeSet changeSet, Document document)
        {
            if (changeSet.ModifiedElementIds.Count == 0)
            {
                return;
            }

            var systemTypeFilter = BuildMepSystemTypeFilter(document, changeSet.ModifiedElementIds);

            if (systemTypeFilter != null)
            {
                changeSet.RecordModified(new FilteredElementCollector(document)
                    .WhereElementIsNotElementType()
                    .WherePasses(systemTypeFilter)
                    .ToElementIds()
                    .ToList());
            }
        }

        /// <summary>
        /// Adds the link instances whose link type was modified to the modified set.
        /// </summary>
        private void AddInstancesOfModifiedLinkTypes(ElementChangeSet changeSet, View3D view)
        {
            var linkInstanceIds = CollectInstancesOfModifiedLinkTypes(changeSet, view.Document);
            changeSet.RecordModified(linkInstanceIds);
        }

        /// <summary>
        /// Tests each RVT link instance's type id against the modified set. For example, if link
        /// type 100 is modified and instances 200 and 201 use it, both 200 and 201 are returned.
        /// </summary>
        private HashSet<ElementId> CollectInstancesOfModifiedLinkTypes(ElementChangeSet changeSet, Document document)
        {
            var linkInstanceIds = new HashSet<ElementId>();

            if (changeSet.ModifiedElementIds.Count == 0)
            {
                return linkInstanceIds;
            }

            var linkInstances = new FilteredElementCollector(document)
                .WhereElementIsNotElementType()
                .OfCategory(BuiltInCategory.OST_RvtLinks)
                .ToElements();

            foreach (var linkInstance in linkInstances)
            {
                if (changeSet.ModifiedElementIds.Contains(linkInstance.GetTypeId()))
                {
                    linkInstanceIds.Add(linkInstance.Id);
                }
            }

            return linkInstanceIds;
        }

        /// <summary>
        /// Gathers four groups of element ids into the modified set: instances of modified decal
        /// types, added elements visible in the view, modified elements visible in the view, and
        /// elements painted by modified or deleted elements. The last two groups come from
        /// TakePaintedElements, which also removes entries from the registry it is given.
        /// </summary>
        private void AddDecalChanges(ElementChangeSet changeSet, View3D view, DecalRegistry decals)
        {
            var decalTypeElementIds = CollectElementsOfModifiedDecalTypes(changeSet, view.Document, decals);
            changeSet.RecordModified(decalTypeElementIds);

            var addedIds = CollectAddedElementsInView(changeSet, view);
            var modifiedIds = CollectModifiedElementsInView(changeSet, view, decals);
            var paintedIds = CollectElementsPaintedByDeleted(changeSet, decals);

            changeSet.RecordModified(addedIds);
            changeSet.RecordModified(modifiedIds);
            changeSet.RecordModified(paintedIds);
        }

        /// <summary>
        /// Looks up, in the decal registry, the elements of each modified element type.
        /// </summary>
        private HashSet<ElementId> CollectElementsOfModifiedDecalTypes(ElementChangeSet changeSet, Document document, DecalRegistry decals)
        {
            var elementIds = new HashSet<ElementId>();

            if (changeSet.ModifiedElementIds.Count == 0)
            {
                return elementIds;
            }

            // WhereElementIsElementType keeps only the type elements from the modified ids;
            // instance ids are not looked up in the registry.
            var typeIds = new FilteredElementCollector(document, changeSet.ModifiedElementIds)
                .WhereElementIsElementType()
                .ToElementIds();

            foreach (var typeId in typeIds)
            {
                foreach (var elementId in decals.GetElementsOfDecalType(typeId))
                {
                    elementIds.Add(elementId);
                }
            }

            return elementIds;
        }

        /// <summary>
        /// Keeps the added ids that pass the exportable filter and then the view visibility filter.
        /// </summary>
        private ICollection<ElementId> CollectAddedElementsInView(ElementChangeSet changeSet, View3D view)
        {
            var exportableIds = FilterExportable(view.Document, changeSet.AddedElementIds);
            return FilterVisibleInView(view, exportableIds);
        }

        /// <summary>
        /// Keeps the modified ids that are exportable and visible in the view, and adds the
        /// elements they painted, taken from the registry.
        /// </summary>
        private ICollection<ElementId> CollectModifiedElementsInView(ElementChangeSet changeSet, View3D view, DecalRegistry decals)
        {
            var exportableIds = FilterExportable(view.Document, changeSet.ModifiedElementIds);
            var elementIds = new List<ElementId>(FilterVisibleInView(view, exportableIds));
            elementIds.AddRange(TakePaintedElements(decals, changeSet.ModifiedElementIds));
            return elementIds;
        }

        private ICollection<ElementId> CollectElementsPaintedByDeleted(ElementChangeSet changeSet, DecalRegistry decals)
        {
            return TakePaintedElements(decals, changeSet.DeletedElementIds);
        }

        /// <summary>
        /// An empty input returns an empty array instead of building a collector from an empty id
        /// set.
        /// </summary>
        private ICollection<ElementId> FilterExportable(Document document, ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0)
            {
                return new ElementId[0];
            }

            return CollectorFilters.WhereExportable(new FilteredElementCollector(document, elementIds)).ToElementIds();
        }

        /// <summary>
        /// Returns the non-type elements that the view's collector sees and that pass a filter
        /// built from the view and the given ids.
        /// </summary>
        private ICollection<ElementId> FilterVisibleInView(View3D view, ICollection<ElementId> elementIds)
        {
            if (elementIds.Count == 0)
            {
                return new ElementId[0];
            }

            ElementFilter boundingBoxFilter = ViewSectionTools.BuildBoundingBoxFilter(view.Document, view, elementIds);

            return new FilteredElementCollector(view.Document, view.Id)
                .WhereElementIsNotElementType()
                .WherePasses(boundingBoxFilter)
                .ToElementIds();
        }

        /// <summary>
        /// Returns the elements painted by each given id and removes that id's entry from the
        /// registry. The registry is therefore changed in place while the painted elements are
        /// recorded as modified.
        /// </summary>
        private ICollection<ElementId> TakePaintedElements(DecalRegistry decals, ICollection<ElementId> elementIds)
        {
            var paintedIds = new List<ElementId>();

            foreach (var elementId in elementIds)
            {
                foreach (var paintedId in decals.GetPaintedElements(elementId))
                {
                    decals.Remove(elementId);
                    paintedIds.Add(paintedId);
                }
            }

            return paintedIds;
        }

        /// <summary>
        /// Rebuilds a painting document from the stored root's direct children and a copy of the
        /// stored materials, minus every entry that must be exported again. Materials under a
        /// linked key are dropped when their linked project is modified or deleted. Deleted ids are
        /// removed from the elements or, failing that, from the materials, and modified ids are
        /// removed from both.
        /// </summary>
        private PaintingDocument BuildIncrementalDocument(ElementChangeSet changeSet)
        {
            // ToDictionary requires the stored sub-instance ids to be unique; a duplicate id
            // throws here.
            var elementsById = decalSource.RootInstance.Definition.SubInstances
                .ToDictionary(instance => instance.Id, instance => instance.Definition);

            var materialsById = new Dictionary<ElementKey, MaterialResult>(materialStore.AllMaterials);

            // The matching keys are copied to a list first, so the dictionary is not changed while
            // its keys are being enumerated.
            foreach (var key in materialsById.Keys.Where(IsLinkedProjectChanged).ToList())
            {
                materialsById.Remove(key);
            }

            // TryRemoveEntry returns true only for ids found in neither map, so those ids leave
            // the deleted set. For example, with deleted ids {5, 9} where 5 is a stored element, 5
            // is removed from the elements and stays in the set, while 9 is dropped from it.
            changeSet.DeletedElementIds.RemoveWhere(TryRemoveEntry);

            foreach (var modifiedId in changeSet.ModifiedElementIds)
            {
                var key = new ElementKey(modifiedId);
                elementsById.Remove(key);
                materialsById.Remove(key);
            }

            // Reuses the stored decal registry, which the decal steps have already trimmed, rather
            // than creating a new one.
            var elementBundle = new PaintingDocument { Decals = decalSource.Decals };

            foreach (var entry in elementsById)
            {
                elementBundle.Elements.Add(entry.Key, entry.Value);
            }

            foreach (var entry in materialsById)
            {
                elementBundle.Materials.Add(entry.Key, entry.Value);
            }

            return elementBundle;

            bool IsChangedOrDeleted(ElementId elementId)
            {
                return changeSet.ModifiedElementIds.Contains(elementId)
                    || changeSet.DeletedElementIds.Contains(elementId);
            }

            bool IsLinkedProjectChanged(ElementKey key)
            {
                if (key.Id is LinkedElementKey linkedKey)
                {
                    return IsChangedOrDeleted(linkedKey.LinkedProjectId);
                }

                return false;
            }

            bool TryRemoveEntry(ElementId elementId)
            {
                var key = new ElementKey(elementId);

                // When the id is found among the elements, the materials map is not checked for
                // the same key.
                if (elementsById.Remove(key))
                {
                    return false;
                }

                if (materialsById.Remove(key))
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Each element definition becomes a visible child with an identity transform, so
        /// positioning comes only from the root's world transformation. The root definition and
        /// instance use the special root keys.
        /// </summary>
        public ElementInstance BuildRootInstance(PaintingDocument elementBundle)
        {
            var subInstances = elementBundle.Elements.Values
                .Select(definition => new ElementInstance
                {
                    Definition = definition,
                    Transformation = dmat4.Identity,
                    IsLayerVisible = true,
                    IsVisible = true,
                    Id = definition.Id
                })
                .ToArray();

            var rootDefinition = new ElementDefinition
            {
                Id = ElementKey.SpecialRootDefinition,
                SubInstances = subInstances
            };

            return new ElementInstance
            {
                Id = ElementKey.SpecialRootInstance,
                IsVisible = true,
                IsLayerVisible = true,
                Transformation = SceneExporter.WorldTransformation,
                Definition = rootDefinition
            };
        }

        /// <summary>
        /// Saves the current UI selection, clears it, runs the action, and restores the saved ids
        /// in the finally block, so the selection comes back even when the action throws or is
        /// cancelled.
        /// </summary>
        private void RunWithEmptySelection(Action action)
        {
            var uiDocument = uiApplication.ActiveUIDocument;
            var selectedIds = uiDocument.Selection.GetElementIds();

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
    }
}
