/*
 * Turns a Rhino document into a tree of exported model instances. ParseDocument keeps live objects
 * that are not block-definition geometry, builds their render meshes, and puts the lights
 * container first, followed by one instance per object. Block instances recurse through GetOrParse
 * into a shared definitions cache, so each block definition is parsed once per cache. Objects with
 * asset data become asset references with a scaling transform. Other objects become mesh geometry
 * with per-face materials. The root instance carries the conversion from model units to meters and
 * the axis swap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eltador.Cad.Assets;
using Eltador.Cad.ExportedWorld;
using Eltador.Rhino.Plugin.Assets;
using Eltador.Rhino.Plugin.Materials;
using Eltador.WorldExport;
using GlmSharp;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Eltador.Rhino.Plugin.Rendering
{
	public class RhinoGeometryParser
	{
		/// <summary>
		/// Only render meshes are exported; ParseDocument builds them beforehand through
		/// GetRenderMeshes so GetMeshes has something to return.
		/// </summary>
		private const MeshType ExportedMeshType = MeshType.Render;
		private readonly RhinoLightParser _lightParser;

		/// <summary>
		/// Quads are split along the A–C diagonal: a quad A,B,C,D yields A,B,C,A,C,D, while a
		/// triangle yields only A,B,C.
		/// </summary>
		private static int[] GetTriangleIndices(Mesh mesh)
		{
			// Six indices per face is the quad worst case (two triangles), so the list never has
			// to grow.
			var indices = new List<int>(mesh.Faces.Count * 6);
			// iterate over mesh faces and extract triangle indices
			foreach (var f in mesh.Faces)
			{
				// add first triangle
				indices.AddRange(new [] { f.A, f.B, f.C });

				// if quad, add second triangle
				if (f.IsQuad) indices.AddRange(new [] { f.A, f.C, f.D });
			}

			return indices.ToArray();
		}

		/// <summary>
		/// The columns map Rhino's Z-up axes to a Y-up frame: X stays X, Y becomes −Z and Z becomes
		/// Y, so a point (1,2,3) becomes (1,3,−2).
		/// </summary>
		public static dmat3 WorldRotation { get; } = new dmat3(dvec3.UnitX, -dvec3.UnitZ, dvec3.UnitY);

		public static dmat4 WorldTransformation { get; } = new dmat4(WorldRotation);

		/// <summary>
		/// The rotation is orthonormal, so its transpose is its inverse.
		/// </summary>
		public static dmat4 InverseWorldTransformation { get; } = new dmat4(WorldRotation.Transposed);

		public static dmat4 GetWorldTransformation(UnitSystem modelUnitSystem)
		{
			// The scale is uniform, so its order relative to the rotation does not matter; for
			// millimeters the factor is 0.001, so (1000,0,0) ends up at (1,0,0).
			return dmat4.Scale(RhinoMath.UnitScale(modelUnitSystem, UnitSystem.Meters)) * WorldTransformation;
		}

		public static dmat4 GetTransformation(RhinoObject obj, double fallbackScaling)
		{
			if (obj is MeshObject meshObject)
			{
				// off-document (e.g. PDF-underlays) objects may need explicit scaling, "normal" objects need not
				// as they're in the right space coordinates-wise
				var scaling = EltadorAssetManager.GetUnitScalingFactor(meshObject) ?? fallbackScaling;
				// These columns are the transpose of WorldRotation, so they undo the root axis
				// swap for the asset; the scale is applied before that rotation.
				return new dmat4(dvec3.UnitX, dvec3.UnitZ, -dvec3.UnitY) * dmat4.Scale(scaling);
			}

			return dmat4.Identity;
		}

		public RhinoGeometryParser(RhinoLightParser lightParser)
		{
			_lightParser = lightParser;
		}

		public ExportedModelInstance ParseObject(RhinoObject rhinoObject)
		{
			ExportedModelContent parsedContent;
			dmat4 transformation;
			// Assets are exported as references by id and source, not as tessellated geometry.
			if (EltadorAssetManager.TryGetAssetData(rhinoObject, out (Guid Id, AssetSourceType Source) assetData))
			{
				parsedContent = new ExportedAsset
				{
					Id = assetData.Id,
					Source = assetData.Source
				};
				// The fallback is meters-to-model-units, e.g. 1000 in a millimeter document, which
				// the root's 0.001 then cancels.
				transformation = GetTransformation(rhinoObject, GetDocumentScaling(rhinoObject));
			}
			else
			{
				parsedContent = ParseGeometry(rhinoObject);
				transformation = dmat4.Identity;
			}

			// A null here means no non-empty mesh was found, and the whole object is dropped.
			if (parsedContent == null) return null;

			var definition = new ExportedModelDefinition()
			{
				Id = new ExportId(rhinoObject.Id),
				Content = parsedContent
			};
			var layer = rhinoObject.Document.Layers[rhinoObject.Attributes.LayerIndex];
			return new ExportedModelInstance()
			{
				Id = new ExportId(rhinoObject.Id),
				IsVisible = IsVisibleInEltador(rhinoObject),
				IsLayerVisible = layer.IsVisible,
				Layer = new ExportId(layer.Id),
				IsReadonly = rhinoObject.IsReference,
				Definition = definition,
				Transformation = transformation,
				FrontMaterial = ExportId.UseParentMaterial,
				BackMaterial = ExportId.UseParentMaterial,
			};
		}

		private static bool IsVisibleInEltador(RhinoObject rhinoObject)
		{
			return !rhinoObject.IsHidden && rhinoObject.Attributes.Space != ActiveSpace.PageSpace;
		}

		/// <summary>
		/// Emits one ExportedFace per non-empty mesh, and subMeshesIndex advances only for those
		/// meshes. The index builds the face id and also looks up any subobject material.
		/// </summary>
		private ExportedGeometry ParseGeometry(RhinoObject rhinoObject)
		{
			var nativeMaterial = GetNativeMaterial(rhinoObject);
			var nativeMaterialBack = GetNativeMaterial(rhinoObject, true);
			var materialSource = rhinoObject.Attributes.MaterialSource;
			var faces = new List<ExportedFace>();

			var materialIdsOfSubobjects = GetMaterialIdsOfSubobjects(rhinoObject);

			var subMeshesIndex = 0;
			foreach (var mesh in rhinoObject.GetMeshes(ExportedMeshType))
			{
				if (mesh == null || mesh.Vertices.Count == 0) continue;

				var points = mesh.Vertices.Select(GeometryExtensions.ToGlm).ToArray();
				var normals = mesh.Normals.Select(GeometryExtensions.ToGlm).ToArray();
				// Zero UVs are substituted when the counts differ, so every per-vertex array keeps
				// the same length as points.
				var uvs = mesh.TextureCoordinates.Count == mesh.Vertices.Count ?
					mesh.TextureCoordinates.Select(GeometryExtensions.ToGlm).ToArray() :
					Enumerable.Repeat(vec2.Zero, mesh.Vertices.Count).ToArray();
				var triangleIndices = GetTriangleIndices(mesh);
				// When there is no entry, subobjectMaterialId has no value and the object-level
				// front and back materials are used instead.
				materialIdsOfSubobjects.TryGetValue(subMeshesIndex, out var subobjectMaterialId);

				var face = new ExportedFace
				{
					Id = new ExportId((rhinoObject.Id, subMeshesIndex)),
					MaterialFront = subobjectMaterialId.HasValue ? subobjectMaterialId : GetExportIdOfMaterial(nativeMaterial, materialSource),
					MaterialBack = subobjectMaterialId.HasValue ? subobjectMaterialId : GetExportIdOfMaterial(nativeMaterialBack, materialSource),
					Points = points,
					Normals = normals,
					UvsFront = uvs,
					TriangleIndices = triangleIndices,
					IsVisible = true,
					IsLayerVisible = true
				};
				faces.Add(face);

				subMeshesIndex += 1;
			}

			return faces.Count == 0 ? null : new ExportedGeometry
			{
				Faces = faces.ToArray()
			};
		}

		/// <summary>
		/// Keys are component indices; Dictionary.Add throws if two components share an index.
		/// Forcing MaterialFromObject means these entries never resolve to UseParentMaterial.
		/// </summary>
		private static Dictionary<int, ExportId> GetMaterialIdsOfSubobjects(RhinoObject rhinoObject)
		{
			var result = new Dictionary<int, ExportId>();
			if (!rhinoObject.HasSubobjectMaterials) return result;

			foreach (var component in rhinoObject.SubobjectMaterialComponents)
			{
				result.Add(component.Index, GetExportIdOfMaterial(rhinoObject.GetMaterial(component), ObjectMaterialSource.MaterialFromObject));
			}
			return result;
		}

		public ExportedModelInstance ParseDocument(RhinoDoc doc, Action onObjectFinished)
		{
			// Definition geometry is skipped here because it is reached through the instances that
			// reference it.
			var objects = doc.Objects.AllObjectsSince(0)
				.Where(x => !x.IsDeleted && !x.IsInstanceDefinitionGeometry)
				.ToList();
			// The true flag lets render meshes be created up front for every object, and false
			// stops the meshing from being cancelled for taking too long.
			RhinoObject.GetRenderMeshes(objects, true, false);
			var transformation = GetWorldTransformation(doc.ModelUnitSystem);

			var instances = new List<ExportedModelInstance> { _lightParser.ParseAllLights(doc) };

			// A fresh cache per call shares block definitions across this document only.
			// ParseRhinoObjects is lazy, so each object is parsed just before its progress
			// callback, which also fires for objects that yield null.
			foreach (var rhinoObject in ParseRhinoObjects(new SimpleComponentDefinitions(), objects))
			{
				if (rhinoObject != null) instances.Add(rhinoObject);

				onObjectFinished();
			}

			var definition = new ExportedModelDefinition()
			{
				Id = ExportId.SpecialRootDefinition,
				SubInstances = instances.ToArray()
			};

			return new ExportedModelInstance()
			{
				Id = ExportId.SpecialRootInstance,
				Definition = definition,
				Transformation = transformation,
				IsVisible = true,
				IsLayerVisible = true
			};
		}

		/// <summary>
		/// A definition is stored only after all its objects are parsed, so nested blocks fill the
		/// cache bottom-up.
		/// </summary>
		private ExportedModelDefinition GetOrParse(IComponentDefinitions definitions, InstanceDefinition definition)
		{
			var exportId = new ExportId(definition.Id);

			if (definitions.TryGetValue(exportId, out var result))
			{
				return result;
			}

			// ParseModelDefinition leaves Id unset, so the copy gets the block definition's id.
			result = ParseModelDefinition(definitions, definition.GetObjects()) with { Id = exportId };

			definitions[exportId] = result;

			return result;
		}

		public ExportedModelDefinition ParseModelDefinition(IComponentDefinitions definitions, IEnumerable<RhinoObject> objects)
		{
			var definition = new ExportedModelDefinition()
			{
				SubInstances = ParseRhinoObjects(definitions, objects).Where(x => x != null).ToArray()
			};
			return definition;
		}

		/// <summary>
		/// Yields null for objects whose parse produced nothing; callers filter these out.
		/// </summary>
		private IEnumerable<ExportedModelInstance> ParseRhinoObjects(IComponentDefinitions definitions, IEnumerable<RhinoObject> objects)
		{
			foreach (var rhinoObject in objects)
			{
				if (rhinoObject is InstanceObject instance) yield return ParseModelInstance(definitions, instance);
				else yield return ParseObject(rhinoObject);
			}
		}

		public ExportedModelInstance ParseModelInstance(IComponentDefinitions definitions, InstanceObject instance)
		{
			ExportId GetMaterialId(Material material)
			{
				// Objects nested inside a block definition defer to the enclosing instance's
				// material; top-level instances resolve their own material.
				return instance.IsInstanceDefinitionGeometry ? ExportId.UseParentMaterial : GetExportIdOfMaterial(material, ObjectMaterialSource.MaterialFromObject);
			}

			var layer = instance.Document.Layers[instance.Attributes.LayerIndex];
			var materialFrontId = GetMaterialId(GetNativeMaterial(instance));
			var materialBackId = GetMaterialId(GetNativeMaterial(instance, true));

			var parametricOptions = EltadorAssetManager.ReadParametricOptions(instance.Attributes);

			return new ExportedModelInstance()
			{
				Id = new ExportId(instance.Id),
				Definition = GetOrParse(definitions, instance.InstanceDefinition),
				Transformation = instance.InstanceXform.ToGlm(),
				IsVisible = IsVisibleInEltador(instance),
				IsLayerVisible = layer.IsVisible,
				IsReadonly = instance.IsReference,
				Layer = new ExportId(layer.Id),
				FrontMaterial = materialFrontId,
				BackMaterial = materialBackId,
				AssetParametricOptionsData = parametricOptions,
			};
		}

		/// <summary>
		/// Maps each live object id to the ids of texture mappings on its channels; objects without
		/// mappings get an empty array. Unlike ParseDocument, this also covers definition geometry.
		/// </summary>
		public Dictionary<Guid, Guid[]> ParseAllTextureMappings(RhinoDoc doc)
		{
			var result = new Dictionary<Guid, Guid[]>();

			foreach (var rhinoObject in doc.Objects.AllObjectsSince(0).Where(x => !x.IsDeleted).ToList())
			{
				HandleObject(rhinoObject);
			}

			void HandleObject(RhinoObject obj)
			{
				var textureIds = new List<Guid>();

				foreach (var channel in obj.GetTextureChannels())
				{
					var texture = obj.GetTextureMapping(channel);
					if (texture != null)
					{
						textureIds.Add(texture.Id);
					}
				}

				result[obj.Id] = textureIds.ToArray();
			}

			return result;
		}

		private static Material GetNativeMaterial(RhinoObject rhinoObject, bool isBackmaterial = false)
		{
			var document = rhinoObject.Document;
			var attributes = rhinoObject.Attributes;

			// When the document table lookup succeeds, front and back get the same material;
			// isBackmaterial only matters in the GetMaterial fallback.
			var result = document.Materials.FindIndex(attributes.MaterialIndex) ??
				rhinoObject.GetMaterial(!isBackmaterial);

			return result;
		}

		private static ExportId GetExportIdOfMaterial(Material material, ObjectMaterialSource materialSource = ObjectMaterialSource.MaterialFromObject)
		{
			// A parent source wins even when material is null.
			if (materialSource == ObjectMaterialSource.MaterialFromParent)
			{
				return ExportId.UseParentMaterial;
			}
			if (material == null || material.Id == Guid.Empty)
			{
				return ExportId.Empty;
			}

			var rhinoMaterialId = RhinoMaterialId.From(material);

			return new ExportId(rhinoMaterialId);
		}

		private double GetDocumentScaling(RhinoObject rhinoObject)
		{
			// This factor goes in the opposite direction to GetWorldTransformation's, e.g. 1000
			// versus 0.001 for millimeters.
			return RhinoMath.UnitScale(UnitSystem.Meters, rhinoObject.Document.ModelUnitSystem);
		}
	}
}
