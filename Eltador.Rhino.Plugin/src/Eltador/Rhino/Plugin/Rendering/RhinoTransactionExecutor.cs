using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.ExportedWorld;
using Eltador.ExtensionMethods;
using Eltador.Rhino.Plugin.Materials;
using Eltador.WorldExport;
using Rhino.DocObjects;
using Rhino.Render;

namespace Eltador.Rhino.Plugin.Rendering
{
	/// <summary>Executes rhino document transactions into a world tree.</summary>
	public class RhinoTransactionExecutor
	{
		/// <summary>Geometry parser.</summary>
		private readonly RhinoGeometryParser _geometryParser;

		/// <summary>Material parser.</summary>
		private readonly RhinoMaterialParser _materialParser;

		/// <summary>Light parser.</summary>
		private readonly RhinoLightParser _lightParser;

		/// <summary>Rhino version.</summary>
		private readonly RhinoVersion _version;

		/// <summary>The FileFinderSession factory.</summary>
		private readonly IFileFinderSessionFactory _fileFinderSessionFactory;

		/// <summary>Constructor.</summary>
		public RhinoTransactionExecutor(
			RhinoGeometryParser geometryParser,
			RhinoMaterialParser materialParser,
			RhinoLightParser lightParser,
			RhinoVersion version,
			IFileFinderSessionFactory fileFinderSessionFactory)
		{
			_geometryParser = geometryParser;
			_materialParser = materialParser;
			_lightParser = lightParser;
			_version = version;
			_fileFinderSessionFactory = fileFinderSessionFactory;
		}

		/// <summary>
		///   Executes the given transaction into the given world. Note: The transaction will be disposed afterwards and
		///   cannot be reused.
		/// </summary>
		public void Execute(RhinoTransaction transaction, IRhinoModifiableWorldTree world,
			IModifiableMaterialsCollection materials)
		{
			// Meshes are built for every new object before any parse step runs, so the parsers
			// find them already cached; the returned references are held until the end of the
			// method.
			var meshes = PrecalculateMeshesForAddedAndModifiedObjects(transaction);

			// Materials are handled first so that new and updated materials exist in the
			// collection before the instances and faces that point at them are rebuilt.
			ExecuteMaterialChanges(transaction, materials, world);
			ExecuteLightChanges(transaction, world);
			ExecuteDefinitionChanges(transaction, world);
			ExecuteTopLevelObjectChanges(transaction, world);

			if (_version.SupportsTextureMappingEvent) {
				ExecuteTextureMappingChanges(transaction, world);
			}

			ExecuteLayerChanges(transaction, world);

			// Runs only after every change has been applied, because the parsers above read the
			// cached meshes. If an earlier step throws, this line is skipped and the references
			// are not disposed.
			meshes.ForEach(m => m.Dispose());
		}

		/// <summary>Executes material changes.</summary>
		private void ExecuteMaterialChanges(
			RhinoTransaction transaction,
			IModifiableMaterialsCollection materials,
			IRhinoModifiableWorldTree world)
		{
			var rhinoMaterials = transaction.RenderMaterials;

			foreach (var removedMaterialId in rhinoMaterials.RemovedElementIds) {
				materials.Remove(new ExportId(new RhinoMaterialId {RenderMaterialId = removedMaterialId}));
			}

			var fileFinderSession = _fileFinderSessionFactory.CreateSession(transaction.Document);
			foreach (var rhinoMaterial in rhinoMaterials.NewElements) {
				var material = _materialParser.ParseMaterial(rhinoMaterial, fileFinderSession);
				materials.AddOrUpdate(
					new ExportId(RhinoMaterialId.From(rhinoMaterial)),
					material);
			}

			// Maps a material id to the render material id it is now assigned to. Example: if
			// material A is now assigned render material R2, every reference to (A, R1) becomes
			// (A, R2).
			var modifiedMaterialAssignments = transaction.MaterialAssignments.ToDictionary(
				x => x.Key, x => x.Value.Id);

			// Skips the walk over the whole tree when no assignment changed.
			if (modifiedMaterialAssignments.Count > 0) {
				world.UpdateAll(
					modelDef => modelDef,
					instance => {
						// The instance is returned unchanged unless a side really changes, so
						// instances that are not affected keep their identity.
						if (!material_needs_replacing(instance.FrontMaterial) &&
							!material_needs_replacing(instance.BackMaterial)) {
							return instance;
						}

						return instance with {
							FrontMaterial = replace_material(instance.FrontMaterial),
							BackMaterial = replace_material(instance.BackMaterial)
						};
					},
					face => {
						if (!material_needs_replacing(face.MaterialFront) &&
							!material_needs_replacing(face.MaterialBack)) {
							return face;
						}

						return face with {
							MaterialFront = replace_material(face.MaterialFront),
							MaterialBack = replace_material(face.MaterialBack)
						};
					});
			}

			// -- local functions --

			ExportId replace_material(ExportId exportId)
			{
				// An id without a value, or one that defers to the parent material, carries no
				// material of its own and is passed through as it is.
				if (!exportId.HasValue || exportId == ExportId.UseParentMaterial) {
					return exportId;
				}

				var rhinoMaterialId = (RhinoMaterialId) exportId.Id;
				var materialId = rhinoMaterialId.MaterialId;
				if (modifiedMaterialAssignments.TryGetValue(materialId, out var assignedRenderMaterialId)) {
					return new ExportId(rhinoMaterialId with {RenderMaterialId = assignedRenderMaterialId});
				}

				return exportId;
			}

			bool material_needs_replacing(ExportId exportId)
			{
				if (!exportId.HasValue || exportId == ExportId.UseParentMaterial) {
					return false;
				}

				var rhinoMaterialId = (RhinoMaterialId) exportId.Id;
				return modifiedMaterialAssignments.TryGetValue(
					       rhinoMaterialId.MaterialId,
					       out var assignedRenderMaterialId)
					&& assignedRenderMaterialId != rhinoMaterialId.RenderMaterialId;
			}
		}

		/// <summary>Executes light changes.</summary>
		private void ExecuteLightChanges(
			RhinoTransaction transaction,
			IModifiableWorldTree world)
		{
			var lightsTransaction = transaction.Lights;
			if (!lightsTransaction.HasChanges) {
				return;
			}

			// All lights are held as sub-instances of one special container definition, so a light
			// change replaces that whole definition.
			var definition = world.GetDefinition(ExportId.SpecialLightsContainer);
			var newDefinition = definition;

			var removedLightIds =
				new HashSet<ExportId>(lightsTransaction.RemovedElementIds.Select(x => new ExportId(x)));

			if (removedLightIds.Count > 0) {
				newDefinition = newDefinition with {
					SubInstances = newDefinition.SubInstances
						.Where(x => !removedLightIds.Contains(x.Id))
						.ToArray()
				};
			}

			var newLights = lightsTransaction.NewElements.ToList();
			if (newLights.Count > 0) {
				// The parser can return null for a light, and such lights are left out without an
				// error.
				var parsedLights = newLights.Select(_lightParser.ParseLight).Where(x => x != null);
				newDefinition = newDefinition with {
					SubInstances = newDefinition.SubInstances.Concat(parsedLights).ToArray()
				};
			}

			// Called even when the removal and addition steps changed nothing, because the early
			// return only checks that the transaction has changes.
			world.Replace(definition, newDefinition);
		}

		/// <summary>Executes definition changes.</summary>
		private void ExecuteDefinitionChanges(
			RhinoTransaction transaction,
			IModifiableWorldTree world)
		{
			// Each parsed definition is written into the overlay, so a later definition in the
			// same loop that refers to an earlier one sees its new version.
			var componentDefinitions = world.CreateOverlayComponentDefinitions();
			var modifiedDefinitions = transaction.Definitions;
			foreach (var modifiedDefinition in modifiedDefinitions.ModifiedElements) {
				var id = new ExportId(modifiedDefinition.Id);
				var oldModelDef = world.GetDefinition(id);
				var newModelDef = _geometryParser.ParseModelDefinition(
					componentDefinitions, modifiedDefinition.GetObjects()) with {Id = id};

				componentDefinitions[id] = newModelDef;
				world.Replace(oldModelDef, newModelDef);
			}
		}

		/// <summary>Executes top level object changes.</summary>
		private void ExecuteTopLevelObjectChanges(
			RhinoTransaction transaction,
			IModifiableWorldTree world)
		{
			var rhinoObjectsTransaction = transaction.Objects;

			var deletedIds = new HashSet<ExportId>(rhinoObjectsTransaction.RemovedElementIds.Select(x => new ExportId(x)));
			var oldRootDefinition = world.RootInstance.Definition;

			// Builds the new root list from a copy; the root definition is replaced only if
			// something was removed or added.
			var newRootInstances = oldRootDefinition.SubInstances.ToList();

			var rootInstancesChanged = newRootInstances.RemoveAll(x => deletedIds.Contains(x.Id)) > 0;

			// Important for when this is a recorded transaction and not a live one.
			// When the record is from an object of type X but the object now in the rhino document is of type Y (Y extends X).
			var objectsToAdd = rhinoObjectsTransaction.NewElements
				.Where(x => !x.IsInstanceDefinitionGeometry)
				.Select(GetObjectOfActualType)
				.ToList();

			var componentDefinitions = world.CreateOverlayComponentDefinitions();
			foreach (var rhinoObject in objectsToAdd) {
				if (rhinoObject is InstanceObject instanceObject) {
					var instance = _geometryParser.ParseModelInstance(componentDefinitions, instanceObject);
					newRootInstances.Add(instance);
					rootInstancesChanged = true;
				} else {
					// The parser can return null for an object, and such objects do not become
					// root instances.
					var topLevelInstance = _geometryParser.ParseObject(rhinoObject);
					if (topLevelInstance != null) {
						newRootInstances.Add(topLevelInstance);
						rootInstancesChanged = true;
					}
				}
			}

			if (rootInstancesChanged) {
				var newRootDefinition = oldRootDefinition with {SubInstances = newRootInstances.ToArray()};
				world.Replace(oldRootDefinition, newRootDefinition);
			}
		}

		/// <summary>
		///   If the given Rhino object (e.g. from a recorded transaction) has a specialized object in
		///   the document, that one is returned.
		/// </summary>
		private RhinoObject GetObjectOfActualType(RhinoObject rhinoObject)
		{
			// Yes, using the object table is wrong (Compare:
			// https://github.com/mcneel/RhinoCCommon/blob/35b385ffdc91a9dcd175ecb23a5cddd9c3da69f3/rw3/rhinocommon_src/RhinoDoc.RecordedEvents.cs#L460).
			// Unfortunately there's no other way to get the actual object.
			return rhinoObject.Document.Objects.FindId(rhinoObject.Id);
		}

		/// <summary>Executes texture mapping changes.</summary>
		private void ExecuteTextureMappingChanges(RhinoTransaction transaction, IRhinoModifiableWorldTree world)
		{
			// Every texture mapping in the document is parsed again, not only the changed ones.
			var textureMappings = _geometryParser.ParseAllTextureMappings(transaction.Document);
			world.SetTextureMappings(textureMappings);
		}

		/// <summary>Executes layer changes.</summary>
		private void ExecuteLayerChanges(RhinoTransaction transaction, IRhinoModifiableWorldTree world)
		{
			// Visibility is read from the document's current layers, so it is worked out only when
			// some layer changed.
			if (!transaction.Layers.ModifiedElements.Any()) {
				return;
			}

			var layerVisibility = transaction.Document.Layers.ToDictionary(
				x => new ExportId(x.Id),
				x => x.IsVisible);

			world.UpdateAll(
				x => x,
				instance => {
					// Instances whose layer is not in the document table keep their current
					// visibility.
					if (!layerVisibility.TryGetValue(instance.Layer, out var visible) ||
						instance.IsLayerVisible == visible) {
						return instance;
					}

					return instance with { IsLayerVisible = visible };
				},
				x => x);
		}

		/// <summary>
		///   Pre-calculates the meshes for all added and modified objects. RhinoCommon caches those meshes, so
		///   subsequent queries are very quick. The method returns an array of <see cref="ObjRef"/> of which the caller
		///   is responsible (they should be disposed to free resources).
		/// </summary>
		private static ObjRef[] PrecalculateMeshesForAddedAndModifiedObjects(
			RhinoTransaction transaction)
		{
			return RhinoObject
				.GetRenderMeshes(transaction.Objects.NewElements, forceBuild:true, firstOnly: false);
		}
	}
}
