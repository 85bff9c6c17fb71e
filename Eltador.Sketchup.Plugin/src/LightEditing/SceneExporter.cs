/*
 * Turns a scene model into a tree of Instance and Definition objects, with the root placed in
 * world units by WorldTransformation. ExportModel builds the root definition from the model's
 * top-level entities, recursing through CollectChildInstances and GetOrCreateDefinition, and can
 * append a container holding every skattered instance. One IDefinitionCache, keyed by resolved
 * MaterialKey, is shared across the whole walk, so each definition is built once and reused.
 * BuildDefinition decides what a definition holds: an external file, a light, a sound, an asset
 * reference or plain faces with children. Geometry is shifted by the inverse of TransformSource's
 * per-definition transform, and instance transforms multiply that transform back in.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using Eltador.Sketchup.Plugin.Export;

using GlmSharp;

namespace LightEditing
{
	public class SceneExporter
	{
		/// <summary>
		/// Supplies a per-definition transform. Its inverse is baked into face geometry and child
		/// transforms, and instance transforms re-apply it, so world positions come out unchanged.
		/// </summary>
		readonly ISceneObject TransformSource;
		readonly LightSerializer LightSerializer;
		readonly SoundXmlSerializer SoundSerializer;
		readonly TexturePathResolver PathResolver;
		readonly AssetIdentity AssetIdentity;
		readonly IIdentifierResolver IdentifierResolver;
		/// <summary>
		/// May be null; ResolveFileContent then returns null, which turns off external file
		/// resolution.
		/// </summary>
		readonly IFileSystem FileSystem;
		readonly MaterialExporter MaterialExporter;
		readonly AssetImporter AssetImporter;

		public SceneExporter(ISceneObject transformSource, LightSerializer lightSerializer, SoundXmlSerializer soundSerializer, TexturePathResolver pathResolver, AssetIdentity assetIdentity, IIdentifierResolver identifierResolver, IFileSystem fileSystem, MaterialExporter materialExporter, AssetImporter assetImporter)
		{
			TransformSource = transformSource;
			LightSerializer = lightSerializer;
			SoundSerializer = soundSerializer;
			PathResolver = pathResolver;
			AssetIdentity = assetIdentity;
			IdentifierResolver = identifierResolver;
			FileSystem = fileSystem;
			MaterialExporter = materialExporter;
			AssetImporter = assetImporter;
		}

		/// <summary>
		/// Scales inches to meters and swaps +Y and -Z.
		/// </summary>
		static readonly mat4 WorldTransformationMatrix = mat4.Scale(0.0254f) * new mat4(vec3.UnitX, -vec3.UnitZ, vec3.UnitY);

		/// <summary>
		/// The root instance from ExportModel is the only place this is applied. For example, a
		/// point 100 inches along X ends up at 2.54 meters, and everything below the root inherits
		/// this.
		/// </summary>
		public static mat4 WorldTransformation
		{
			get { return WorldTransformationMatrix; }
		}

		/// <summary>
		/// Converts the given model into an instance tree.
		/// </summary>
		public Instance ExportModel(SketchupModel model, Action<Tuple<int, int>> progressCallback = null, bool createSkatterContainer = true, CancellationToken cancellationToken = default(CancellationToken))
		{
			// The progress source is also passed on as the definition cache, so one object serves
			// the root walk and the skatter collection.
			ProgressSource progress = new ProgressSource();
			int totalCount = model.Definitions().Length;
			int processedCount = 0;

			if (progressCallback != null)
				progress.ItemProcessed += (object sender, EventArgs e) =>
				{
					// The token is checked here only when a callback is supplied, and then on
					// every reported item.
					cancellationToken.ThrowIfCancellationRequested();
					progressCallback.Invoke(new Tuple<int, int>(++processedCount, totalCount));
				};

			Definition rootDefinition = CreateRootDefinition(MaterialKey.SpecialRootDefinition, progress, model.Entities, cancellationToken);
			Instance[] skatteredInstances = CollectInstances(model, progress, cancellationToken);

			if (createSkatterContainer)
			{
				Instance skatterContainer = CreateSkatterContainer(skatteredInstances);
				// The container is appended after the ordinary children and has an identity
				// transform, so skattered transforms act in the root definition's frame.
				rootDefinition.SubInstances = rootDefinition.SubInstances.Concat(new[] { skatterContainer }).ToArray();
			}

			return new Instance()
				{
					Id = MaterialKey.SpecialRootInstance,
					Definition = rootDefinition,
					Transformation = WorldTransformation,
					IsLayerVisible = true,
					IsVisible = true
				};
		}

		/// <summary>
		/// Export all skattered instances as root-level instances.
		/// </summary>
		public Instance[] CollectInstances(SketchupModel model, IDefinitionCache definitionCache, CancellationToken cancellationToken)
		{
			// Each key maps to all transforms at which that entity is skattered.
			Dictionary<EntityKey, mat4[]> skatterTable = model.GetSkatteredInstances();
			var instances = new List<Instance>();
			foreach (var entry in skatterTable)
			{
				Definition definition = GetOrCreateDefinition(definitionCache, entry.Key, cancellationToken);
				int index = 0;
				foreach (mat4 transform in entry.Value)
				{
					instances.Add(new Instance()
					{
						Definition = definition,
						Id = new MaterialKey(new DefinitionKey(definition.Id, index++)),
						Transformation = transform,
						IsLayerVisible = true,
						IsVisible = true
					});
				}
			}
			return instances.ToArray();
		}

		public Instance[] CollectInstancesForKey(SketchupModel model, IDefinitionCache definitionCache, EntityKey key, CancellationToken cancellationToken)
		{
			var instances = new List<Instance>();
			mat4[] skatterTable = model.GetSkatteredInstances(key);
			Definition definition = GetOrCreateDefinition(definitionCache, key, cancellationToken);
			// The id is built from the entity's own id wrapped in a MaterialKey, not from the
			// resolved definition id that CollectInstances uses.
			MaterialKey localId = new MaterialKey(((SketchupEntity)key).Id);
			int index = 0;
			foreach (mat4 transform in skatterTable)
			{
				instances.Add(new Instance()
				{
					Definition = definition,
					Id = new MaterialKey(new DefinitionKey(localId, index++)),
					Transformation = transform,
					IsLayerVisible = true,
					IsVisible = true
				});
			}
			return instances.ToArray();
		}

		/// <summary>
		/// Create a skatter container, used as a container of all skattered instances.
		/// </summary>
		Instance CreateSkatterContainer(Instance[] skatteredInstances)
		{
			Definition definition = new Definition()
			{
				SubInstances = skatteredInstances,
				Id = MaterialKey.SpecialSkatterContainer,
				FamilyClass = FamilyClass.SkatterContainer
			};
			return new Instance()
			{
				Definition = definition,
				Id = MaterialKey.SpecialSkatterContainer,
				IsLayerVisible = true,
				IsVisible = true,
				Transformation = mat4.Identity
			};
		}

		public MeshData CreateMeshData(IFace face)
		{
			Layer layer = GetEffectiveLayer(face);
			MeshData meshData = new MeshData();
			// Front and back UVQ are both requested so each side can be scaled by its own material
			// below.
			IMesh mesh = face.Mesh(MeshResolution.UvqFront | MeshResolution.UvqBack | MeshResolution.Normals);
			meshData.Id = IdentifierResolver.Lookup(new ElementId?(((SketchupEntity)face).Id));
			meshData.Points = mesh.GetPoints();
			meshData.Normals = mesh.GetNormals();
			meshData.TriangleIndices = mesh.GetPolygons();
			meshData.UvsFront = ScaleUvs(mesh.GetUvs(true), ((BoundedEntity)face).Material);
			meshData.UvsBack = ScaleUvs(mesh.GetUvs(false), face.BackMaterial);
			meshData.MaterialFront = IdentifierResolver.Lookup(((BoundedEntity)face).Material);
			meshData.MaterialBack = IdentifierResolver.Lookup(face.BackMaterial);
			// With no effective layer, the layer id is looked up from null and the layer counts as
			// visible.
			meshData.Layer = IdentifierResolver.Lookup((layer == null) ? (ElementId?)null : ((SketchupEntity)layer).Id);
			meshData.IsLayerVisible = (layer != null) ? layer.IsVisible : true;
			meshData.IsVisible = ((BoundedEntity)face).IsVisible;
			return meshData;
		}

		/// <summary>
		/// The order sets precedence: an external file wins, then light, sound and asset id, and
		/// only then the entity's own faces and children. An entity that is both a light and a
		/// sound becomes a light.
		/// </summary>
		private Definition BuildDefinition(MaterialKey id, IDefinitionCache definitionCache, EntityKey key, CancellationToken cancellationToken)
		{
			Definition fileDefinition = ResolveFileContent(key, cancellationToken);
			if (fileDefinition != null)
			{
				return fileDefinition;
			}
			SketchupLight light = LightSerializer.LoadFromEntity(key);
			if (light != null)
			{
				return new Definition()
				{
					Id = id,
					Content = light.CreateDefinition()
				};
			}
			SketchupSound sound = SoundSerializer.LoadFromEntity(key);
			if (sound != null)
			{
				return new Definition()
				{
					Id = id,
					Content = sound.ToSoundSettings()
				};
			}
			Guid assetId = AssetIdentity.GetAssetId(key);
			// Guid.Empty means the entity has no asset. A definition with GuidContent also gets
			// its instance transform passed through AssetImporter (see AdjustTransform).
			if (assetId != Guid.Empty)
			{
				return new Definition()
				{
					Id = id,
					Content = new GuidContent(assetId)
				};
			}
			FaceSet faceSet = CreateFaceSet(key.Entities, key.Behavior);
			// Children are resolved through the same cache, which makes this call recursive with
			// GetOrCreateDefinition.
			Instance[] subInstances = CollectChildInstances(definitionCache, key.Entities, cancellationToken);
			return new Definition()
			{
				Id = id,
				Content = faceSet,
				SubInstances = subInstances
			};
		}

		private FaceSet CreateFaceSet(IEntityCollection entities, IBillboard billboard = null)
		{
			// Only direct IFace children become meshes; nested faces come in through child
			// instances.
			MeshData[] faces = entities.ToArray().OfType<IFace>().Select(face => CreateMeshData(face)).ToArray();
			mat4 inverseTransform = TransformSource.ComputeTransform(entities.ParentDefinition).Inverse;
			// For example, if ComputeTransform gives a translation of (5,0,0), points shift by -5
			// here, and CreateInstanceFromReference multiplies the same translation back in, so
			// the rendered position is unchanged. The identity check skips the copy when there is
			// nothing to undo.
			if (inverseTransform != mat4.Identity)
			{
				faces = Array.ConvertAll(faces, face => GeometryTransformer.Transform(face, inverseTransform));
			}
			BillboardMode billboardConfiguration = BillboardMode.None;
			if (billboard != null)
			{
				billboardConfiguration = GetBillboardMode(billboard);
			}
			return new FaceSet()
			{
				Faces = faces,
				BillboardConfiguration = billboardConfiguration
			};
		}

		/// <summary>
		/// A null input stays null, so a missing UV set is preserved and not replaced by an empty
		/// array.
		/// </summary>
		private vec2[] ScaleUvs(vec2[] uvs, IMaterial material)
		{
			if (uvs == null)
			{
				return null;
			}
			if (material != null && material.Texture != null)
			{
				double width = material.Texture.Width;
				double height = material.Texture.Height;
				// Multiplies by the texture's pixel size, so (0.5, 0.25) on a 256×128 texture
				// becomes (128, 32).
				return Array.ConvertAll(uvs, uv => new vec2((float)(uv.x * width), (float)(uv.y * height)));
			}
			// Without a texture, each component is passed through UnitConverter.Convert.
			return Array.ConvertAll(uvs, uv => new vec2(UnitConverter.Convert(uv.x), UnitConverter.Convert(uv.y)));
		}

		private Definition CreateRootDefinition(MaterialKey id, IDefinitionCache definitionCache, IEntityCollection entities, CancellationToken cancellationToken)
		{
			FaceSet faceSet = CreateFaceSet(entities, null);
			Instance[] subInstances = CollectChildInstances(definitionCache, entities, cancellationToken);
			return new Definition()
			{
				Id = id,
				Content = faceSet,
				SubInstances = subInstances
			};
		}

		public Instance[] CollectChildInstances(IDefinitionCache definitionCache, IEntityCollection entities, CancellationToken cancellationToken)
		{
			SketchupEntity[] children = entities.ToArray();
			// Each child transform is prefixed with this inverse, matching the shift applied to
			// the parent's faces in CreateFaceSet.
			mat4 rootInverse = TransformSource.ComputeTransform(entities.ParentDefinition).Inverse;
			List<Instance> instances = new List<Instance>();
			// Children are emitted in a fixed order: component instances, then groups, then image
			// entities.
			foreach (ComponentInstance ci in children.OfType<ComponentInstance>())
			{
				Instance instance = CreateInstanceFromReference(definitionCache, ci, cancellationToken);
				instance.Transformation = rootInverse * instance.Transformation;
				instances.Add(instance);
			}
			foreach (IGroupEntity gi in children.OfType<IGroupEntity>())
			{
				Instance instance = CreateGroupInstance(definitionCache, gi, cancellationToken);
				instance.Transformation = rootInverse * instance.Transformation;
				instances.Add(instance);
			}
			foreach (IComponentEntity image in children.OfType<IComponentEntity>())
			{
				Instance instance = CreateComponentInstance(definitionCache, image, cancellationToken);
				instance.Transformation = rootInverse * instance.Transformation;
				instances.Add(instance);
			}
			return instances.ToArray();
		}

		public Instance CreateInstanceFromReference(IDefinitionCache definitionCache, ComponentInstance componentInstance, CancellationToken cancellationToken)
		{
			Definition definition = GetOrCreateDefinition(definitionCache, componentInstance.Definition, cancellationToken);
			// The definition transform is appended so that it cancels the inverse baked into that
			// definition's geometry and children.
			mat4 transform = componentInstance.Transformation * TransformSource.ComputeTransform(componentInstance.Definition);
			Layer layer = GetEffectiveLayer(componentInstance);
			return new Instance()
			{
				Id = IdentifierResolver.Lookup(new ElementId?(((SketchupEntity)componentInstance).Id)),
				Definition = definition,
				Material = IdentifierResolver.Lookup(((BoundedEntity)componentInstance).Material),
				Transformation = AdjustTransform(definition.Content, transform),
				Layer = IdentifierResolver.Lookup((layer == null) ? (ElementId?)null : ((SketchupEntity)layer).Id),
				IsLayerVisible = (layer != null) ? layer.IsVisible : true,
				IsVisible = ((BoundedEntity)componentInstance).IsVisible
			};
		}

		public Instance CreateGroupInstance(IDefinitionCache definitionCache, IGroupEntity groupInstance, CancellationToken cancellationToken)
		{
			Layer layer = GetEffectiveLayer(groupInstance);
			return new Instance()
			{
				Id = IdentifierResolver.Lookup(new ElementId?(((SketchupEntity)groupInstance).Id)),
				Definition = GetOrCreateDefinition(definitionCache, groupInstance.Definition, cancellationToken),
				Material = IdentifierResolver.Lookup(((BoundedEntity)groupInstance).Material),
				Transformation = groupInstance.Transformation * TransformSource.ComputeTransform(groupInstance.Definition),
				Layer = IdentifierResolver.Lookup((layer == null) ? (ElementId?)null : ((SketchupEntity)layer).Id),
				IsLayerVisible = (layer != null) ? layer.IsVisible : true,
				IsVisible = ((BoundedEntity)groupInstance).IsVisible
			};
		}

		public Instance CreateComponentInstance(IDefinitionCache definitionCache, IComponentEntity image, CancellationToken cancellationToken)
		{
			// Images have no definition property of their own, so the model is asked for it. No
			// material is set on the resulting instance.
			EntityKey key = ((SketchupEntity)image).Model.GetDefinitionOfEntity((SketchupEntity)image);
			Layer layer = GetEffectiveLayer(image);
			return new Instance()
			{
				Id = IdentifierResolver.Lookup(new ElementId?(((SketchupEntity)image).Id)),
				Definition = GetOrCreateDefinition(definitionCache, key, cancellationToken),
				Transformation = image.ImageTransformation * TransformSource.ComputeTransform(key),
				Layer = IdentifierResolver.Lookup((layer == null) ? (ElementId?)null : ((SketchupEntity)layer).Id),
				IsLayerVisible = (layer != null) ? layer.IsVisible : true,
				IsVisible = ((BoundedEntity)image).IsVisible
			};
		}

		public Definition ResolveFileContent(EntityKey key, CancellationToken cancellationToken)
		{
			if (FileSystem == null)
			{
				return null;
			}
			string fileName = PathResolver.ResolvePath(key);
			if (fileName == null || !FileSystem.Exists(fileName))
			{
				return null;
			}
			// The mapper acts as the nested exporter's identifier resolver and records every
			// material requested while the file is exported, scoped by this entity's id value.
			RegisteringMaterialKeyMapper materialMapper = new RegisteringMaterialKeyMapper(((SketchupEntity)key).Id.Value);
			// The nested exporter has an identity transform source and a null file system, so
			// files referenced inside this file are not resolved further.
			SceneExporter exporter = new SceneExporter(new IdentityTransformSource(), LightSerializer, SoundSerializer, PathResolver, AssetIdentity, materialMapper, null, MaterialExporter, AssetImporter);
			using (FileReader reader = new FileReader(fileName))
			{
				// The skatter container is turned off for the nested file. Only the root
				// definition is kept, so the returned instance's world transformation is dropped.
				Instance rootInstance = exporter.ExportModel(reader, null, false, cancellationToken);
				Dictionary<MaterialKey, MaterialExportResult> materials = MaterialExporter.MergeMaterials(materialMapper.RequestedMaterials, materialMapper, cancellationToken);
				Definition definition = rootInstance.Definition;
				// The file's root definition takes the outer entity's resolved id so that cache
				// lookups for this key find it.
				definition.Id = IdentifierResolver.Lookup(new ElementId?(((SketchupEntity)key).Id));
				BillboardMode billboardConfiguration = GetBillboardMode(key.Behavior);
				// The cast holds because ExportModel's root definition comes from
				// CreateRootDefinition, which always stores a FaceSet.
				ExternalModelContent content = new ExternalModelContent((FaceSet)definition.Content) { BillboardConfiguration = billboardConfiguration, FileName = fileName, Materials = materials };
				definition.Content = content;
				ContentPipeline pipeline = new ContentPipeline();
				pipeline.Add(rootInstance);
				// Every FaceSet definition still in the tree is wrapped with the file name and
				// merged materials; instances and meshes pass through unchanged. Only the root
				// gets a billboard configuration.
				pipeline.Apply(
					childDefinition =>
					{
						FaceSet faceSet;
						if ((faceSet = childDefinition.Content as FaceSet) != null)
						{
							childDefinition.Content = new ExternalModelContent(faceSet) { FileName = fileName, Materials = materials };
						}
						return childDefinition;
					},
					instance => instance,
					mesh => mesh);
				return definition;
			}
		}

		Definition GetOrCreateDefinition(IDefinitionCache definitionCache, EntityKey key, CancellationToken cancellationToken)
		{
			ElementId elementId = ((SketchupEntity)key).Id;
			MaterialKey id = IdentifierResolver.Lookup(new ElementId?(elementId));
			Definition definition;
			// A cache hit returns the same Definition object, so every instance of a key shares
			// one definition.
			if (definitionCache.TryGetValue(id, out definition))
			{
				return definition;
			}
			definition = BuildDefinition(id, definitionCache, key, cancellationToken);
			// The entry is stored only after building finishes, so lookups made during the
			// recursive build do not see it.
			definitionCache[id] = definition;
			return definition;
		}

		Layer GetEffectiveLayer(BoundedEntity entity)
		{
			Layer layer = entity.Layer;
			if (layer != null)
			{
				// Layer zero counts only at top level. Below that, the entity is treated as having
				// no layer, so callers report a null layer id and a visible layer.
				if (layer.IsLayerZero && !entity.IsTopLevel)
				{
					return null;
				}
			}
			return layer;
		}

		BillboardMode GetBillboardMode(IBillboard billboard)
		{
			// A billboard that does not face the camera gets None, whatever ShadowsFaceSun says.
			if (!billboard.AlwaysFaceCamera)
			{
				return BillboardMode.None;
			}
			if (!billboard.ShadowsFaceSun)
			{
				return BillboardMode.FaceCamera;
			}
			return BillboardMode.FaceCameraAndSun;
		}

		mat4 AdjustTransform(IContent content, mat4 transform)
		{
			if (content is GuidContent)
			{
				// Only definitions resolved from an asset id (GuidContent) get the importer's
				// transform.
				return AssetImporter.ApplyImportTransform(transform);
			}
			return transform;
		}
	}
}
