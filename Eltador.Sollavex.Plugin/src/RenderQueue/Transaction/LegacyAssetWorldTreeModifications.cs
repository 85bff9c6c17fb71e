/*
 * Applies a delta of placed assets to an exported world tree and, separately, pushes layer
 * visibility changes onto instances. Apply first drops group levels from each asset hierarchy,
 * then removes, updates and creates assets in that order. Creation builds each chain from the
 * inside out: the asset instance comes first, each enclosing hierarchy object wraps the previous
 * instance in a definition, and the outermost instance is hung under the root definition. Every
 * read and write goes through the injected world tree, whose Replace swaps an old definition or
 * instance for a new copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using Eltador.WorldExport;

using GlmSharp;

using VwExportId = Eltador.Cad.ExportedWorld.ExportId;
using HierarchyObject = Eltador.Sollavex.Plugin.RenderQueue.Models.HierarchyObject;
using AssetObject = Eltador.Sollavex.Plugin.RenderQueue.Models.AssetObject;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction
{
	/// <summary>
	/// Replaces placed sollavex assets in the export world tree with the new representation as placed assets.
	/// </summary>
	public class LegacyAssetWorldTreeModifications : IAssetWorldTreeModifications
	{
		/// <summary>
		/// Sentinel object id: an asset object carrying it gets no asset instance, so CreateAsset
		/// builds only the enclosing levels.
		/// </summary>
		private static readonly Guid InvalidGuid = new Guid( "ffffffff-ffff-ffff-ffff-ffffffffffff" );

		private readonly ISollavexModifiableWorldTree _worldTree;

		public LegacyAssetWorldTreeModifications ( ISollavexModifiableWorldTree worldTree )
		{
			_worldTree = worldTree;
		}

		public void Apply ( SollavexWorldTreeDelta worldTreeDelta )
		{
			RemoveAssets( worldTreeDelta.AssetsRemoved.Select( SquashGroups ) );
			// A modified asset whose path can no longer be followed from the root is created
			// rather than updated.
			UpdateAssets( worldTreeDelta.AssetsModified.Select( SquashGroups ) );
			CreateAssets( worldTreeDelta.AssetsAdded.Select( SquashGroups ) );
		}

		private void CreateAssets ( IEnumerable<AssetHierarchy> assets )
		{
			foreach ( AssetHierarchy assetHierarchy in assets )
			{
				CreateAsset( assetHierarchy );
			}
		}

		private void UpdateAssets ( IEnumerable<AssetHierarchy> assets )
		{
			foreach ( AssetHierarchy assetHierarchy in assets )
			{
				if ( DoesAssetExist( assetHierarchy ) )
				{
					UpdateAsset( assetHierarchy );
				}
				else
				{
					CreateAsset( assetHierarchy );
				}
			}
		}

		private void RemoveAssets ( IEnumerable<AssetHierarchy> assets )
		{
			foreach ( AssetHierarchy assetHierarchy in assets )
			{
				RemoveAsset( assetHierarchy );
			}
		}

		/// <summary>
		/// Keeps every non-group entry in order and drops groups. A group's readonly flag is ORed
		/// into the following entry, and because that updated entry becomes the previous one, the
		/// flag carries through a run of groups. Example: [readonly Group, Group, Asset] gives
		/// [Asset with IsReadonly true]. Only HierarchyWithAsset is rebuilt.
		/// </summary>
		private static AssetHierarchy SquashGroups ( AssetHierarchy assetHierarchy )
		{
			var hierarchy = new List<HierarchyObject>();
			HierarchyObject previousHierarchyObject = null;

			for ( int i = 0 ; i < assetHierarchy.HierarchyWithAsset.Length ; i++ )
			{
				HierarchyObject hierarchyObject = assetHierarchy.HierarchyWithAsset[i];
				if ( previousHierarchyObject?.HierarchyType == HierarchyType.Group )
				{
					// Take care, surprising behavior if a readonly group is replaced by an asset. Readonly flag will propagate
					// to the asset and its children.
					hierarchyObject = hierarchyObject with { IsReadonly = hierarchyObject.IsReadonly || previousHierarchyObject.IsReadonly };
				}

				if ( hierarchyObject.HierarchyType != HierarchyType.Group )
				{
					hierarchy.Add( hierarchyObject );
				}

				previousHierarchyObject = hierarchyObject;
			}

			return assetHierarchy with { HierarchyWithAsset = hierarchy.ToArray() };
		}

		/// <summary>
		/// Create a new asset based on the provided AssetHierarchy.
		/// </summary>
		/// <remarks>
		/// Since a single AssetHierarchy is placed on a single layer, we can reuse the visibility info.
		/// </remarks>
		private void CreateAsset ( AssetHierarchy assetHierarchy )
		{
			bool isLayerVisible = assetHierarchy.LayerObject.IsVisible;
			VwExportId layerId = assetHierarchy.LayerObject.InstanceExportId;
			ExportedModelInstance newAssetInstance = CreateAssetInstance( assetHierarchy.AssetObject, isLayerVisible, layerId );

			// DoesAssetExist follows HierarchyWithAsset from the root down, so the reversed walk
			// starts next to the asset and moves outward.
			foreach ( HierarchyObject hierarchyObject in assetHierarchy.HierarchyWithoutAsset.Reverse() )
			{
				VwExportId definitionId = hierarchyObject.DefinitionExportId;
				VwExportId instanceId = hierarchyObject.InstanceExportId;
				// Only the first pass can see null, when the asset instance was skipped, and gets
				// an empty or existing definition. Later passes move the previous instance into
				// this definition, out of any other parent.
				ExportedModelDefinition definition = newAssetInstance == null
					? AddDefinition( definitionId )
					: AddDefinition( definitionId, newAssetInstance );
				newAssetInstance = AddInstance( instanceId, definition, hierarchyObject.IsReadonly,
					hierarchyObject.IsVisible, isLayerVisible, layerId, hierarchyObject.Transform, null );
			}

			// With an empty HierarchyWithoutAsset, the asset instance itself goes directly under
			// the root.
			AddFinishedAsset( newAssetInstance );
		}

		private void UpdateAsset ( AssetHierarchy assetHierarchy )
		{
			// For the existing asset we need to check if the visibility was modified
			HierarchyObject layer = assetHierarchy.LayerObject;
			foreach ( HierarchyObject hierarchyObject in assetHierarchy.HierarchyWithAsset.Reverse() )
			{
				VwExportId instanceId = hierarchyObject.InstanceExportId;
				ExportedModelInstance instance = _worldTree.GetInstance( instanceId );
				// Each level is compared with the layer's visibility, so toggling the layer
				// rewrites every level. Unchanged levels are left alone.
				if ( instance.IsLayerVisible != layer.IsVisible || HasObjectChanged( instance, hierarchyObject ) )
				{
					_worldTree.Replace( instance, instance with
					{
						IsReadonly = hierarchyObject.IsReadonly,
						IsVisible = hierarchyObject.IsVisible,
						IsLayerVisible = layer.IsVisible,
						Transformation = GetTransformation( hierarchyObject )
					} );
				}
			}
		}

		/// <summary>
		/// Cuts the asset branch at the highest level that holds nothing else. Example: root &gt; A
		/// (two children) &gt; B (one child) &gt; asset. The asset, then B, become the candidate, A
		/// has siblings, so B is removed from A's definition.
		/// </summary>
		private void RemoveAsset ( AssetHierarchy assetHierarchy )
		{
			ExportedModelInstance candidate = null;
			ExportedModelDefinition definition = _worldTree.RootInstance.Definition;
			foreach ( HierarchyObject hierarchyObject in assetHierarchy.HierarchyWithAsset.Reverse() )
			{
				VwExportId instanceId = hierarchyObject.InstanceExportId;
				if ( !_worldTree.TryGetInstance( instanceId, out ExportedModelInstance instance ) )
				{
					// If any level is already missing, nothing is removed.
					return;
				}

				// Squash groups before calling this method, that gives us invariants here that we rely on to only update the first parent.
				// We can always consider the asset to be current and only get rid of the highest group that is otherwise empty.
				if ( instance.Definition.SubInstances.Length == 1 || instance.Definition.Content != null )
				{
					// A level holding only this branch, or holding content like the asset, can go
					// with it, so the candidate climbs to it.
					candidate = instance;
				}
				else
				{
					// First level with other children: the candidate is cut from its definition.
					// If no level breaks the loop, the root definition is used.
					definition = instance.Definition;
					break;
				}
			}

			_worldTree.Replace( definition, definition with
			{
				SubInstances = definition.SubInstances.Where( i => i != candidate ).ToArray()
			} );
		}

		/// <summary>
		/// Returns null for the sentinel id. Otherwise it reuses or creates the asset's definition
		/// and builds its instance, converting the transform out of asset space.
		/// </summary>
		private ExportedModelInstance CreateAssetInstance ( AssetObject assetObject, bool isLayerVisible, VwExportId layerId )
		{
			if ( assetObject.ObjectId == InvalidGuid )
			{
				return null;
			}

			Guid assetExportId = assetObject.AssetId;
			var asset = new ExportedAsset
			{
				Id = assetExportId,
				Source = assetObject.SourceType,
			};

			VwExportId definitionId = assetObject.DefinitionExportId;
			ExportedModelDefinition definition = AddDefinition( definitionId, asset );

			VwExportId instanceId = assetObject.InstanceExportId;
			return AddInstance( instanceId, definition, assetObject.IsReadonly, assetObject.IsVisible,
				isLayerVisible, layerId, SollavexTransformationOperations.FromVwAssetSpaceToVwSpace( assetObject.Transform ),
				assetObject.ParametricOptionsData );
		}

		/// <summary>
		/// Compares the same three fields UpdateAsset writes, using the same transform conversion,
		/// so a stored asset transform matches an unchanged one.
		/// </summary>
		private bool HasObjectChanged ( ExportedModelInstance oldInstance, HierarchyObject newObject )
		{
			return oldInstance.IsReadonly != newObject.IsReadonly
				|| oldInstance.IsVisible != newObject.IsVisible
				|| oldInstance.Transformation != GetTransformation( newObject );
		}

		/// <summary>
		/// Asset-typed objects hold transforms in asset space and are converted exactly as in
		/// CreateAssetInstance.
		/// </summary>
		private dmat4 GetTransformation ( HierarchyObject hierarchyObject )
		{
			return hierarchyObject.HierarchyType == HierarchyType.Asset
				? SollavexTransformationOperations.FromVwAssetSpaceToVwSpace( hierarchyObject.Transform )
				: hierarchyObject.Transform;
		}

		/// <summary>
		/// Moves the instance out of any other parent and appends it to the root definition unless
		/// an entry with its id is already there.
		/// </summary>
		private void AddFinishedAsset ( ExportedModelInstance instance )
		{
			ExportedModelDefinition rootDefinition = _worldTree.RootInstance.Definition;
			AddDefinition( rootDefinition.Id, instance );
		}

		/// <summary>
		/// A new definition is returned without being put in the tree. It enters the tree through
		/// the instance that refers to it.
		/// </summary>
		private ExportedModelDefinition AddDefinition ( VwExportId definitionId )
		{
			if ( !_worldTree.TryGetDefinition( definitionId, out ExportedModelDefinition definition ) )
			{
				return new ExportedModelDefinition { Id = definitionId, SubInstances = Array.Empty<ExportedModelInstance>() };
			}

			return definition;
		}

		private ExportedModelDefinition AddDefinition ( VwExportId definitionId, ExportedModelInstance subInstance )
		{
			// Detaches the instance, matched by id, from a parent with a different id, so it never
			// sits under two definitions.
			if ( _worldTree.TryGetParentOfInstance( subInstance, out ExportedModelDefinition oldParent ) && oldParent.Id != definitionId )
			{
				ExportedModelInstance[] updatedSubInstances = oldParent.SubInstances.Where( i => i.Id != subInstance.Id ).ToArray();
				_worldTree.Replace( oldParent, oldParent with { SubInstances = updatedSubInstances } );
			}

			if ( !_worldTree.TryGetDefinition( definitionId, out ExportedModelDefinition ancestorDefinition ) )
			{
				// New definitions hold only this instance and are not registered here.
				return new ExportedModelDefinition { Id = definitionId, SubInstances = new[] { subInstance } };
			}

			// The new instance is appended at the end. If an entry with its id exists, the
			// definition is returned unchanged.
			if ( ancestorDefinition.SubInstances.All( i => i.Id != subInstance.Id ) )
			{
				var updatedAncestorDefinition = ancestorDefinition with { SubInstances = AddToSubInstances( ancestorDefinition.SubInstances, subInstance ) };
				_worldTree.Replace( ancestorDefinition, updatedAncestorDefinition );
				return updatedAncestorDefinition;
			}

			return ancestorDefinition;
		}

		private ExportedModelDefinition AddDefinition ( VwExportId definitionId, ExportedModelContent content )
		{
			// An existing definition is returned as is, so its content is not replaced by the new
			// asset.
			if ( !_worldTree.TryGetDefinition( definitionId, out ExportedModelDefinition definition ) )
			{
				definition = new ExportedModelDefinition
				{
					Id = definitionId,
					Content = content
				};
			}

			return definition;
		}

		private ExportedModelInstance AddInstance ( VwExportId instanceId, ExportedModelDefinition definition,
			bool isReadonly, bool isVisible, bool isLayerVisible, VwExportId layerId, dmat4 transform, string parametricOptionsData )
		{
			// Materials are left empty. Parametric options are non-null only for the asset level.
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

			// Only an instance already in the tree is swapped in place. A new one is attached
			// later through AddDefinition.
			if ( _worldTree.TryGetInstance( instanceId, out ExportedModelInstance existingInstance ) )
			{
				_worldTree.Replace( existingInstance, instance );
			}

			return instance;
		}

		private bool DoesAssetExist ( AssetHierarchy assetHierarchy )
		{
			// Follows the instance ids level by level from the root. An empty hierarchy counts as
			// existing, and duplicate ids under one definition make SingleOrDefault throw.
			ExportedModelDefinition definition = _worldTree.RootInstance.Definition;
			foreach ( HierarchyObject hierarchyObject in assetHierarchy.HierarchyWithAsset )
			{
				VwExportId id = hierarchyObject.InstanceExportId;
				ExportedModelInstance instance = definition.SubInstances.SingleOrDefault( i => i.Id == id );
				if ( instance is null )
				{
					return false;
				}

				definition = instance.Definition;
			}

			return true;
		}

		/// <summary>
		/// Primarily created to avoid LINQ weirdness around multiple enumerations.
		/// </summary>
		private ExportedModelInstance[] AddToSubInstances ( ExportedModelInstance[] existing, ExportedModelInstance newInstance )
		{
			// Copies the existing entries and puts the new one last, keeping earlier order.
			// Example: three entries give a four-slot array.
			var expanded = new ExportedModelInstance[existing.Length + 1];
			existing.CopyTo( expanded, 0 );
			expanded[expanded.Length - 1] = newInstance;
			return expanded;
		}

		public bool ApplyLayerVisibility ( LayerVisibilityChanged[] changedLayers )
		{
			// ToDictionary throws if two changes name the same layer.
			Dictionary<VwExportId, bool> layerVisibility = changedLayers.ToDictionary( l => l.NewLayer.ExportId,
				l => l.NewLayer.Visibility == LayerVisibility.Visible );

			// The set removes definitions reached through more than one layer.
			var dependentDefinitions = new HashSet<ExportedModelDefinition>(
				changedLayers.SelectMany( layer => _worldTree.GetDefinitionsWithContentInLayer( layer.NewLayer.ExportId ) ) );

			var updatedAnything = false;
			foreach ( ExportedModelDefinition previousDefinition in dependentDefinitions )
			{
				// Re-read by id because an earlier Replace in this loop may have replaced the
				// definition.
				ExportedModelDefinition nextDefinition = _worldTree.GetDefinition( previousDefinition.Id );
				Dictionary<ExportedModelInstance, ExportedModelInstance> replacedInstances
					= GetReplacedInstances( nextDefinition, layerVisibility );
				if ( replacedInstances.Count > 0 )
				{
					ExportedModelDefinition modifiedDefinition = nextDefinition with
					{
						SubInstances = GetReplacedInstances( nextDefinition.SubInstances, replacedInstances )
					};
					_worldTree.Replace( nextDefinition, modifiedDefinition );
					updatedAnything = true;
				}
			}

			// True when at least one definition was replaced.
			return updatedAnything;
		}

		private static Dictionary<ExportedModelInstance, ExportedModelInstance> GetReplacedInstances (
			ExportedModelDefinition definition, Dictionary<VwExportId, bool> layerVisibility )
		{
			var replacedInstances = new Dictionary<ExportedModelInstance, ExportedModelInstance>();
			foreach ( ExportedModelInstance subInstance in definition.SubInstances )
			{
				// Instances with no layer, with a layer that did not change, or whose flag already
				// matches are left out.
				if ( subInstance.Layer.HasValue && layerVisibility.TryGetValue( subInstance.Layer, out bool isVisible )
												&& subInstance.IsLayerVisible != isVisible )
				{
					ExportedModelInstance updatedSubinstance = subInstance with { IsLayerVisible = isVisible };
					replacedInstances[subInstance] = updatedSubinstance;
				}
			}

			return replacedInstances;
		}

		private static ExportedModelInstance[] GetReplacedInstances (
			ExportedModelInstance[] instances, Dictionary<ExportedModelInstance, ExportedModelInstance> replacements )
		{
			if ( replacements.Count > 0 )
			{
				// Maps each instance to its replacement and keeps the rest, in the same order.
				return Array.ConvertAll( instances, x =>
				   replacements.TryGetValue( x, out ExportedModelInstance replacement ) ? replacement : x );
			}

			return instances;
		}
	}
}
