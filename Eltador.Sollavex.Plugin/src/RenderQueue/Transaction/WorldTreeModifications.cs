/*
 * Builds a new tessellation set and a new root model definition from a world tree delta, returning
 * fresh collections instead of changing the ones passed in. The tessellations returned by
 * ApplyTessellations are what ApplyDelta needs, so that call comes first. ApplyDelta refreshes the
 * light cache, drops removed objects and lights, appends newly parsed objects and lights, and then
 * applies transform and material changes. Each stage is a lazy sequence that is only evaluated
 * when the final array is built.
 */
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.Sollavex.Plugin.Api.Marshaling;
using Eltador.Sollavex.Plugin.ArtificialLight;
using Eltador.Sollavex.Plugin.Geometry;
using Eltador.Sollavex.Plugin.RenderQueue.Models;
using GlmSharp;

namespace Eltador.Sollavex.Plugin.RenderQueue.Transaction {
	public sealed class WorldTreeModifications : IWorldTreeModifications {
		private readonly ISollavexGeometryParser _geometryParser;
		private readonly ISollavexLightCache _lightCache;
		private readonly ISollavexLightParser _lightParser;

		public WorldTreeModifications(
			ISollavexGeometryParser geometryParser,
			ISollavexLightCache lightCache,
			ISollavexLightParser lightParser) {
			_geometryParser = geometryParser;
			_lightCache = lightCache;
			_lightParser = lightParser;
		}

		public ExportedTessellations ApplyTessellations(
			ExportedTessellations currentTessellations,
			SollavexWorldTreeDelta worldTreeDelta) {
			// In some situations, Sollavex sends the deletion and the creation action for the same tessellation id.
			// We must track all tessellation ids created to prevent deleting the newly created entries.
			List<VgsId> addedIds = worldTreeDelta.TessellationAdded.Select(t => t.Id).ToList();
			// New tessellations go first, and existing entries whose id is being re-added are
			// filtered out, so ToDictionary gets each key once from the current set. Example:
			// current {A,B}, removed {A}, added {B,C} gives {B (new), C}.
			ExportedTessellations tessellationsToAdd =
				_geometryParser.CreateTessellations(worldTreeDelta.TessellationAdded);
			IEnumerable<KeyValuePair<VgsId, ExportedTessellation[]>> filteredTessellations =
				currentTessellations.Where(kvp => !worldTreeDelta.TessellationRemoved.Contains(kvp.Key) && !addedIds.Contains(kvp.Key));
			return new ExportedTessellations(
				tessellationsToAdd.Concat(filteredTessellations).ToDictionary(kvp => kvp.Key, kvp => kvp.Value));
		}

		public ExportedModelDefinition ApplyDelta(
			ExportedModelDefinition currentRoot,
			SollavexWorldTreeDelta worldTreeDelta,
			ExportedTessellations tessellations) {
			// The cache is given the new tessellations, so mesh lights can use geometry added in
			// this same delta; only SollavexMeshLight entries from LightsAdded are passed to it.
			UpdateLightCache(worldTreeDelta, tessellations);

			ExportedModelInstance[] currentInstances = currentRoot.SubInstances;

			// Filter out removed objects
			IEnumerable<ExportedModelInstance> objectsToAdd = FilterRemovedObjects(worldTreeDelta, currentInstances);

			// New objects and then new lights are appended after the surviving instances, so
			// existing instances keep their relative order.
			IEnumerable<ExportedModelInstance> objectsAfterUpdates
				= AddObjects(worldTreeDelta, objectsToAdd, tessellations);
			IEnumerable<ExportedModelInstance> lightsAfterUpdates
				= AddLights(worldTreeDelta, objectsAfterUpdates, tessellations);
			// Modifications run after the additions, so a transform or material change in the same
			// delta also reaches objects added by it.
			IEnumerable<ExportedModelInstance> instancesAfterPropertyChanges = ApplyModifications(
				worldTreeDelta,
				lightsAfterUpdates);

			// Materializing here runs the whole lazy chain once, before the root is rebuilt.
			ExportedModelInstance[] updatedInstances = instancesAfterPropertyChanges.ToArray();
			return currentRoot with { SubInstances = updatedInstances };
		}

		private void UpdateLightCache(SollavexWorldTreeDelta worldTreeDelta, ExportedTessellations tessellations) {
			// Removals are passed to the cache before additions.
			_lightCache.RemoveLights(worldTreeDelta.LightsRemoved);
			_lightCache.AddLights(
				worldTreeDelta
					.LightsAdded
					.OfType<SollavexMeshLight>(),
				tessellations);
		}

		private IEnumerable<ExportedModelInstance> AddObjects(
			SollavexWorldTreeDelta worldTreeDelta,
			IEnumerable<ExportedModelInstance> currentInstances,
			ExportedTessellations tessellations) {
			ExportedModelInstance[] objectsToAdd = _geometryParser.CreateObjects(
				worldTreeDelta.ObjectsAdded,
				tessellations);
			return currentInstances.Concat(objectsToAdd);
		}

		private IEnumerable<ExportedModelInstance> AddLights(
			SollavexWorldTreeDelta worldTreeDelta,
			IEnumerable<ExportedModelInstance> currentInstances,
			ExportedTessellations tessellations) {
			IEnumerable<ExportedModelInstance> lightsToAdd = _lightParser.CreateLights(
				worldTreeDelta.LightsAdded,
				tessellations);
			return currentInstances.Concat(lightsToAdd);
		}

		private static IEnumerable<ExportedModelInstance> FilterRemovedObjects(
			SollavexWorldTreeDelta worldTreeDelta,
			IEnumerable<ExportedModelInstance> currentInstances) {
			IEnumerable<ExportId> deleteIds = worldTreeDelta
				.ObjectsRemoved
				.Select(o => new ExportId(o));
			IEnumerable<ExportId> deleteLightIds = worldTreeDelta
				.LightsRemoved
				.Select(o => new ExportId(o));
			// Ids of lights being added are also removed from the current instances, so a light
			// sent again replaces its old instance instead of appearing twice.
			IEnumerable<ExportId> deleteAddedLights = worldTreeDelta
				.LightsAdded
				.Select(o => new ExportId(o.Id));
			// The set makes each instance check a hash lookup instead of scanning all three id
			// lists.
			var deleteExportIds = new HashSet<ExportId>(deleteIds.Concat(deleteLightIds).Concat(deleteAddedLights));
			return currentInstances.Where(i => !deleteExportIds.Contains(i.Id));
		}

		private IEnumerable<ExportedModelInstance> ApplyModifications(
			SollavexWorldTreeDelta worldTreeDelta,
			IEnumerable<ExportedModelInstance> currentInstances) {
			Dictionary<ExportId, dmat4> transformLookup = GetTransformModifications(worldTreeDelta);
			Dictionary<ExportId, SollavexObjectMaterialsModified> materialLookup =
				GetMaterialModifications(worldTreeDelta);
			return currentInstances.Select(
				instance =>
					ApplyMaterialModified(ApplyTransformModified(instance, transformLookup),
						materialLookup));
		}

		/// <summary>
		/// ToDictionary throws if the delta holds two transform changes for the same id.
		/// </summary>
		private Dictionary<ExportId, dmat4> GetTransformModifications(SollavexWorldTreeDelta worldTreeDelta)
			=> worldTreeDelta
				.ObjectsTransformChanged
				.Select(
					change => (id: new ExportId(change.Id),
						transform: change.Transform))
				.ToDictionary(kvp => kvp.id, kvp => kvp.transform);

		/// <summary>
		/// As with transforms, a repeated id in ObjectsMaterialChanged makes ToDictionary throw.
		/// </summary>
		private static Dictionary<ExportId, SollavexObjectMaterialsModified> GetMaterialModifications(
			SollavexWorldTreeDelta worldTreeDelta)
			=> worldTreeDelta
				.ObjectsMaterialChanged
				.ToDictionary(change => new ExportId(
						change.Id),
					change => change);

		private static ExportedModelInstance ApplyTransformModified(
			ExportedModelInstance instance,
			IReadOnlyDictionary<ExportId, dmat4> transformLookup) {
			// If transform was previously modified:
			// Update the top level transformation matrix in the model
			// Note that the serialization of doubles might slightly differ from changes received through the SetTransform
			if (transformLookup.TryGetValue(instance.Id, out dmat4 transform)
			    && transform != instance.Transformation) {
				// The equality check above keeps the original instance when the incoming matrix
				// matches exactly; a difference of one bit still produces a copy.
				return instance with { Transformation = transform };
			}

			return instance;
		}

		private static ExportedModelInstance ApplyMaterialModified(
			ExportedModelInstance instance,
			IReadOnlyDictionary<ExportId, SollavexObjectMaterialsModified> lookup) {
			// If materials were previously modified:
			// Update the materials on all sub-sub-instances in the model
			if (!lookup.TryGetValue(instance.Id, out SollavexObjectMaterialsModified change)) {
				return instance;
			}

			IEnumerable<ExportedModelInstance> updatedSubInstances =
				instance.Definition.SubInstances.Select(
					(subPartInstance,
						index) => {
					// Sub-instances beyond the material list reuse its last id. Example: two
					// material ids and four sub-instances give indexes 0, 1, 1, 1. An empty list
					// gives -1, which selects ExportId.Empty.
					int idIndex = System.Math.Min(change.MaterialIds.Length - 1, index);
					ExportId exportId = idIndex == -1
						? ExportId.Empty
						: new ExportId(change.MaterialIds[idIndex]);
					// Front and back faces always get the same material.
					return subPartInstance with { FrontMaterial = exportId, BackMaterial = exportId };
				});
			ExportedModelDefinition newDefinition =
				instance.Definition with { SubInstances = updatedSubInstances.ToArray() };
			// Only this instance gets a new definition object; the original definition it shared
			// is left as it was.
			return instance with { Definition = newDefinition };
		}
	}
}
