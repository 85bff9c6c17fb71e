/*
 * Applies a recorded SketchUp change set to an exported world tree, and a material change set to a
 * material collection. The geometry Execute first widens the change set. It adds faces next to
 * changed faces or edges, instances of components whose camera-facing flag was just cleared, and,
 * on undo/redo, every instance, group or image in the active edit context. It then groups the
 * changes by host and rebuilds each host's exported definition: it strips removed and modified
 * entities, re-parses modified and added ones into the host's local space, and refreshes billboard
 * and light/sound content. Afterwards it re-syncs layer visibility flags and can drop instances
 * whose definitions left the model. Definitions are never mutated in place: new records are built
 * with `with` and swapped in through the world.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eltador.Cad.ExportedWorld;
using Eltador.Cad.Materials;
using Eltador.Sketchup.SketchupApi;
using Eltador.Sketchup.SketchupApi.Sketchup;
using Eltador.WorldExport;
using GlmSharp;

namespace Eltador.Sketchup.Plugin.Export
{
    public class SketchupTransactionExecutor
    {
        /// <summary>
        /// The parser turns live SketchUp entities into exported faces and instances, and also
        /// computes layer visibility for the layer pass.
        /// </summary>
        private readonly SketchupGeometryParser _geometryParser;
        private readonly ISketchupMaterialParser _materialParser;
        /// <summary>
        /// Supplies each host's edit transform, whose inverse maps freshly parsed entities into the
        /// host definition's local coordinates.
        /// </summary>
        private readonly IEditTransformCache _editTransformCache;
        /// <summary>
        /// These three serializers read attribute-stored light, sound and external document data
        /// from a component definition.
        /// </summary>
        private readonly SerializedLightAttributesSerializer _lightAttributesSerializer;
        private readonly SerializedSoundAttributesSerializer _soundAttributesSerializer;
        private readonly SerializedExternalDocumentAttributesSerializer _externalDocumentAttributesSerializer;

        public SketchupTransactionExecutor(
            SketchupGeometryParser geometryParser, ISketchupMaterialParser materialParser,
            IEditTransformCache editTransformCache,
            SerializedLightAttributesSerializer lightAttributesSerializer,
            SerializedSoundAttributesSerializer soundAttributesSerializer,
            SerializedExternalDocumentAttributesSerializer externalDocumentAttributesSerializer)
        {
            _geometryParser = geometryParser;
            _materialParser = materialParser;
            _editTransformCache = editTransformCache;
            _lightAttributesSerializer = lightAttributesSerializer;
            _soundAttributesSerializer = soundAttributesSerializer;
            _externalDocumentAttributesSerializer = externalDocumentAttributesSerializer;
        }

        /// <summary>
        /// The order is fixed: widen the change set, rebuild each host, then recompute layer flags
        /// from the rebuilt world, then drop orphaned instances.
        /// </summary>
        public void Execute(IModifiableWorldTree world, SketchupTransaction transaction)
        {
            // Adjacent faces are gathered from the raw transaction geometry only, so instances
            // added in later steps contribute no adjacent faces.
            var geometryPlusAdjacentFaces = GetChangedGeometryPlusAdjacentFaces(transaction.Geometry);
            // ToArray runs the lazy iterator now, while it still reads the world as it was before
            // any host is rebuilt below.
            var instancesOfDisabledFaceMeComponents =
                GetInstancesOfDisabledFaceMeComponents(world, transaction.Geometry).ToArray();
            var geometryPlusInstances = GetChangedGeometryPlusModifiedEntities(
                geometryPlusAdjacentFaces, instancesOfDisabledFaceMeComponents);
            // On undo/redo, every component instance, group and image in the active edit context
            // is also treated as modified and re-exported.
            ChangedGeometry changedGeometry = transaction.IsUndoRedo
                ? GetChangedGeometryPlusAllInstancesOfActiveEditContext(geometryPlusInstances, transaction)
                : geometryPlusInstances;
            var geometryByHost = GroupChangedGeometryByHost(changedGeometry);
            foreach (var hostAndGeometry in geometryByHost)
            {
                var entitiesHost = hostAndGeometry.Key;
                ChangedGeometry geometry = hostAndGeometry.Value;
                // Hosts that are deleted component definitions are skipped; their exported
                // instances are dropped separately by ExecuteDefinitionRemoval when the
                // transaction reports a removed definition.
                if (entitiesHost is IComponentDefinition { IsDeleted: true })
                {
                    continue;
                }

                ExecuteChangesInOneHost(world, entitiesHost, geometry);
            }

            // Layer visibility is recomputed on any layer change and on every undo/redo, after the
            // host rebuilds, so it also corrects definitions just written.
            if (transaction.Layers.HasChanges || transaction.IsUndoRedo)
            {
                ExecuteLayerVisiblityChanges(world, transaction.Model.Layers);
            }

            if (transaction.HasRemovedDefinition)
            {
                ExecuteDefinitionRemoval(world, transaction.Model);
            }
        }

        /// <summary>
        /// Finds all instances of disabled FaceMe components in a transaction.
        /// </summary>
        private IEnumerable<HostedEntity> GetInstancesOfDisabledFaceMeComponents(
            IModifiableWorldTree world,
            ChangedGeometry changedGeometry)
        {
            foreach (var modifiedEntity in changedGeometry.ModifiedEntities)
            {
                // Only behaviors whose camera-facing flag is off can turn a billboard back into
                // ordinary geometry.
                if (modifiedEntity.Entity is IBehavior { AlwaysFaceCamera: false })
                {
                    if (modifiedEntity.Host is IComponentDefinition definition)
                    {
                        try
                        {
                            // The component's exported definition is looked up by its id; a
                            // missing definition (null or KeyNotFoundException) or one already set
                            // to NoBillboard yields no instances.
                            var componentId = new ExportId(definition.Id);
                            var componentDefinition = world.GetDefinition(componentId);
                            var componentExportedDefinition =
                                componentDefinition?.Content as ExportedGeometry;
                            if (componentExportedDefinition == null ||
                                componentExportedDefinition.BillboardConfiguration ==
                                BillboardConfiguration.NoBillboard)
                            {
                                continue;
                            }
                        }
                        catch (KeyNotFoundException)
                        {
                            // ignored
                            continue;
                        }

                        // Example: a behavior with AlwaysFaceCamera false whose exported
                        // definition is BillboardShadowsFaceCamera yields every instance of that
                        // component, each filed under its host's Parent so that it is rebuilt
                        // there.
                        var instances = definition.GetInstances();
                        foreach (var instance in instances)
                        {
                            var host = instance.Host;
                            var changedEntity = new HostedEntity(instance, host.Parent);
                            yield return changedEntity;
                        }
                    }
                }
            }
        }

        private void ExecuteChangesInOneHost(
            IModifiableWorldTree world, IEntitiesHost entitiesHost, ChangedGeometry changedGeometry)
        {
            // A host that is not a component definition maps to the root instance's definition; a
            // component that has no exported definition is left alone.
            ExportedModelDefinition definitionToChange;
            var componentDefinition = entitiesHost as IComponentDefinition;
            if (componentDefinition == null)
            {
                definitionToChange = world.RootInstance.Definition;
            }
            else if (world.TryGetDefinition(new ExportId(componentDefinition.Id), out var definition))
            {
                definitionToChange = definition;
            }
            else
            {
                return;
            }

            if (componentDefinition != null)
            {
                // A component carrying external document attributes is replaced wholesale by its
                // parsed external world. If parsing returns null, the incremental rebuild below
                // runs instead.
                var externalDocument = _externalDocumentAttributesSerializer.ReadFrom(componentDefinition);
                if (externalDocument != null)
                {
                    var externalDocumentExportedWorld = _geometryParser.ParseExternalDocument(componentDefinition,
                        CancellationToken.None);
                    if (externalDocumentExportedWorld != null)
                    {
                        world.Replace(definitionToChange, externalDocumentExportedWorld);
                        return;
                    }
                }
            }

            // Removal comes first and includes modified entity ids, so each modified entity is
            // dropped and then re-added once from its current state.
            var definitionWithoutRemovedEntities =
                CreateDefinitionWithoutRemovedEntities(definitionToChange, changedGeometry);
            // The inverse edit transform moves newly parsed entities from the space they are
            // parsed in into this host's local space.
            var transformationForEntitiesHost = GetTransformationForEntitiesHost(entitiesHost);
            // One overlay component collection is shared by all parse calls for this host.
            var components = world.CreateOverlayComponentDefinitions();
            var definitionWithAddedEntities =
                CreateDefinitionWithAddedEntities(
                    definitionWithoutRemovedEntities, changedGeometry, transformationForEntitiesHost,
                    components);
            var definitionWithChangedBehavior =
                CreateDefinitionWithChangedBehavior(definitionWithAddedEntities, changedGeometry);
            var definitionWithChangedCustomObject =
                CreateDefinitionWithChangedCustomObject(definitionWithChangedBehavior, componentDefinition);


            // The world is keyed by the original definition, so a single Replace swaps in the
            // result of the whole pipeline.
            world.Replace(definitionToChange, definitionWithChangedCustomObject);
        }

        private void ExecuteLayerVisiblityChanges(IModifiableWorldTree world, ILayers layers)
        {
            var eltadorLayers = layers.GetAllLayers();
            // ToDictionary throws if two layers share an id. Each layer id maps to the visibility
            // the parser computes for it.
            var layerVisiblity = eltadorLayers.ToDictionary(x => new ExportId(x.Id), _geometryParser.CalculateVisibility);
            // Definitions are collected per layer, so one with content on several layers shows up
            // more than once; the HashSet collapses the repeats.
            var affectedDefinitions = eltadorLayers.SelectMany(layer =>
                world.GetDefinitionsWithContentInLayer(new ExportId(layer.Id)));
            foreach (var definition in new HashSet<ExportedModelDefinition>(affectedDefinitions))
            {
                // The current definition is re-read from the world by id and used as the basis for
                // the replacement.
                var changedDefinition = world.GetDefinition(definition.Id);
                var replacedInstances = GetReplacedInstances(changedDefinition, layerVisiblity);

                if (changedDefinition.Content is ExportedGeometry exportedGeometry)
                {
                    var replacedFaces = GetReplacedFaces(exportedGeometry, layerVisiblity);

                    // For geometry content, the definition is replaced only if at least one face
                    // or sub-instance flag actually flips.
                    if (replacedFaces.Count > 0 || replacedInstances.Count > 0)
                    {
                        var newDefinition = changedDefinition with
                        {
                            Content = GetReplacedContent(changedDefinition.Content, replacedFaces),
                            SubInstances = GetReplacedInstances(changedDefinition.SubInstances, replacedInstances),
                        };
                        world.Replace(changedDefinition, newDefinition);
                    }
                }
                else if (replacedInstances.Count > 0)
                {
                    var newDefinition = changedDefinition with
                    {
                        SubInstances = GetReplacedInstances(changedDefinition.SubInstances, replacedInstances),
                    };
                    world.Replace(changedDefinition, newDefinition);
                }
            }
        }

        private static void ExecuteDefinitionRemoval(IModifiableWorldTree world, IModel model)
        {
            // Ids of definitions that still exist in the model; any instance pointing elsewhere is
            // orphaned.
            var existingDefinitionIds =
                new HashSet<EntityId>(model.Definitions().Select(x => x.Id));
            // The first and third callbacks pass items through unchanged; the middle one returns
            // null to drop an instance.
            world.UpdateAll(x => x,
                instance =>
                {
                    // Only instances whose definition id wraps an EntityId are checked; others are
                    // always kept. Example: an instance whose definition's EntityId is no longer
                    // in the model returns null.
                    if (instance.Definition.Id.Id is EntityId definitionId &&
                        !existingDefinitionIds.Contains(definitionId))
                    {
                        return null;
                    }

                    return instance;
                },
                x => x);
        }

        /// <summary>
        /// Returns only the faces that need a new flag, keyed by the original record. Faces with no
        /// layer, or on a layer missing from the map, are untouched.
        /// </summary>
        private static Dictionary<ExportedFace, ExportedFace> GetReplacedFaces(ExportedGeometry geometry,
            Dictionary<ExportId, bool> layerVisiblity)
        {
            var replacements = new Dictionary<ExportedFace, ExportedFace>();
            foreach (var x in geometry.Faces)
            {
                // Example: a face on a hidden layer with IsLayerVisible true maps to a copy with
                // false; a face on the same layer already false is skipped.
                if (x.Layer.HasValue && layerVisiblity.TryGetValue(x.Layer, out var layerVisible) &&
                    x.IsLayerVisible != layerVisible)
                {
                    var newX = x with
                    {
                        IsLayerVisible = layerVisible
                    };
                    replacements[x] = newX;
                }
            }

            return replacements;
        }

        /// <summary>
        /// Mirrors GetReplacedFaces for the definition's direct sub-instances.
        /// </summary>
        private static Dictionary<ExportedModelInstance, ExportedModelInstance> GetReplacedInstances(
            ExportedModelDefinition definition, Dictionary<ExportId, bool> layerVisiblity)
        {
            var replacements = new Dictionary<ExportedModelInstance, ExportedModelInstance>();
            foreach (var x in definition.SubInstances)
            {
                if (x.Layer.HasValue && layerVisiblity.TryGetValue(x.Layer, out var layerVisible) &&
                    x.IsLayerVisible != layerVisible)
                {
                    var newX = x with
                    {
                        IsLayerVisible = layerVisible
                    };
                    replacements[x] = newX;
                }
            }

            return replacements;
        }

        private static ExportedModelContent GetReplacedContent(ExportedModelContent content,
            Dictionary<ExportedFace, ExportedFace> replacements)
        {
            // Faces are matched to replacements by dictionary lookup on the original records; an
            // empty map returns the content unchanged.
            if (content is ExportedGeometry geometry && replacements.Count > 0)
            {
                var replacedFaces = Array.ConvertAll(geometry.Faces, x =>
                    replacements.TryGetValue(x, out var replaced) ? replaced : x);
                return geometry with { Faces = replacedFaces };
            }

            return content;
        }

        /// <summary>
        /// With no replacements, the same array instance is returned rather than a copy.
        /// </summary>
        private static ExportedModelInstance[] GetReplacedInstances(ExportedModelInstance[] instances,
            Dictionary<ExportedModelInstance, ExportedModelInstance> replacements)
        {
            return replacements.Count > 0
                ? Array.ConvertAll(instances, x =>
                    replacements.TryGetValue(x, out var replaced) ? replaced : x)
                : instances;
        }

        /// <summary>
        /// Example: if face 7 is modified and face 9 removed, both ids are stripped here, and only
        /// face 7 is re-added later from the model.
        /// </summary>
        private ExportedModelDefinition CreateDefinitionWithoutRemovedEntities(ExportedModelDefinition definition,
            ChangedGeometry changedGeometry)
        {
            var removedEntities = changedGeometry.RemovedEntityIds.Select(x => x.Id);
            var modifiedEntities = changedGeometry.ModifiedEntities.Select(x => x.Entity.Id);
            var entityIds =
                new HashSet<ExportId>(removedEntities.Concat(modifiedEntities).Select(x => new ExportId(x)));
            return CreateDefinitionWithout(definition, entityIds);
        }

        /// <summary>
        /// Modified and added entities are parsed together; GetChangedGeometryPlusModifiedEntities
        /// ensures no entity sits in both lists.
        /// </summary>
        private ExportedModelDefinition CreateDefinitionWithAddedEntities(ExportedModelDefinition definition,
            ChangedGeometry changedGeometry, dmat4 transform, IComponentDefinitions components)
        {
            var addedFaces = new List<ExportedFace>();
            var addedInstances = new List<ExportedModelInstance>();
            var addedEntities = changedGeometry.ModifiedEntities.Concat(changedGeometry.AddedEntities)
                .Select(x => x.Entity)
                .ToList();
            ParseAddedEntities(addedEntities, transform, components, addedFaces, addedInstances);
            var withAddedFaces = CreateDefinitionWithAddedFaces(definition, addedFaces);
            return CreateDefinitionWithAddedSubInstances(withAddedFaces, addedInstances);
        }

        /// <summary>
        /// Faces, component instances, groups and images are handled; any other entity type, such
        /// as an edge or a behavior, adds nothing.
        /// </summary>
        private void ParseAddedEntities(IEnumerable<IEntity> addedEntities, dmat4 transform,
            IComponentDefinitions components,
            ICollection<ExportedFace> addedFaces, ICollection<ExportedModelInstance> addedInstances)
        {
            foreach (var entity in addedEntities)
            {
                switch (entity)
                {
                    case IFace face:
                    {
                        var parsedFace = _geometryParser.ParseFace(face);
                        // Face geometry is transformed directly into the host's local space.
                        var transformedFace = GeometryHelperFunctions.CreateTransformed(parsedFace, transform);
                        addedFaces.Add(transformedFace);
                        break;
                    }
                    case IComponentInstance componentInstance:
                    {
                        var parsedInstance =
                            _geometryParser.ParseInstance(components, componentInstance, CancellationToken.None);
                        // The host transform is multiplied on the left. Example: with an edit
                        // transform translating by 10 along x, an instance parsed with that same
                        // translation ends with none.
                        var correctedInstance =
                            parsedInstance with { Transformation = transform * parsedInstance.Transformation };
                        addedInstances.Add(correctedInstance);
                        break;
                    }
                    case IGroup group:
                    {
                        var parsedInstance = _geometryParser.ParseGroup(components, group, CancellationToken.None);
                        var correctedInstance =
                            parsedInstance with { Transformation = transform * parsedInstance.Transformation };
                        addedInstances.Add(correctedInstance);
                        break;
                    }
                    case IImage image:
                    {
                        var parsedInstance = _geometryParser.ParseImage(components, image, CancellationToken.None);
                        var correctedInstance =
                            parsedInstance with { Transformation = transform * parsedInstance.Transformation };
                        addedInstances.Add(correctedInstance);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one ChangedGeometry per host on demand, so only hosts with at least one added,
        /// modified or removed entry appear; the order within each list is preserved.
        /// </summary>
        private Dictionary<IEntitiesHost, ChangedGeometry> GroupChangedGeometryByHost(ChangedGeometry geometry)
        {
            var result = new Dictionary<IEntitiesHost, ChangedGeometry>();

            ChangedGeometry Get(IEntitiesHost x)
            {
                if (!result.TryGetValue(x, out var g))
                {
                    result[x] = g = new ChangedGeometry();
                }

                return g;
            }

            foreach (var x in geometry.AddedEntities)
            {
                Get(x.Host).AddedEntities.Add(x);
            }

            foreach (var x in geometry.ModifiedEntities)
            {
                Get(x.Host).ModifiedEntities.Add(x);
            }

            foreach (var x in geometry.RemovedEntityIds)
            {
                Get(x.Host).RemovedEntityIds.Add(x);
            }

            return result;
        }

        private ExportedModelDefinition CreateDefinitionWithChangedBehavior(ExportedModelDefinition definition,
            ChangedGeometry changedGeometry)
        {
            // Only geometry content carries a billboard setting; other content is returned as is.
            var exportedGeometry = definition.Content as ExportedGeometry;
            if (exportedGeometry != null)
            {
                // Each modified behavior is applied in turn, so if several are present the last
                // one decides the configuration.
                foreach (var behavior in changedGeometry.ModifiedEntities.Select(x => x.Entity).OfType<IBehavior>())
                {
                    exportedGeometry = CreateGeometryWithBehavior(exportedGeometry, behavior);
                }

                return definition with { Content = exportedGeometry };
            }

            return definition;
        }

        private ExportedGeometry CreateGeometryWithBehavior(ExportedGeometry geometry, IBehavior behavior)
        {
            // AlwaysFaceCamera false gives NoBillboard; true gives BillboardShadowsFaceSun when
            // ShadowsFaceSun is set, otherwise BillboardShadowsFaceCamera.
            var designatedConfiguration = behavior.AlwaysFaceCamera
                ? behavior.ShadowsFaceSun
                    ? BillboardConfiguration.BillboardShadowsFaceSun
                    : BillboardConfiguration.BillboardShadowsFaceCamera
                : BillboardConfiguration.NoBillboard;
            // An unchanged configuration returns the same record, with no copy made.
            if (geometry.BillboardConfiguration == designatedConfiguration)
            {
                return geometry;
            }

            return geometry with { BillboardConfiguration = designatedConfiguration };
        }

        /// <summary>
        /// Updates are applied before removals, so a material listed as both modified and removed
        /// ends up removed.
        /// </summary>
        public void Execute(IModifiableMaterialsCollection materials, ChangedMaterials changedMaterials)
        {
            // The HashSet makes a material listed several times be parsed only once.
            foreach (var modifiedMaterial in new HashSet<IMaterial>(changedMaterials.ModifiedMaterials))
            {
                Eltador.Cad.Materials.Material parsed = _materialParser.ParseMaterial(modifiedMaterial, true);
                // Each parsed material is stored as the MainMaterial of a new WorldGraphMaterial
                // under the material's export id.
                materials.AddOrUpdate(new ExportId(modifiedMaterial.Id), new WorldGraphMaterial { MainMaterial = parsed });
            }

            foreach (var removedMaterial in changedMaterials.RemovedMaterialIds)
            {
                materials.Remove(new ExportId(removedMaterial));
            }
        }

        private ChangedGeometry GetChangedGeometryPlusAdjacentFaces(ChangedGeometry transaction)
        {
            // Each adjacent face is tagged with the host of the entity it came from.
            var adjacent = from containedEntity in transaction.ModifiedEntities.Concat(transaction.AddedEntities)
                           from entity in GetAdjacentFaces(containedEntity.Entity)
                           select new HostedEntity(entity, containedEntity.Host);
            return GetChangedGeometryPlusModifiedEntities(transaction, adjacent);
        }

        private ChangedGeometry GetChangedGeometryPlusModifiedEntities(ChangedGeometry transaction,
            IEnumerable<HostedEntity> modifiedEntities)
        {
            // Duplicate modified entries collapse in the set, and anything also in AddedEntities
            // is dropped, so no entity is parsed twice.
            var allModified = new HashSet<HostedEntity>(transaction.ModifiedEntities.Concat(modifiedEntities));
            allModified.ExceptWith(transaction.AddedEntities);
            // A new ChangedGeometry is returned; the input lists are not modified.
            var result = new ChangedGeometry();
            result.AddedEntities.AddRange(transaction.AddedEntities);
            result.ModifiedEntities.AddRange(allModified);
            result.RemovedEntityIds.AddRange(transaction.RemovedEntityIds);
            return result;
        }

        private static IEnumerable<IEntity> GetAdjacentFaces(IEntity entity)
        {
            // Only faces and edges have adjacent faces here; every other entity contributes
            // nothing.
            switch (entity)
            {
                case IFace face:
                    return face.AdjacentFaces();
                case IEdge edge:
                    return edge.AdjacentFaces();
                default:
                    return Enumerable.Empty<IEntity>();
            }
        }

        private ChangedGeometry GetChangedGeometryPlusAllInstancesOfActiveEditContext(
            ChangedGeometry changedGeometry, SketchupTransaction transaction)
        {
            var entities = new List<HostedEntity>();
            var activeStack = transaction.Model.ActivePath;
            // An empty ActivePath means the model's top-level entities; otherwise the innermost
            // open group or instance supplies them.
            var entitiesIterable = activeStack.Length == 0
                ? transaction.Model.Entities
                : GetEntitiesOfGroupOrInstance(activeStack.Last());
            // ToArray snapshots the entities before filtering; each match is hosted by the
            // collection's Parent.
            foreach (var entity in entitiesIterable.ToArray())
            {
                if (entity is IComponentInstance or IGroup or IImage)
                {
                    entities.Add(new HostedEntity(entity, entitiesIterable.Parent));
                }
            }

            return GetChangedGeometryPlusModifiedEntities(changedGeometry, entities);
        }

        private dmat4 GetTransformationForEntitiesHost(IEntitiesHost entitiesHost)
        {
            dmat4 transform = _editTransformCache.GetEditTransform(entitiesHost);
            // The inverse maps from the edit context's coordinates back into the host definition's
            // local space.
            return transform.Inverse;
        }

        private IEntities GetEntitiesOfGroupOrInstance(IEntity entity)
        {
            if (entity is IGroup group)
            {
                return group.Definition.Entities;
            }

            // Any entity that is not a group must be a component instance, otherwise this cast
            // throws InvalidCastException.
            return ((IComponentInstance)entity).Definition.Entities;
        }

        private ExportedModelDefinition CreateDefinitionWithout(ExportedModelDefinition definition,
            ISet<ExportId> entityIds)
        {
            // Faces are stripped first, then sub-instances, using the same id set.
            var withoutRemovedFaces = CreateDefinitionWithoutFaces(definition, entityIds);
            return CreateDefinitionWithoutSubInstances(withoutRemovedFaces, entityIds);
        }

        private ExportedModelDefinition CreateDefinitionWithoutFaces(ExportedModelDefinition definition,
            ISet<ExportId> entityIds)
        {
            if (definition.Content is ExportedGeometry exportedGeometry)
            {
                var faces = exportedGeometry.Faces.ToList();
                // If no face matches, the original definition is returned as is; non-geometry
                // content is never touched.
                if (faces.RemoveAll(x => entityIds.Contains(x.Id)) == 0)
                {
                    return definition;
                }

                var content = exportedGeometry with { Faces = faces.ToArray() };
                return definition with { Content = content };
            }

            return definition;
        }

        private ExportedModelDefinition CreateDefinitionWithoutSubInstances(ExportedModelDefinition definition,
            ISet<ExportId> entityIds)
        {
            var instances = definition.SubInstances.ToList();
            // As with faces, an unchanged sub-instance list returns the original definition.
            if (instances.RemoveAll(x => entityIds.Contains(x.Id)) == 0)
            {
                return definition;
            }

            return definition with { SubInstances = instances.ToArray() };
        }


        private ExportedModelDefinition CreateDefinitionWithAddedFaces(ExportedModelDefinition definition,
            IList<ExportedFace> faces)
        {
            if (faces.Count > 0)
            {
                // Parsed faces are appended only to geometry content; for other content they are
                // discarded.
                if (definition.Content is ExportedGeometry exportedGeometry)
                {
                    var content = exportedGeometry with
                    {
                        Faces = exportedGeometry.Faces.Concat(faces).ToArray(),
                    };
                    return definition with { Content = content };
                }
            }

            return definition;
        }


        private ExportedModelDefinition CreateDefinitionWithAddedSubInstances(
            ExportedModelDefinition definition, IList<ExportedModelInstance> instances)
        {
            if (instances.Count == 0)
            {
                return definition;
            }

            // New instances are appended after the existing ones, keeping their order.
            return definition with
            {
                SubInstances = definition.SubInstances.Concat(instances).ToArray()
            };
        }

        private ExportedModelDefinition CreateDefinitionWithChangedCustomObject(
            ExportedModelDefinition definition, IComponentDefinition componentDefinition)
        {
            // Light and sound content is re-read from the component's attributes. A null read
            // keeps the existing content, and other content types pass through unchanged.
            var content = definition.Content;
            switch (content)
            {
                case ExportedLight:
                {
                    var light = _lightAttributesSerializer.ReadFrom(componentDefinition);
                    if (light == null)
                    {
                        return definition;
                    }

                    return definition with { Content = light.ConvertToExportedLight() };
                }
                case ExportedSound:
                {
                    var sound = _soundAttributesSerializer.ReadFrom(componentDefinition);
                    if (sound == null)
                    {
                        return definition;
                    }

                    return definition with { Content = sound.ConvertToExportedSound() };
                }
            }

            return definition;
        }
    }
}
