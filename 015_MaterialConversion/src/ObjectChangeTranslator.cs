/*
 * Applies a scene change set to a map of tessellations and to an instance definition's
 * sub-instances. ApplyTessellationChanges edits the caller's dictionary in place, first removing
 * and then adding entries. TranslateInstance passes light removals and additions to the light
 * binder, then clones the definition and runs its sub-instances through a chain: drop removed ids,
 * append resolved objects, lights and assets, then apply transform, material and visibility
 * changes keyed by MaterialId. The chain is lazy LINQ and is only enumerated by the final ToArray.
 */
using Eltador.Sollavex.Plugin.Models;
using GlmSharp;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MaterialConversion
{
    public sealed class ObjectChangeTranslator : ISceneTranslator
    {
        private readonly IElementResolver _elementResolver;
        private readonly ILightEventBinder _lightEventBinder;
        private readonly IGeometryTransformer _geometryTransformer;
        private readonly ISceneResolver _sceneResolver;

        public ObjectChangeTranslator( 
            IElementResolver elementResolver, 
            ILightEventBinder lightEventBinder,
            IGeometryTransformer geometryTransformer, 
            ISceneResolver sceneResolver )
        {
            _elementResolver = elementResolver;
            _lightEventBinder = lightEventBinder;
            _geometryTransformer = geometryTransformer;
            _sceneResolver = sceneResolver;
        }

        /// <summary>
        /// Removal runs before addition, so an id listed in both is first dropped and then re-added
        /// with the resolver's value. The returned dictionary is the same instance that was passed
        /// in, now modified.
        /// </summary>
        public Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> ApplyTessellationChanges( Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations, SceneChangeSet changes )
        {
            var remaining = RemoveTessellations( changes, tessellations );
            return AddTessellations( changes, remaining );
        }

        public ObjectDefinition TranslateInstance( ObjectDefinition definition, SceneChangeSet changes, Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations )
        {
            // Runs on every call, so translating several definitions with the same change set
            // repeats the binder's remove and add calls each time.
            UpdateLights( changes, tessellations );

            var result = definition.Clone();

            var subInstances = result.SubInstances;
            // Filtering happens before anything is appended, so only existing sub-instances are
            // dropped; a newly added item whose id is also listed as removed is kept.
            var kept = RemoveDeletedInstances( changes, subInstances );

            var withObjects = AddObjects( changes, kept, tessellations );
            var withLights = AddLights( changes, withObjects, tessellations );
            var withAssets = AddAssets( changes, withLights );
            var modified = ApplyModifications( changes, withAssets );

            // Enumerates the whole lazy chain here, including the per-instance modifications, and
            // stores the result on the clone, not on the input definition.
            result.SubInstances = modified.ToArray();
            return result;
        }

        private void UpdateLights( SceneChangeSet changes, Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations )
        {            
            _lightEventBinder.RemoveLights( changes.LightsRemoved );
            _lightEventBinder.AddLights( changes.LightsAdded, tessellations );
        }

        private Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> AddTessellations( SceneChangeSet changes, Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations )
        {                
            foreach (var entry in _elementResolver.LookupMap( changes.TessellationAdded ))
            {
                // Existing keys win and are never overwritten; if key A is already present, a
                // looked-up entry for A is ignored.
                if (!tessellations.ContainsKey( entry.Key))
                    tessellations.Add( entry.Key, entry.Value);                
            }

            return tessellations;
        }

        private static Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> RemoveTessellations( SceneChangeSet changes, Dictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations )
        {            
            foreach (var id in changes.TessellationRemoved)
            {
                // Removing an id that is not present does nothing, so repeated or unknown ids are
                // harmless.
                tessellations.Remove( id );
            }

            return tessellations;
        }

        private IEnumerable<SceneInstance> AddObjects( SceneChangeSet changes, IEnumerable<SceneInstance> instances, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations )
        {            
            var added = _elementResolver.ResolveItems( changes.ObjectsAdded, tessellations );
            return instances.Concat( added );
        }

        private IEnumerable<SceneInstance> AddLights( SceneChangeSet changes, IEnumerable<SceneInstance> instances, IReadOnlyDictionary<VgsId, IReadOnlyList<ObjectDefinition>> tessellations )
        {            
            var added = _sceneResolver.ResolveScene( changes.LightsAdded, tessellations );
            return instances.Concat( added );
        }

        private IEnumerable<SceneInstance> AddAssets( SceneChangeSet changes, IEnumerable<SceneInstance> instances )
        {            
            var added = _geometryTransformer.FilterItems( changes.AssetsAdded );
            return instances.Concat( added );
        }

        private static IEnumerable<SceneInstance> RemoveDeletedInstances( SceneChangeSet changes, IEnumerable<SceneInstance> instances )
        {            
            // Object, light and asset removals are pooled into one set, so an instance is dropped
            // if its Id matches a removed id of any of the three kinds.
            var excludedKeys = new HashSet<MaterialId>( changes.ObjectsRemoved.Concat( changes.LightsRemoved ).Concat( changes.AssetsRemoved).Select( id => new MaterialId( id) ) );
            return instances.Where( instance => !excludedKeys.Contains( instance.Id ) );
        }

        private IEnumerable<SceneInstance> ApplyModifications( SceneChangeSet changes, IEnumerable<SceneInstance> instances )
        {            
            var transforms = GetTransforms( changes );
            var materials = GetMaterialChanges( changes );
            var visibility = GetVisibilities( changes );

            // Order is transform, then material, then visibility; each step returns the same
            // reference when its map has no entry for the instance and a clone when it does.
            return instances.Select( instance =>
            {
                var updated = ApplyTransform( instance, transforms );
                updated = ApplyMaterial( updated, materials );
                updated = ApplyVisibility( updated, visibility );

                return updated;
            } );
        }

        private Dictionary<MaterialId, dmat4> GetTransforms( SceneChangeSet changes )
        {
            var objectTransforms = changes.ObjectsTransformChanged.Select( change => (id: new MaterialId( change.Id ), transform: change.Transform) );
            // Asset transforms are converted through the geometry transformer, while object
            // transform changes are used exactly as given.
            var assetTransforms = changes.AssetsModified.Select( asset => (id: new MaterialId( asset.Id ), transform: _geometryTransformer.TransformMatrix( asset.AssetObject.Transform) ) );

            // ToDictionary throws ArgumentException on a duplicate key, so an id must not appear
            // twice across object transform changes and modified assets combined.
            return objectTransforms.Concat( assetTransforms ).ToDictionary( pair => pair.id, pair => pair.transform );
        }

        private static Dictionary<MaterialId, MaterialListChange> GetMaterialChanges( SceneChangeSet changes )
        {            
            // Also throws if the same id has two material changes in one change set.
            return changes.ObjectsMaterialChanged.ToDictionary( change => new MaterialId( change.Id), change => change );
        }

        private static Dictionary<MaterialId, bool> GetVisibilities( SceneChangeSet changes )
        {            
            // Every modified asset contributes its current IsVisible, so each asset listed in
            // AssetsModified has its visibility set even if only its transform changed.
            return changes.AssetsModified.ToDictionary( asset => new MaterialId( asset.Id), asset => asset.AssetObject.IsVisible );
        }

        private static SceneInstance ApplyTransform( SceneInstance instance, IReadOnlyDictionary<MaterialId, dmat4> transforms )
        {
            if (!transforms.TryGetValue( instance.Id, out var transform ))
            {
                return instance;
            }
            else
            {
                var result = instance.Clone();
                result.Transformation = transform;

                return result;
            }
        }

        private static SceneInstance ApplyMaterial( SceneInstance instance, IReadOnlyDictionary<MaterialId, MaterialListChange> materials )
        {
            if (!materials.TryGetValue( instance.Id, out var materialChange ))
            {
                return instance;
            }
            else
            {
                var subInstances = instance.Definition.SubInstances.Select( ( subInstance, position ) =>
                {
                    // Positions beyond the material list reuse its last entry; with 3
                    // sub-instances and 2 material ids, positions 0, 1 and 2 map to indices 0, 1
                    // and 1. An empty list gives -1, which selects MaterialId.Empty.
                    var index = Math.Min( materialChange.MaterialIds.Length - 1, position );
                    var updated = subInstance.Clone();
                    updated.Material = index == -1 ? MaterialId.Empty : new MaterialId( materialChange.MaterialIds[index] );

                    return updated;
                } );
                
                // The new sub-instance array is set on a cloned definition attached to a cloned
                // instance, not on the input instance's Definition.
                var definition = instance.Definition.Clone();
                definition.SubInstances = subInstances.ToArray();

                var result = instance.Clone();
                result.Definition = definition;

                return result;
            }
        }

        private SceneInstance ApplyVisibility( SceneInstance instance, IReadOnlyDictionary<MaterialId, bool> visibility )
        {
            if (!visibility.TryGetValue( instance.Id, out var isVisible ))
            {
                return instance;
            }
            else
            {
                // Clones before writing IsVisible so the instance passed in keeps its old
                // visibility.
                var result = instance.Clone();
                result.IsVisible = isVisible;

                return result;
            }
        }
    }
}
