/*
 * Applies incremental SketchUp model, material and visibility changes to a scene already exported
 * into an ExportContext. ApplyModelChanges widens the geometry change set with neighbouring
 * entities, affected billboard instances and, on undo/redo, the edit container's instances. It
 * then groups the changes by owning entity collection and rebuilds each matching definition: it
 * strips stale faces and sub-instances, re-exports the changed entities, and reapplies billboard
 * mode and light content. Definitions and their contents are not edited in place; each step clones
 * first and hands the result to context.ReplaceDefinition. Model and visibility updates do nothing
 * unless the context is in updating mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Eltador.Sketchup.Plugin.Export;
using GlmSharp;

namespace LightEditing
{
    /// <summary>
    /// Holds no mutable state of its own; every call reads and writes through the ExportContext or
    /// IMaterialLibrary it is given.
    /// </summary>
    public class SceneSynchronizer
    {
        private readonly SceneExporter _sceneExporter;
        private readonly IMaterialExporter _materialExporter;
        private readonly ISceneObject _sceneObject;
        private readonly LightSerializer _lightSerializer;
        /// <summary>
        /// Gives a file path for a definition; a non-null path makes UpdateDefinition try to reload
        /// the whole definition from that file.
        /// </summary>
        private readonly TexturePathResolver _texturePathResolver;
        /// <summary>
        /// Decides, together with the current content's file name, whether an external definition
        /// must be reloaded.
        /// </summary>
        private readonly IDefinitionWatcher _definitionWatcher;

        public SceneSynchronizer(
            SceneExporter sceneExporter,
            IMaterialExporter materialExporter,
            ISceneObject sceneObject,
            LightSerializer lightSerializer,
            TexturePathResolver texturePathResolver,
            IDefinitionWatcher definitionWatcher)
        {
            this._sceneExporter = sceneExporter;
            this._materialExporter = materialExporter;
            this._sceneObject = sceneObject;
            this._lightSerializer = lightSerializer;
            this._texturePathResolver = texturePathResolver;
            this._definitionWatcher = definitionWatcher;
        }

        /// <summary>
        /// Order matters: the change set is widened first, definitions are rebuilt per collection
        /// next, and layer visibility and unused-definition cleanup run last on the rebuilt
        /// definitions.
        /// </summary>
        public void ApplyModelChanges(ExportContext context, SceneModel change)
        {
            if (!context.IsInUpdatingMode)
            {
                return;
            }
            // Adjacent faces of changed faces and entities of changed loops become modified
            // entities, so their geometry is exported again too.
            var expandedChange = this.ExpandToChildEntities(change.Geometry);
            // Materialized once because the iterator queries the context and walks definition
            // instances on every enumeration.
            var billboardEntities = this.GetAffectedBillboardEntities(context, change.Geometry).ToArray();
            var changes = this.UpdateChangeWithIsHiddenProperty(expandedChange, billboardEntities);
            // On undo/redo every instance, group or component in the active edit container is also
            // treated as modified, so their definitions get rebuilt.
            changes = change.IsUndoRedo ? this.AddPossiblyHiddenEntities(changes, change) : changes;

            // One rebuild per entity collection; entities in the same collection share one target
            // definition and one transformation.
            foreach (var definitionChange in this.SplitByDefinition(changes))
            {
                this.UpdateDefinition(context, definitionChange.Key, definitionChange.Value);
            }
            this.UpdateLayerVisibilities(context, change.Layers);
            if (change.HasRemovedDefinition)
            {
                RemoveUnusedDefinitions(context, change.Model);
            }
        }

        /// <summary>
        /// Yields every instance of a definition whose billboard entity was modified to stop facing
        /// the camera, while the exported FaceSet still has a billboard mode other than
        /// BILLBOARD_FALSE. Those instances are then re-exported as modified. Billboards that still
        /// face the camera, top-level entities and definitions not exported as a FaceSet yield
        /// nothing.
        /// </summary>
        private IEnumerable<NodeChildren> GetAffectedBillboardEntities(ExportContext context, EntityChangeSet change)
        {
            foreach (var entity in change.ModifiedEntities)
            {
                var billboard = entity.Node as IBillboard;
                if (billboard == null || billboard.AlwaysFaceCamera)
                {
                    continue;
                }
                var parentDefinition = entity.Children.ParentDefinition;
                if (parentDefinition == null)
                {
                    continue;
                }
                try
                {
                    // GetDefinition may throw KeyNotFoundException for a definition never
                    // exported; the catch below treats that like a null result and skips the
                    // entity.
                    var existing = context.GetDefinition(new MaterialKey(((SketchupEntity)parentDefinition).Id));
                    var content = existing == null ? null : existing.Content as FaceSet;
                    if (content == null || content.BillboardConfiguration == BillboardMode.BILLBOARD_FALSE)
                    {
                        continue;
                    }
                }
                catch (KeyNotFoundException)
                {
                    continue;
                }
                // Each instance is paired with its host collection, so SplitByDefinition routes it
                // to the definition that contains the instance.
                foreach (var instance in parentDefinition.GetInstances())
                {
                    yield return new NodeChildren(instance, ((BoundedEntity)instance).Host);
                }
            }
        }

        /// <summary>
        /// Picks the target definition: the root definition for top-level collections, or the
        /// exported definition of the parent; an unexported parent is skipped. A parent with a file
        /// path is reloaded wholesale when resolution succeeds. Otherwise the definition is
        /// patched: ids of removed and modified entities are stripped, modified and added entities
        /// are re-exported, and billboard mode and light content are refreshed.
        /// </summary>
        private void UpdateDefinition(ExportContext context, IEntityCollection host, EntityChangeSet affectedGeometry)
        {
            Definition target;
            var parentDefinition = host.ParentDefinition;
            if (parentDefinition == null)
            {
                target = context.RootInstance.Definition;
            }
            else
            {
                Definition existing;
                if (!context.TryGetDefinition(new MaterialKey(((SketchupEntity)parentDefinition).Id), out existing))
                {
                    return;
                }
                target = existing;
            }
            if (parentDefinition != null)
            {
                var filePath = this._texturePathResolver.ResolvePath(parentDefinition);
                if (filePath != null)
                {
                    // When validation passes the watcher applies its state and the file is
                    // resolved again. When it fails, content already loaded from the same file
                    // name is kept as is and the method returns.
                    if (this._definitionWatcher.Validate(parentDefinition))
                    {
                        this._definitionWatcher.Apply(parentDefinition);
                    }
                    else
                    {
                        var externalContent = target.Content as ExternalModelContent;
                        if (externalContent != null && externalContent.FileName == filePath)
                        {
                            return;
                        }
                    }
                    // A null result is not an error; control falls through to the normal geometry
                    // patching below.
                    var resolved = this._sceneExporter.ResolveFileContent(parentDefinition, CancellationToken.None);
                    if (resolved != null)
                    {
                        context.ReplaceDefinition(target, resolved);
                        return;
                    }
                }
            }
            // Modified ids are removed along with deleted ones, so the re-exported versions added
            // at the next steps replace the old ones rather than duplicating them.
            var filtered = this.ApplyRemovedIdentifiers(target, affectedGeometry);
            // The inverse of the parent's computed transform; ExportEntities applies it to every
            // new face and instance before they are added to the definition.
            var transformation = this.GetWorldTransformation(host);
            var definitionCache = context.GetDefinitionCache();
            var updated = this.UpdateDefinition(filtered, affectedGeometry, transformation, definitionCache);
            var withBillboards = this.SetBillboardConfiguration(updated, affectedGeometry);
            // Runs last so a light definition's content is rebuilt from the serialized light and
            // not from the re-exported geometry.
            var definition = this.UpdateLight(withBillboards, host.ParentDefinition);
            context.ReplaceDefinition(target, definition);
        }

        /// <summary>
        /// Empty layer change: nothing to do. Otherwise each definition on any modified layer is
        /// checked once. Only faces and sub-instances whose layer flag differs from the layer's new
        /// visibility get clones, and a definition is replaced only if at least one item changed.
        /// </summary>
        private void UpdateLayerVisibilities(ExportContext context, LayerChangeSet modifiedLayers)
        {
            if (modifiedLayers.ModifiedLayers.Count == 0)
            {
                return;
            }

            // ToDictionary throws ArgumentException if the same layer id appears twice in the
            // modified list.
            var layerVisibilities = modifiedLayers.ModifiedLayers.ToDictionary(
                layer => new MaterialKey(((SketchupEntity)layer).Id),
                layer => layer.IsVisible);
            // The HashSet collapses a definition that sits on several modified layers into one
            // entry, so it is cloned and replaced only once.
            var affectedDefinitions = new HashSet<Definition>(modifiedLayers.ModifiedLayers
                .SelectMany(layer => context.GetDefinitionsOnLayer(new MaterialKey(((SketchupEntity)layer).Id))));
            foreach (var affected in affectedDefinitions)
            {
                // The definition is fetched again by its id, and that result is the one cloned and
                // replaced.
                var definition = context.GetDefinition(affected.Id);
                var changedInstances = GetChangedSubInstances(definition, layerVisibilities);
                var faceSet = definition.Content as FaceSet;
                if (faceSet != null)
                {
                    var changedFaces = GetChangedFaces(faceSet, layerVisibilities);
                    if (changedFaces.Count > 0 || changedInstances.Count > 0)
                    {
                        var updated = definition.Clone();
                        ReplaceFaces(updated, changedFaces);
                        ReplaceSubInstances(updated, changedInstances);
                        context.ReplaceDefinition(definition, updated);
                    }
                }
                else if (changedInstances.Count > 0)
                {
                    var updated = definition.Clone();
                    ReplaceSubInstances(updated, changedInstances);
                    context.ReplaceDefinition(definition, updated);
                }
            }
        }

        /// <summary>
        /// Keeps definitions and faces as they are. For each instance whose definition id is an
        /// ElementId missing from the model's current definitions, it returns null instead of the
        /// instance. Instances with ids of any other type are returned unchanged.
        /// </summary>
        private static void RemoveUnusedDefinitions(ExportContext context, SketchupModel model)
        {
            var allowedDefinitionIds = new HashSet<ElementId>(
                model.Definitions().Select(definition => ((SketchupEntity)definition).Id));
            context.UpdateModified(
                definition => definition,
                instance =>
                {
                    // Stored as object so the type test works whatever the static type of the
                    // key's Id is.
                    object definitionId = instance.Definition.Id.Id;
                    if (definitionId is ElementId && !allowedDefinitionIds.Contains((ElementId)definitionId))
                    {
                        return null;
                    }
                    return instance;
                },
                face => face);
        }

        /// <summary>
        /// Maps each original face to a clone carrying the new layer flag. Example: a face on layer
        /// L with IsLayerVisible true and L mapped to false gets an entry; if L maps to true it
        /// gets none. Faces without a layer or on unmodified layers are skipped.
        /// </summary>
        private static Dictionary<MeshData, MeshData> GetChangedFaces(FaceSet faceSet, Dictionary<MaterialKey, bool> layerVisibilities)
        {
            var changedFaces = new Dictionary<MeshData, MeshData>();
            foreach (var face in faceSet.Faces)
            {
                bool visibility;
                if (face.Layer.HasValue && layerVisibilities.TryGetValue(face.Layer, out visibility) && face.IsLayerVisible != visibility)
                {
                    var builder = face.Clone();
                    builder.IsLayerVisible = visibility;
                    changedFaces[face] = builder;
                }
            }
            return changedFaces;
        }

        /// <summary>
        /// Same rule as GetChangedFaces, applied to the definition's direct sub-instances.
        /// </summary>
        private static Dictionary<Instance, Instance> GetChangedSubInstances(Definition definition, Dictionary<MaterialKey, bool> layerVisibilities)
        {
            var changedInstances = new Dictionary<Instance, Instance>();
            foreach (var subInstance in definition.SubInstances)
            {
                bool visibility;
                if (subInstance.Layer.HasValue && layerVisibilities.TryGetValue(subInstance.Layer, out visibility) && subInstance.IsLayerVisible != visibility)
                {
                    var builder = subInstance.Clone();
                    builder.IsLayerVisible = visibility;
                    changedInstances[subInstance] = builder;
                }
            }
            return changedInstances;
        }

        /// <summary>
        /// Mutates the definition it receives, so callers pass a clone; faces absent from the map
        /// keep their position and identity.
        /// </summary>
        private static void ReplaceFaces(Definition definition, Dictionary<MeshData, MeshData> faceOverrideMap)
        {
            var faceSet = definition.Content as FaceSet;
            if (faceSet != null && faceOverrideMap.Count > 0)
            {
                var faceSetBuilder = faceSet.Clone();
                faceSetBuilder.Faces = Array.ConvertAll(faceSet.Faces, face =>
                {
                    MeshData replacement;
                    return faceOverrideMap.TryGetValue(face, out replacement) ? replacement : face;
                });
                definition.Content = (IContent)faceSetBuilder;
            }
        }

        /// <summary>
        /// Mutates the passed definition in place like ReplaceFaces; order of sub-instances is
        /// preserved.
        /// </summary>
        private static void ReplaceSubInstances(Definition definition, Dictionary<Instance, Instance> instanceOverrideMap)
        {
            if (instanceOverrideMap.Count > 0)
            {
                definition.SubInstances = Array.ConvertAll(definition.SubInstances, subInstance =>
                {
                    Instance replacement;
                    return instanceOverrideMap.TryGetValue(subInstance, out replacement) ? replacement : subInstance;
                });
            }
        }

        /// <summary>
        /// Builds one key set from removed targets and modified node ids, so a single pass over
        /// faces and sub-instances drops both.
        /// </summary>
        private Definition ApplyRemovedIdentifiers(Definition definition, EntityChangeSet affectedGeometry)
        {
            var removedIds = affectedGeometry.RemovedEntityIds.Select(x => x.Target);
            var modifiedIds = affectedGeometry.ModifiedEntities.Select(x => x.Node.Id);
            var idsToRemove = new HashSet<MaterialKey>(removedIds.Concat(modifiedIds).Select(id => new MaterialKey(id)));
            return this.RemoveEntities(definition, idsToRemove);
        }

        /// <summary>
        /// Added and modified entities are exported together; new faces are appended after existing
        /// faces and new instances after existing sub-instances.
        /// </summary>
        private Definition UpdateDefinition(Definition definition, EntityChangeSet affectedGeometry, mat4 parentTransformation, IDefinitionCache definitionCache)
        {
            var faces = new List<MeshData>();
            var instances = new List<Instance>();
            var entitiesInUse = affectedGeometry.ModifiedEntities.Concat(affectedGeometry.AddedEntities)
                .Select(e => e.Node)
                .ToList();
            this.ExportEntities(entitiesInUse, parentTransformation, definitionCache, faces, instances);
            var withFaces = this.AddFaces(definition, faces);
            return this.AddSubInstances(withFaces, instances);
        }

        /// <summary>
        /// Cases are tried in order, so an entity matching more than one pattern takes the first;
        /// entities matching none, such as edges, are skipped.
        /// </summary>
        private void ExportEntities(IEnumerable<SketchupEntity> entities, mat4 parentTransformation, IDefinitionCache definitionCache,
            ICollection<MeshData> faces, ICollection<Instance> instances)
        {
            foreach (var entity in entities)
            {
                switch (entity)
                {
                    case IFace face:
                    {
                        faces.Add(GeometryTransformer.Transform(this._sceneExporter.CreateMeshData(face), parentTransformation));
                        break;
                    }
                    case ComponentInstance component:
                    {
                        var instance = this._sceneExporter.CreateInstanceFromReference(definitionCache, component, CancellationToken.None);
                        // The parent transformation is the left factor, so it is applied after the
                        // instance's own transformation.
                        instance.Transformation = parentTransformation * instance.Transformation;
                        instances.Add(instance);
                        break;
                    }
                    case IGroupEntity group:
                    {
                        var instance = this._sceneExporter.CreateGroupInstance(definitionCache, group, CancellationToken.None);
                        instance.Transformation = parentTransformation * instance.Transformation;
                        instances.Add(instance);
                        break;
                    }
                    case IComponentEntity componentEntity:
                    {
                        var instance = this._sceneExporter.CreateComponentInstance(definitionCache, componentEntity, CancellationToken.None);
                        instance.Transformation = parentTransformation * instance.Transformation;
                        instances.Add(instance);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Groups added, modified and removed entries by the collection that holds them, keyed by
        /// IEntityCollection equality; a collection with no changes gets no entry.
        /// </summary>
        private Dictionary<IEntityCollection, EntityChangeSet> SplitByDefinition(EntityChangeSet changedEntities)
        {
            Dictionary<IEntityCollection, EntityChangeSet> result = new Dictionary<IEntityCollection, EntityChangeSet>();
            foreach (var entity in changedEntities.AddedEntities)
            {
                var change = GetModelChange(entity.Children, result);
                change.AddedEntities.Add(entity);
            }
            foreach (var entity in changedEntities.ModifiedEntities)
            {
                var change = GetModelChange(entity.Children, result);
                change.ModifiedEntities.Add(entity);
            }
            foreach (var removed in changedEntities.RemovedEntityIds)
            {
                var change = GetModelChange(removed.Children, result);
                change.RemovedEntityIds.Add(removed);
            }

            return result;
        }

        /// <summary>
        /// Non-FaceSet content is returned untouched. For a FaceSet, each modified billboard entity
        /// sets the mode in turn, so with several billboards the last one wins. The definition is
        /// cloned even if the mode did not change.
        /// </summary>
        private Definition SetBillboardConfiguration(Definition definition, EntityChangeSet change)
        {
            FaceSet content;
            if ((content = definition.Content as FaceSet) != null)
            {
                foreach (var billboard in
                    change.ModifiedEntities
                        .Select(x => x.Node)
                        .OfType<IBillboard>())
                {
                    content = this.ToggleFaceCamera(content, billboard);
                }

                var result = definition.Clone();
                result.Content = (IContent)content;
                return result;
            }
            return definition;
        }

        /// <summary>
        /// Example: AlwaysFaceCamera true with ShadowsFaceSun true gives BILLBOARD_SUN, with
        /// ShadowsFaceSun false gives BILLBOARD_TRUE, and AlwaysFaceCamera false gives
        /// BILLBOARD_FALSE whatever ShadowsFaceSun is. The content is cloned only when the mode
        /// differs.
        /// </summary>
        private FaceSet ToggleFaceCamera(FaceSet content, IBillboard billboard)
        {
            var configuration = billboard.AlwaysFaceCamera
                ? billboard.ShadowsFaceSun
                    ? BillboardMode.BILLBOARD_SUN
                    : BillboardMode.BILLBOARD_TRUE
                : BillboardMode.BILLBOARD_FALSE
                ;
            if (content.BillboardConfiguration != configuration)
            {
                var builder = content.Clone();
                builder.BillboardConfiguration = configuration;
                return builder;
            }
            return content;
        }

        /// <summary>
        /// Does not check updating mode, unlike the model and visibility updates.
        /// </summary>
        public void ApplyMaterialChanges(IMaterialLibrary library, MaterialChangeSet change)
        {
            // Deduplicates the modified list so each material entry is created and set once.
            var foo = new HashSet<IMaterial>(change.ModifiedMaterials);
            foreach (var model in foo)
            {
                var result = this._materialExporter.CreateMaterialEntry(model, true);
                library.SetMaterial(new MaterialKey(((SketchupEntity)model).Id), result);
            }
            // Removals run after updates, so an id in both lists ends up removed.
            foreach (var id in change.RemovedMaterialIds)
            {
                library.RemoveMaterial(new MaterialKey(id));
            }
        }

        /// <summary>
        /// Recomputes IsVisible and IsLayerVisible for every face and sub-instance passed through
        /// UpdateModified. Only ids directly in the root definition take a new IsVisible. Example:
        /// root faces A and B with visibilitiesChanged [A] makes A hidden and B visible, even if B
        /// was hidden before.
        /// </summary>
        public void UpdateVisibility(ExportContext context,
            SketchupEntity[] visibilitiesChanged,
            Layer[] layers)
        {
            if (!context.IsInUpdatingMode)
            {
                return;
            }
            HashSet<MaterialKey> visibleSet;
            HashSet<MaterialKey> hiddenSet;
            // With no visibility list the visible set is empty, so IsVisible is always kept and
            // the null hidden set is never read.
            if (visibilitiesChanged == null)
            {
                visibleSet = new HashSet<MaterialKey>();
                hiddenSet = null;
            }
            else
            {
                var rootDefinition = context.RootInstance.Definition;
                var instanceIds = rootDefinition.SubInstances.Select(x => x.Id);
                // Casts the root content to FaceSet, so a root with other content throws
                // InvalidCastException here.
                var faceIds = ((FaceSet)rootDefinition.Content).Faces.Select(x => x.Id);
                visibleSet = new HashSet<MaterialKey>(instanceIds.Concat(faceIds));
                hiddenSet = new HashSet<MaterialKey>(visibilitiesChanged.Select(x => new MaterialKey(x.Id)));
            }
            HashSet<MaterialKey> hiddenLayers;
            // A null layer array keeps every IsLayerVisible. A non-null array marks an item
            // layer-hidden only if its layer is listed; items without a layer count as visible.
            if (layers == null)
            {
                hiddenLayers = null;
            }
            else
            {
                hiddenLayers = new HashSet<MaterialKey>(layers.Select(x => new MaterialKey(((SketchupEntity)x).Id)));
            }
            context.UpdateModified(
                definition => definition,
                subInstance => WithNewVisibility(subInstance, visibleSet, hiddenSet, hiddenLayers),
                face => WithNewVisibility(face, visibleSet, hiddenSet, hiddenLayers));
        }

        /// <summary>
        /// Returns the original instance when both flags are unchanged, so a clone is made only for
        /// a real change.
        /// </summary>
        private static Instance WithNewVisibility(Instance subInstance,
            ISet<MaterialKey> visibleSet,
            ISet<MaterialKey> hiddenSet,
            ISet<MaterialKey> hiddenLayers)
        {
            var isVisible = visibleSet.Contains(subInstance.Id)
                ? !hiddenSet.Contains(subInstance.Id)
                : subInstance.IsVisible;
            var isLayerVisible = hiddenLayers == null
                ? subInstance.IsLayerVisible
                : !subInstance.Layer.HasValue || !hiddenLayers.Contains(subInstance.Layer);

            if (isVisible == subInstance.IsVisible && isLayerVisible == subInstance.IsLayerVisible)
            {
                return subInstance;
            }
            var builder = subInstance.Clone();
            builder.IsVisible = isVisible;
            builder.IsLayerVisible = isLayerVisible;
            return builder;
        }

        /// <summary>
        /// Same rules as the Instance overload, applied to faces.
        /// </summary>
        private static MeshData WithNewVisibility(MeshData face,
            ISet<MaterialKey> visibleSet,
            ISet<MaterialKey> hiddenSet,
            ISet<MaterialKey> hiddenLayers)
        {
            var isVisible = visibleSet.Contains(face.Id)
                ? !hiddenSet.Contains(face.Id)
                : face.IsVisible;
            var isLayerVisible = hiddenLayers == null
                ? face.IsLayerVisible
                : !face.Layer.HasValue || !hiddenLayers.Contains(face.Layer);

            if (isVisible == face.IsVisible && isLayerVisible == face.IsLayerVisible)
            {
                return face;
            }
            var builder = face.Clone();
            builder.IsVisible = isVisible;
            builder.IsLayerVisible = isLayerVisible;
            return builder;
        }

        /// <summary>
        /// Only faces and loop elements contribute extra entities. Each extra entity is filed under
        /// the changed parent's collection, not its own.
        /// </summary>
        private EntityChangeSet ExpandToChildEntities(EntityChangeSet change)
        {
            var changedEntities = change.ModifiedEntities.Concat(change.AddedEntities);
            var childEntities = changedEntities.SelectMany(parent => ChildDefinitionOf(parent.Node)
                .Select(child => new NodeChildren(child, parent.Children)));
            return this.UpdateChangeWithIsHiddenProperty(change, childEntities);
        }

        /// <summary>
        /// Merges extra entities into the modified set, collapsing duplicates through NodeChildren
        /// equality. Anything already in the added list is removed from modified so it is not
        /// exported twice. Added and removed lists are copied unchanged into a new set.
        /// </summary>
        private EntityChangeSet UpdateChangeWithIsHiddenProperty(EntityChangeSet geometryChange, IEnumerable<NodeChildren> entities)
        {
            HashSet<NodeChildren> modified = new HashSet<NodeChildren>(geometryChange.ModifiedEntities.Concat(entities));
            modified.ExceptWith(geometryChange.AddedEntities);

            EntityChangeSet change = new EntityChangeSet();
            change.AddedEntities.AddRange(geometryChange.AddedEntities);
            change.ModifiedEntities.AddRange(modified);
            change.RemovedEntityIds.AddRange(geometryChange.RemovedEntityIds);

            return change;
        }

        /// <summary>
        /// Faces expand to their adjacent faces and loop elements to their entities; every other
        /// entity type yields nothing.
        /// </summary>
        private static IEnumerable<SketchupEntity> ChildDefinitionOf(SketchupEntity entity)
        {
            switch (entity)
            {
                case IFace faceNode:
                {
                    return faceNode.AdjacentFaces();
                }
                case LoopElement loopNode:
                {
                    return loopNode.GetEntities();
                }
                default:
                {
                    return Enumerable.Empty<SketchupEntity>();
                }
            }
        }

        private EntityChangeSet AddPossiblyHiddenEntities(
            EntityChangeSet modifiedEntities, SceneModel invisibilityChange)
        {
            var newEntities = new List<NodeChildren>();

            // A non-empty active path means an edit context is open, and its innermost entity's
            // collection is scanned; otherwise the model's top-level entities are scanned.
            var pathHost = invisibilityChange.Model.ActivePath();
            var container = pathHost.Length > 0
                ? this.GetEntitiesOf(pathHost.Last())
                : invisibilityChange.Model.Entities;
            // A snapshot, so the scan does not depend on the collection while new entries are
            // built.
            var allEntities = container.ToArray();
            foreach (var entity in allEntities)
            {
                if (entity is ComponentInstance || entity is IGroupEntity || entity is IComponentEntity)
                    newEntities.Add(new NodeChildren(entity, container));
            }

            return this.UpdateChangeWithIsHiddenProperty(modifiedEntities, newEntities);
        }

        /// <summary>
        /// Calls ComputeTransform with the parent definition, which is null for a top-level
        /// collection.
        /// </summary>
        private mat4 GetWorldTransformation(IEntityCollection host)
        {
            return this._sceneObject.ComputeTransform(host.ParentDefinition).Inverse;
        }

        /// <summary>
        /// Anything that is not a group is cast to ComponentInstance, which throws
        /// InvalidCastException for other entity types.
        /// </summary>
        private IEntityCollection GetEntitiesOf(SketchupEntity entity)
        {
            var group = entity as IGroupEntity;
            if (group != null)
            {
                return group.Definition.Entities;
            }
            return ((ComponentInstance)entity).Definition.Entities;
        }

        /// <summary>
        /// Faces are filtered before sub-instances; each step returns its input unchanged when it
        /// removes nothing.
        /// </summary>
        private Definition RemoveEntities(Definition definition, ISet<MaterialKey> idsToRemove)
        {
            var withoutFaces = this.RemoveFaces(definition, idsToRemove);
            return this.RemoveSubInstances(withoutFaces, idsToRemove);
        }

        /// <summary>
        /// Non-FaceSet content is never filtered. When no face id matches, the original definition
        /// is returned and nothing is cloned.
        /// </summary>
        private Definition RemoveFaces(Definition definition, ISet<MaterialKey> idsToRemove)
        {
            var meshContent = definition.Content as FaceSet;
            if (meshContent == null)
            {
                return definition;
            }

            var faces = meshContent.Faces.ToList();
            if (faces.RemoveAll(x => idsToRemove.Contains(x.Id)) == 0)
            {
                return definition;
            }
            var meshBuilder = meshContent.Clone();
            meshBuilder.Faces = faces.ToArray();
            var rootBuilder = definition.Clone();
            rootBuilder.Content = (IContent)meshBuilder;
            return rootBuilder;
        }

        /// <summary>
        /// Returns the same definition when no sub-instance matches, otherwise a clone with the
        /// filtered array.
        /// </summary>
        private Definition RemoveSubInstances(Definition definition, ISet<MaterialKey> idsToRemove)
        {
            var subInstances = definition.SubInstances.ToList();
            if (subInstances.RemoveAll(x => idsToRemove.Contains(x.Id)) == 0)
            {
                return definition;
            }
            var rootBuilder = definition.Clone();
            rootBuilder.SubInstances = subInstances.ToArray();
            return rootBuilder;
        }

        /// <summary>
        /// New faces are dropped without error when the definition's content is not a FaceSet; an
        /// empty list returns the input.
        /// </summary>
        private Definition AddFaces(Definition definition, IList<MeshData> faces)
        {
            if (faces.Count > 0)
            {
                var meshContent = definition.Content as FaceSet;
                if (meshContent != null)
                {
                    var meshBuilder = meshContent.Clone();
                    meshBuilder.Faces = meshContent.Faces.Concat(faces).ToArray();
                    var rootBuilder = definition.Clone();
                    rootBuilder.Content = (IContent)meshBuilder;
                    return rootBuilder;
                }
            }
            return definition;
        }

        /// <summary>
        /// An empty list returns the input unchanged; otherwise the new instances are appended
        /// after the existing ones in a clone.
        /// </summary>
        private Definition AddSubInstances(Definition definition, IList<Instance> subInstance)
        {
            if (subInstance.Count == 0)
            {
                return definition;
            }
            var rootBuilder = definition.Clone();
            rootBuilder.SubInstances = definition.SubInstances.Concat(subInstance).ToArray();
            return rootBuilder;
        }

        /// <summary>
        /// Only LightDefinition content is rebuilt, from the light serialized on the parent
        /// definition; if none can be loaded the definition stays as it was.
        /// </summary>
        private Definition UpdateLight(Definition definition, EntityKey parentDefinition)
        {
            if (!(definition.Content is LightDefinition))
            {
                return definition;
            }
            SketchupLight light = this._lightSerializer.LoadFromEntity(parentDefinition);
            if (light == null)
            {
                return definition;
            }
            var result = definition.Clone();
            result.Content = (IContent)light.CreateDefinition();
            return result;
        }

        /// <summary>
        /// Get-or-create: the first entity seen for a collection creates its empty change set, and
        /// later entities share it.
        /// </summary>
        private static EntityChangeSet GetModelChange(IEntityCollection definition, Dictionary<IEntityCollection, EntityChangeSet> modelChangesPerDefinition)
        {
            EntityChangeSet addTo;
            if (!modelChangesPerDefinition.TryGetValue(definition, out addTo))
            {
                modelChangesPerDefinition[definition] = addTo = new EntityChangeSet();
            }
            return addTo;
        }
    }
}
