/*
 * Applies a world-tree delta of asset hierarchies to a modifiable world tree. Each delta entry is
 * first squashed, which drops group levels and passes their read-only flag down, and then
 * removals, updates and creations run in that order. A normal asset becomes a chain of definitions
 * and instances that mirrors its hierarchy, built from the asset upward and hung on the root
 * definition; a per-instance reference count tracks sharing, so a removal detaches only the
 * topmost instance no other asset still uses. Assets carrying the invalid object id instead become
 * one flattened read-only instance directly under the root. Definitions and instances are records,
 * changed by building copies with `with` and swapping them in through Replace.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using GlmSharp;
using HierarchyObject = Eltador.Sollavex.Plugin.RenderQueue.Models.HierarchyObject;
using AssetObject = Eltador.Sollavex.Plugin.RenderQueue.Models.AssetObject;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction
{
    /// <inheritdoc cref="IAssetWorldTreeModifications" />
    public class AssetWorldTreeModifications : IAssetWorldTreeModifications
    {
        /// <summary>
        /// An asset whose ObjectId equals this all-ones value takes the InvalidHierarchy paths,
        /// which keep one flattened instance under the root instead of a chain of levels.
        /// </summary>
        private static readonly Guid InvalidGuid = new Guid("ffffffff-ffff-ffff-ffff-ffffffffffff");
        private readonly ISollavexModifiableWorldTree _worldTree;

        /// <summary>
        /// Maps each instance export id to the number of created normal assets whose hierarchy
        /// passes through it. A key is deleted when its count reaches zero, so RemoveAsset treats a
        /// missing key as "no longer shared".
        /// </summary>
        private readonly Dictionary<ExportId, int> _instanceRefCounter = new();

        public AssetWorldTreeModifications(ISollavexModifiableWorldTree worldTree)
        {
            _worldTree = worldTree;
        }

        /// <inheritdoc />
        public void Apply(SollavexWorldTreeDelta worldTreeDelta)
        {
            // Removals run first, so their reference counts drop before creations in the same
            // delta raise them again.
            RemoveAssets(worldTreeDelta.AssetsRemoved.Select(SquashGroups));
            UpdateAssets(worldTreeDelta.AssetsModified.Select(SquashGroups));
            CreateAssets(worldTreeDelta.AssetsAdded.Select(SquashGroups));
        }

        private void CreateAssets(IEnumerable<AssetHierarchy> assets)
        {
            //Eltador must sort added assets top to bottom. It is adding levels top to bottom.
            foreach (var assetHierarchy in assets)
            {
                if (assetHierarchy.AssetObject.ObjectId != InvalidGuid)
                {
                    CreateAsset(assetHierarchy);
                }
                else
                {
                    CreateInvalidHierarchyAsset(assetHierarchy);
                }
            }
        }

        private void UpdateAssets(IEnumerable<AssetHierarchy> assets)
        {
            //Eltador must sort updated assets bottom to top. It is updating levels from root to leaf.
            foreach (var assetHierarchy in assets)
            {
                if (assetHierarchy.AssetObject.ObjectId != InvalidGuid)
                {
                    UpdateAsset(assetHierarchy);
                }
                else
                {
                    UpdateInvalidHierarchyAsset(assetHierarchy);
                }
            }
        }

        private void RemoveAssets(IEnumerable<AssetHierarchy> assets)
        {
            //Eltador must sort removed assets bottom to top. It is removing the ones that become "independend" topmost.
            foreach (var assetHierarchy in assets)
            {
                if (assetHierarchy.AssetObject.ObjectId != InvalidGuid)
                {
                    RemoveAsset(assetHierarchy);
                }
                else
                {
                    RemoveInvalidHierarchyAsset(assetHierarchy);
                }
            }
        }

        /// <summary>
        /// No intermediate definitions are built and no reference counts change; the combined
        /// transform of all levels is baked into the single instance, which is forced read-only.
        /// </summary>
        private void CreateInvalidHierarchyAsset(AssetHierarchy assetHierarchy)
        {
            var isLayerVisible = assetHierarchy.LayerObject.IsVisible;
            var layerId = assetHierarchy.LayerObject.InstanceExportId;
            var assetObject = assetHierarchy.AssetObject;
            var content = new ExportedAsset() {Id = assetObject.AssetId, Source = assetObject.SourceType};
            var definition = AddDefinition(assetObject.DefinitionExportId, content);
            var instance = AddInstance(assetHierarchy.AssetInstanceExportId, definition, true,
                assetObject.IsVisible, isLayerVisible, layerId, GetInvalidHierarchyTransform(assetHierarchy),
                assetObject.ParametricOptionsData);
            AddFinishedAsset(instance);
        }

        /// <summary>
        /// Only the single flattened instance is compared; it is replaced when layer visibility,
        /// visibility, the read-only flag or the combined transform differs from the stored
        /// instance.
        /// </summary>
        private void UpdateInvalidHierarchyAsset(AssetHierarchy assetHierarchy)
        {
            var hierarchyObject = assetHierarchy.LayerObject;

            var id = assetHierarchy.AssetInstanceExportId;
            var oldInstance = _worldTree.GetInstance(id);
            var transform = GetInvalidHierarchyTransform(assetHierarchy);
            if (oldInstance.IsLayerVisible != hierarchyObject.IsVisible || HasObjectChanged(oldInstance, assetHierarchy.AssetObject, transform))
            {
                var newInstance = oldInstance with
                {
                    IsReadonly = true,
                    IsVisible = assetHierarchy.AssetObject.IsVisible,
                    IsLayerVisible = hierarchyObject.IsVisible,
                    Transformation = transform
                };
                _worldTree.Replace(oldInstance, newInstance);
            }
        }

        /// <summary>
        /// Removal is by id from the root definition's sub-instances only, matching where
        /// CreateInvalidHierarchyAsset placed the instance.
        /// </summary>
        private void RemoveInvalidHierarchyAsset(AssetHierarchy assetHierarchy)
        {
            ExportedModelDefinition root = _worldTree.RootInstance.Definition;
            var removeId = assetHierarchy.AssetInstanceExportId;
            _worldTree.Replace(root, root with
            {
                SubInstances = root.SubInstances.Where(i => i.Id != removeId).ToArray()
            });
        }

        /// <summary>
        /// Group levels are dropped, but a group's read-only flag is ORed into the next level, and
        /// chained groups pass it along because last holds the updated copy. Example: [Layer,
        /// Group(readonly), Group, Symbol, Asset] becomes [Layer, Symbol(readonly), Asset].
        /// </summary>
        private static AssetHierarchy SquashGroups(AssetHierarchy assetHierarchy)
        {
            var hierarchies = new List<HierarchyObject>();
            HierarchyObject? last = null;
            foreach (var objectHierarchy in assetHierarchy.HierarchyWithAsset)
            {
                var current = objectHierarchy;
                if (last?.HierarchyType == HierarchyType.Group)
                {
                    current = current with {IsReadonly = current.IsReadonly || last.IsReadonly};
                }

                if (current.HierarchyType != HierarchyType.Group) hierarchies.Add(current);

                last = current;
            }

            return assetHierarchy with {HierarchyWithAsset = hierarchies.ToArray()};
        }

        /// <summary>
        /// Counts are raised before any tree work, and the chain is built bottom-up: the asset
        /// instance is created first, then each higher level gets a definition containing the
        /// instance below it plus its own instance, and the topmost instance is attached to the
        /// root definition.
        /// </summary>
        private void CreateAsset(AssetHierarchy assetHierarchy)
        {
            IncreaseRefCount(assetHierarchy);

            var isLayerVisible = assetHierarchy.LayerObject.IsVisible;
            var layerId = assetHierarchy.LayerObject.InstanceExportId;

            var instance = CreateAssetInstance(assetHierarchy.AssetObject, isLayerVisible, layerId);

            // Reversing walks from the level just above the asset toward the top, so each new
            // definition can contain the instance built in the previous step.
            foreach (var hierarchyObject in assetHierarchy.HierarchyWithoutAsset.Reverse())
            {
                var definitionId = hierarchyObject.DefinitionExportId;
                var instanceId = hierarchyObject.InstanceExportId;
                var definition = instance == null ? AddDefinition(definitionId) : AddDefinition(definitionId, instance);

                instance = AddInstance(instanceId, definition, hierarchyObject.IsReadonly, hierarchyObject.IsVisible,
                    isLayerVisible, layerId, hierarchyObject.Transform);
            }

            AddFinishedAsset(instance!);
        }

        /// <summary>
        /// Every level, the asset included, gains one; a first sighting stores 1. Two assets under
        /// the same symbol leave that symbol's count at 2.
        /// </summary>
        private void IncreaseRefCount(AssetHierarchy assetHierarchy)
        {
            foreach (var hierarchyObject in assetHierarchy.HierarchyWithAsset)
            {
                if (!_instanceRefCounter.TryGetValue(hierarchyObject.InstanceExportId, out var refCounter))
                    refCounter = 1;
                else
                    refCounter++;

                _instanceRefCounter[hierarchyObject.InstanceExportId] = refCounter;
            }
        }

        /// <summary>
        /// Walks from the asset upward and replaces a level's instance only when its layer
        /// visibility, read-only flag, visibility or transform differs, so unchanged levels are
        /// left alone.
        /// </summary>
        private void UpdateAsset(AssetHierarchy assetHierarchy)
        {
            var hierarchyObject = assetHierarchy.LayerObject;

            foreach (var objectHierarchy in assetHierarchy.HierarchyWithAsset.Reverse())
            {
                var id = objectHierarchy.InstanceExportId;
                var oldInstance = _worldTree.GetInstance(id);
                var transform = GetTransformation(objectHierarchy);
                if (oldInstance.IsLayerVisible != hierarchyObject.IsVisible || HasObjectChanged(oldInstance, objectHierarchy, transform))
                {
                    var newInstance = oldInstance with
                    {
                        IsReadonly = objectHierarchy.IsReadonly, 
                        IsVisible = objectHierarchy.IsVisible, 
                        IsLayerVisible = hierarchyObject.IsVisible,
                        Transformation = transform
                    };
                    _worldTree.Replace(oldInstance, newInstance);
                }
            }
        }

        /// <summary>
        /// Counts are lowered first, then the walk goes down from the root: each still-counted
        /// instance becomes the parent whose definition is searched next, and the first uncounted
        /// one is detached. Example: assets A and B share layer L and symbol S; removing A leaves L
        /// and S at 1 and deletes A's key, so A is removed from S's definition. If any level is
        /// missing from the tree, nothing is detached.
        /// </summary>
        private void RemoveAsset(AssetHierarchy assetHierarchy)
        {
            DecreaseRefCount(assetHierarchy);

            ExportedModelInstance? candidate = null;
            var root = _worldTree.RootInstance.Definition;
            foreach (var objectHierarchy in assetHierarchy.HierarchyWithAsset)
            {
                var id = objectHierarchy.InstanceExportId;
                if (!_worldTree.TryGetInstance(id, out var instance))
                    return;
                if (!_instanceRefCounter.TryGetValue(id, out _))
                {
                    candidate = instance;
                    break;
                }

                root = instance.Definition;
            }

            // When every level is still counted, candidate stays null and the definition is
            // replaced by one with the same sub-instances.
            _worldTree.Replace(root, root with
            {
                SubInstances = root.SubInstances.Where(i => i != candidate).ToArray()
            });
        }


        /// <summary>
        /// Ids that were never counted are skipped, so counts never go below zero.
        /// </summary>
        private void DecreaseRefCount(AssetHierarchy assetHierarchy)
        {
            foreach (var hierarchyObject in assetHierarchy.HierarchyWithAsset)
            {
                if (!_instanceRefCounter.TryGetValue(hierarchyObject.InstanceExportId, out var refCounter))
                    continue;

                refCounter--;
                if (refCounter == 0) _instanceRefCounter.Remove(hierarchyObject.InstanceExportId);
                else
                    _instanceRefCounter[hierarchyObject.InstanceExportId] = refCounter;
            }
        }

        /// <summary>
        /// The asset level's definition carries the ExportedAsset content; an existing definition
        /// with that id is reused with its content unchanged.
        /// </summary>
        private ExportedModelInstance? CreateAssetInstance(AssetObject assetObject, bool isLayerVisible,
            ExportId layerExportId)
        {
            var content = new ExportedAsset() {Id = assetObject.AssetId, Source = assetObject.SourceType};
            var definition = AddDefinition(assetObject.DefinitionExportId, content);
            return AddInstance(assetObject.InstanceExportId, definition, assetObject.IsReadonly, assetObject.IsVisible,
                isLayerVisible, layerExportId, GetTransformation(assetObject),
                assetObject.ParametricOptionsData);
        }

        /// <summary>
        /// Layer visibility is not part of this check; callers compare it separately against the
        /// layer object.
        /// </summary>
        private static bool HasObjectChanged(ExportedModelInstance oldInstance, HierarchyObject newObject, dmat4 transform)
            => oldInstance.IsReadonly != newObject.IsReadonly
               || oldInstance.IsVisible != newObject.IsVisible
               || oldInstance.Transformation != transform;

        /// <summary>
        /// Multiplies every level's transform in list order starting from identity, converting the
        /// asset level, then scales uniformly by the last symbol's scale factor, or by 1 when no
        /// symbol exists. Example: levels T1, T2 and asset A give T1 * T2 * A' * Scale(s).
        /// </summary>
        private static dmat4 GetInvalidHierarchyTransform(AssetHierarchy assetHierarchy)
        {
            var assetTransform = assetHierarchy.HierarchyWithAsset.Select(GetTransformation).Aggregate(dmat4.Identity, (l, r) => l * r);
            var scaleFactor = assetHierarchy.HierarchyWithoutAsset.OfType<SymbolObject>().Select(s => s.SymbolScaleFactor).DefaultIfEmpty(1).LastOrDefault();
            return assetTransform * dmat4.Scale(scaleFactor);
        }

        /// <summary>
        /// Only asset-level transforms go through the asset-space conversion; every other level's
        /// transform is used as stored.
        /// </summary>
        private static dmat4 GetTransformation(HierarchyObject hierarchyObject)
        {
            if (hierarchyObject.HierarchyType == HierarchyType.Asset)
                return SollavexTransformationOperations.FromVwAssetSpaceToVwSpace(hierarchyObject.Transform);
            else return hierarchyObject.Transform;
        }

        /// <summary>
        /// Adds the topmost instance under the root definition's id through the sub-instance
        /// overload, which also detaches it from any other parent first.
        /// </summary>
        private void AddFinishedAsset(ExportedModelInstance instance)
        {
            var rootDefinition = _worldTree.RootInstance.Definition;

            //Important make sure to readd the definition to the tree, as otherwise the changes will not be visible
            AddDefinition(rootDefinition.Id, instance);
        }

        /// <summary>
        /// Returns the existing definition, or a new empty one that is not yet stored in the tree;
        /// it reaches the tree through the instance that references it.
        /// </summary>
        private ExportedModelDefinition AddDefinition(ExportId definitionId)
        {
            if (!_worldTree.TryGetDefinition(definitionId, out var definition))
                definition = new ExportedModelDefinition()
                {
                    Id = definitionId, SubInstances = Array.Empty<ExportedModelInstance>()
                };

            return definition;
        }

        /// <summary>
        /// Moves subInstance under definitionId. Example: instance X currently under D1 and now
        /// placed under D2, so D1 is replaced without X and D2 is replaced with X appended. A
        /// definition that does not exist yet is returned new, holding only subInstance, without
        /// touching the tree.
        /// </summary>
        private ExportedModelDefinition AddDefinition(ExportId definitionId, ExportedModelInstance subInstance)
        {
            //Remove subinstance from possible old defnition
            if (_worldTree.TryGetParentOfInstance(subInstance, out var oldDefinition) && oldDefinition.Id != definitionId)
            {
                var newSubInstances = oldDefinition.SubInstances.Where(i => i.Id != subInstance.Id).ToArray();
                _worldTree.Replace(oldDefinition, oldDefinition with { SubInstances = newSubInstances });
            }

            //Add subinstance to new definition
            if (!_worldTree.TryGetDefinition(definitionId, out var definition))
                //Create new definition with subinstance
                return new ExportedModelDefinition()
                {
                    Id = definitionId, SubInstances = new ExportedModelInstance[] {subInstance}
                };
            
            //subinstancse does not yet exist in definition
            if (definition.SubInstances.All(i => i.Id != subInstance.Id))
            {
                // The existing sub-instances keep their order and the new one is appended last.
                var newDefinition = definition with {SubInstances = AddToSubInstances(definition.SubInstances, subInstance)};
                _worldTree.Replace(definition, newDefinition);
                return newDefinition;
            }
            //subinstancse already exists
            //Do not change readonly, this could cause a corrupted tree
            return definition;
        }

        /// <summary>
        /// The content is used only when the definition is new; an existing definition keeps its
        /// content.
        /// </summary>
        private ExportedModelDefinition AddDefinition(ExportId definitionId, ExportedModelContent content)
        {
            if (!_worldTree.TryGetDefinition(definitionId, out var definition))
                definition = new ExportedModelDefinition()
                {
                    Id = definitionId, Content = content
                };

            return definition;
        }

        /// <summary>
        /// Material ids are always empty, and parametric data stays null except at the asset level.
        /// The stored instance is replaced only if one with this id already exists; otherwise the
        /// caller places the returned instance into a parent definition.
        /// </summary>
        private ExportedModelInstance? AddInstance(ExportId instanceId, ExportedModelDefinition definition,
            bool isReadonly, bool isVisible,
            bool isLayerVisible, ExportId layerId, dmat4 transform, string parametricOptionsData = null)
        {
            var instance = new ExportedModelInstance
            {
                Id = instanceId,
                Definition = definition,
                IsReadonly = isReadonly,
                IsVisible = isVisible,
                Layer = layerId,
                IsLayerVisible = isLayerVisible,
                Transformation = transform,
                FrontMaterial = ExportId.Empty,
                BackMaterial = ExportId.Empty,
                AssetParametricOptionsData = parametricOptionsData
            };

            if (_worldTree.TryGetInstance(instanceId, out var existing))
            {
                _worldTree.Replace(existing, instance);
            }

            return instance;
        }

        /// <summary>
        /// Returns a new array one longer, with newInstance last; the input array is not changed.
        /// Two existing entries give a result of length 3.
        /// </summary>
        private ExportedModelInstance[] AddToSubInstances(ExportedModelInstance[] existing,
            ExportedModelInstance newInstance)
        {
            var newSubInstances = new ExportedModelInstance[existing.Length + 1];
            existing.CopyTo(newSubInstances, 0);
            newSubInstances[^1] = newInstance;
            return newSubInstances;
        }

        /// <inheritdoc />
        public bool ApplyLayerVisibility(LayerVisibilityChanged[] changedLayers)
        {
            // Every call throws; layer visibility is instead written into each instance's
            // IsLayerVisible by the create and update paths.
            throw new NotSupportedException("Not required in 2021 and up.");
        }
    }
}
