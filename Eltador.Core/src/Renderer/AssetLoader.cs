/*
 * Turns asset files into renderer model data and materials. LoadAssetPackage reads a package from
 * glTF or JSON. CreateModelData then flattens one variant's meshes and submeshes, in parallel,
 * into a single AssetModelData with one index collector per submesh and applies per-placement
 * material customizations. It asks the caller, through GetMaterialId, for a renderer material id
 * for each collector. Materials the caller cannot reuse go through UnpackMaterial, which writes
 * their textures into a temporary directory and caches the converted result by asset id, source
 * and material name until UncacheMaterial or ClearMaterialCache removes it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Eltador.Cad.Assets;
using Eltador.ExtensionMethods;
using Eltador.FileFormats;
using Eltador.FileFormats.AssetFormat;
using Eltador.FileFormats.AssetFormat.Serialization;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.FileSystem;
using Eltador.Materials;
using Eltador.RendererApi;
using Eltador.RendererApi.DataModel;
using Customization = Eltador.Assets.Customization;

namespace Eltador.Renderer;

public class AssetLoader
{
	/// <summary>
	/// A material the caller has to register because GetMaterialId did not report reuse; Id is the
	/// id the callback returned, and Material already carries any albedo override.
	/// </summary>
	public readonly struct NewMaterial
	{
		public int Id { get; init; }

		public string Filename { get; init; }

		public ExportedMaterial Material { get; init; }

		public Customization.IMaterialCustomizationData CustomizationData { get; init; }
	}

	/// <summary>
	/// Callback that maps a source material plus its customization to a renderer material id; when
	/// IsReuse is true the material is not unpacked and no NewMaterial is produced for it.
	/// </summary>
	public delegate (int Id, bool IsReuse) GetMaterialId(Guid assetId, AssetSourceType source,
		string materialName, Customization.IMaterialCustomizationData customizationData);

	private readonly IFileSystemProvider _fileSystemProvider;

	private readonly Eltador.Assets.IEltadorAssetConverter _assetConverter;

	private readonly IDeletionQueue _deletionQueue;

	/// <summary>
	/// Converted materials keyed by asset id, source and material file name; entries hold texture
	/// paths inside temporary directories, and callers only ever receive clones of them.
	/// </summary>
	private readonly Dictionary<(Guid assetId, AssetSourceType source, string materialName), ExportedMaterial>
		_materialPackageCache =
			new Dictionary<(Guid assetId, AssetSourceType source, string materialName), ExportedMaterial>();

	public AssetLoader(IFileSystemProvider fileSystemProvider, Eltador.Assets.IEltadorAssetConverter assetConverter,
		IDeletionQueue deletionQueue)
	{
		_fileSystemProvider = fileSystemProvider;
		_assetConverter = assetConverter;
		_deletionQueue = deletionQueue;
	}

	/// <summary>
	/// Chooses the reader by lower-cased extension: .gltf goes through the converter with meshes
	/// collapsed and collision models taken from an accompanying file, .json is deserialized with
	/// buffer files opened relative to the package's directory, and any other extension throws
	/// NotImplementedException.
	/// </summary>
	public AssetPackage LoadAssetPackage(string path, Guid variantId, Guid assetId)
	{
		string dir = Path.GetDirectoryName(path);
		string extension = Path.GetExtension(path)?.ToLowerInvariant();
		return extension switch
		{
			".gltf" => _assetConverter.ConvertToAsset(path, new Eltador.Assets.EltadorAssetConverterOptions
			{
				CollapseMeshes = true,
				AssetPackageId = assetId,
				VariantId = variantId,
				CollisionModelHandling = Eltador.Assets.CollisionModelHandling.AccompanyingFile
			}),
			".json" => LinkSubmeshCustomizations(AssetPackageSerializer.Deserialize(assetId, dir,
				k => _fileSystemProvider.OpenRead(Path.Combine(dir, k)))),
			_ => throw new NotImplementedException()
		};
	}

	/// <summary>
	/// Rebuilds the package with the same id, buffers and material packages, but with an asset
	/// definition whose link customizations have been created by AssetCustomizationLinker.
	/// </summary>
	private AssetPackage LinkSubmeshCustomizations(AssetPackage package)
	{
		return new AssetPackage
		{
			Id = package.Id,
			AssetDefinition = AssetCustomizationLinker.CreateLinkCustomizations(package.AssetDefinition),
			Buffers = package.Buffers,
			MaterialPackages = package.MaterialPackages
		};
	}

	/// <summary>
	/// Produces one single-collector model per submesh, paired with its VariantSubmeshId, in
	/// mesh-then-submesh order because of AsOrdered, even though the work runs in parallel.
	/// </summary>
	protected (AssetModelData, VariantSubmeshId)[] CreateModelDataInternal(AssetPackage assetPackage, int variantIndex,
		Customization.PlacedAssetCustomizations? customizations, CancellationToken cancellationToken)
	{
		AssetVariant variant = assetPackage.AssetDefinition.Variants[variantIndex];
		// Ids for partially customized materials start just past the real package indices: with 3
		// packages the first such submesh gets 4 and the next 5, though which submesh gets which
		// depends on thread timing.
		int customMaterialId = assetPackage.MaterialPackages.Count;
		return variant.Meshes.AsParallel().AsOrdered().WithCancellation(cancellationToken)
			.SelectMany((AssetMesh assetMesh, int meshIndex) =>
			{
				// Each submesh is transformed by the variant transform followed by its mesh
				// transform.
				GlmSharp.mat4 meshMatrix = variant.Transformation.ToMat4() * assetMesh.Transformation.ToMat4();
				return assetMesh.SubMeshes.AsParallel().AsOrdered().WithCancellation(cancellationToken)
					.Select((AssetSubMesh assetSubMesh, int submeshIndex) =>
					{
						Customization.IMaterialCustomizationData customizationData = null;
						if (customizations.HasValue)
						{
							// Customizations are looked up by (mesh, submesh) index narrowed to
							// short; a missing entry leaves customizationData null.
							customizations.Value.SubmeshMaterials.TryGetValue(((short)meshIndex, (short)submeshIndex),
								out customizationData);
						}
						return (GetSubmeshData(assetSubMesh, assetPackage, meshMatrix, assetMesh.LodLevels,
								customizationData, ref customMaterialId),
							new VariantSubmeshId(variant.Id, meshIndex, submeshIndex));
					});
			})
			.ToArray();
	}

	/// <summary>
	/// Builds the combined model for key.VariantId and returns it with the materials the caller
	/// still has to create. The steps run in order: merge submeshes, build the physics placeholder,
	/// assign material ids to unlinked collectors, then copy ids into linked collectors, which
	/// needs their targets' ids to be final.
	/// </summary>
	public (AssetModelData, NewMaterial[]) CreateModelData(AssetModelKey key, AssetPackage assetPackage,
		GetMaterialId getMaterialId, CancellationToken cancellationToken = default(CancellationToken))
	{
		// A variant id that is not in the package throws ArgumentException.
		int variantIndex = Array.FindIndex(assetPackage.AssetDefinition.Variants, (AssetVariant v) => v.Id == key.VariantId);
		if (variantIndex == -1)
		{
			throw new ArgumentException($"Asset package does not contain variant {key.VariantId}.",
				"assetPackage");
		}
		// When this has no value, every submesh keeps its own material index.
		Customization.PlacedAssetCustomizations? customizations =
			Customization.PlacedAssetCustomizations.Deserialize(key.ParametricOptions);
		Dictionary<VariantSubmeshId, int> submeshCollectors = new Dictionary<VariantSubmeshId, int>();
		AssetModelData assetModelData = CreateModelDataInternal(assetPackage, variantIndex, customizations, cancellationToken)
			.Aggregate(new AssetModelData(key), delegate(AssetModelData cur, (AssetModelData, VariantSubmeshId) t)
			{
				var (submeshData, variantSubmeshId) = t;
				cur.Add(submeshData);
				// The collector just merged from this submesh is taken as the last one, and its
				// key-0 customization entries are re-keyed to that position.
				int collectorIndex = cur.IndexCollectors.Count - 1;
				if (submeshData.MaterialCustomizations.TryGetValue(0,
						out (int Id, Customization.IMaterialCustomizationData Data) materialCustomization))
				{
					cur.MaterialCustomizations[collectorIndex] = materialCustomization;
				}
				if (submeshData.LinkCustomizations.TryGetValue(0, out var linkCustomization))
				{
					cur.LinkCustomizations[collectorIndex] = linkCustomization;
				}
				// Remembers where each submesh landed so link customizations can find their target
				// collector later.
				submeshCollectors[variantSubmeshId] = collectorIndex;
				return cur;
			});
		AssetVariant assetVariant = assetPackage.AssetDefinition.Variants[variantIndex];
		// A placeholder mesh becomes the physics model; its vertices get only the variant
		// transform, not any mesh transform.
		if (assetVariant.PlaceholderMesh != null)
		{
			assetModelData.PhysModelType = PhysModelType.PHYS_MODEL;
			assetModelData.PhysModelIndices = new List<int>();
			assetModelData.PhysModelVertices = new List<GlmSharp.vec3>();
			CopyBuffer(assetPackage, assetModelData.PhysModelIndices, assetVariant.PlaceholderMesh.IndicesBufferViewIndex);
			CopyBuffer(assetPackage, assetModelData.PhysModelVertices, assetVariant.PlaceholderMesh.VerticesBufferViewIndex);
			GlmSharp.mat4 matrix = assetVariant.Transformation.ToMat4();
			assetModelData.PhysModelVertices = (from v in assetModelData.PhysModelVertices
				select v.ApplyTransform(matrix)).ToList();
		}
		List<NewMaterial> newMaterials = new List<NewMaterial>();
		for (int i = 0; i < assetModelData.IndexCollectors.Count; i++)
		{
			// Linked collectors are skipped here; they take their id from their target after this
			// loop.
			if (!assetModelData.LinkCustomizations.ContainsKey(i))
			{
				IndexCollector indexCollector = assetModelData.IndexCollectors[i];
				assetModelData.MaterialCustomizations.TryGetValue(i, out (int Id, Customization.IMaterialCustomizationData Data) customization);
				IReadOnlyList<Lazy<AssetMaterialPackage>> materialPackages = assetPackage.MaterialPackages;
				// Partial materials start from the submesh's original material package, stored in
				// Id by GetSubmeshData, while alternative or uncustomized collectors use the
				// package index held in MaterialId.
				int index = (customization.Data switch
				{
					Customization.PlacedAssetPartialMaterial _ => customization.Id,
					Customization.AlternativeMaterial _ => indexCollector.MaterialId,
					null => indexCollector.MaterialId,
					_ => throw new NotImplementedException(),
				});
				AssetMaterialPackage materialPackage = materialPackages[index].Value;
				var (materialId, isReuse) = getMaterialId(assetPackage.Id, key.Source, materialPackage.Filename, customization.Data);
				// The collector's package index is replaced by the renderer id from the callback.
				assetModelData.IndexCollectors[i].MaterialId = materialId;
				if (!isReuse)
				{
					ExportedMaterial exportedMaterial = UnpackMaterial(assetPackage.Id, assetModelData.AssetModelKey.Source, materialPackage,
						cancellationToken);
					// Only the diffuse RGB is overwritten with the albedo; the cached material
					// stays as it was because UnpackMaterial hands out a clone.
					if (customization.Data is Customization.PlacedAssetPartialMaterial placedAssetPartialMaterial)
					{
						MaterialParameter material = exportedMaterial.Material;
						material.diffuseColorR = placedAssetPartialMaterial.Albedo_R;
						material.diffuseColorG = placedAssetPartialMaterial.Albedo_G;
						material.diffuseColorB = placedAssetPartialMaterial.Albedo_B;
						exportedMaterial.Material = material;
					}
					newMaterials.Add(new NewMaterial
					{
						Id = materialId,
						Filename = materialPackage.Filename,
						Material = exportedMaterial,
						CustomizationData = customization.Data
					});
				}
			}
		}
		// A link target missing from this variant makes the dictionary indexer throw
		// KeyNotFoundException.
		foreach (KeyValuePair<int, AssetCustomizationLinker.LinkMaterialCustomization> linkCustomization in assetModelData.LinkCustomizations)
		{
			IndexCollector linkedCollector = assetModelData.IndexCollectors[submeshCollectors[
				new VariantSubmeshId(assetVariant.Id, linkCustomization.Value.MeshIndex,
					linkCustomization.Value.SubmeshIndex)]];
			assetModelData.IndexCollectors[linkCustomization.Key].MaterialId = linkedCollector.MaterialId;
		}
		return (assetModelData, newMaterials.ToArray());
	}

	/// <summary>
	/// Reads one submesh's buffers into its own model with a default key, then wraps it in a second
	/// model through Add with the mesh matrix. Customization entries use key 0, the position of its
	/// only collector.
	/// </summary>
	private AssetModelData GetSubmeshData(AssetSubMesh assetSubMesh, AssetPackage assetPackage, GlmSharp.mat4 meshMatrix,
		int[] lodLevels, Customization.IMaterialCustomizationData customizationData, ref int customMaterialId)
	{
		AssetModelData assetModelData = new AssetModelData(default(AssetModelKey));
		CopyBuffer(assetPackage, assetModelData.Vertices, assetSubMesh.VerticesBufferViewIndex);
		CopyOptionalBuffer(assetPackage, assetModelData.Normals, assetSubMesh.NormalsBufferViewIndex);
		if (assetSubMesh.TextureCoordinatesBufferViewIndex.HasValue)
		{
			assetModelData.Uvs = new List<GlmSharp.vec2>();
			int? textureCoordinatesBufferViewIndex = assetSubMesh.TextureCoordinatesBufferViewIndex;
			if (textureCoordinatesBufferViewIndex.HasValue)
			{
				Array bufferData = assetPackage.GetBufferData(textureCoordinatesBufferViewIndex.Value);
				// Three-component texture coordinates are cut to their x and y; other buffers are
				// copied as they are.
				if (bufferData.GetType().GetElementType() == typeof(GlmSharp.vec3))
				{
					assetModelData.Uvs.AddRange((bufferData as GlmSharp.vec3[]).Select((GlmSharp.vec3 v) => v.xy));
				}
				else
				{
					CopyBuffer(assetPackage, assetModelData.Uvs, textureCoordinatesBufferViewIndex.Value);
				}
			}
		}
		if (assetSubMesh.VertexColorsBufferViewIndex.HasValue)
		{
			assetModelData.AnimationVegetationColor = new List<GlmSharp.vec4>();
			CopyOptionalBuffer(assetPackage, assetModelData.AnimationVegetationColor, assetSubMesh.VertexColorsBufferViewIndex);
		}
		int id;
		// Picks the collector's starting MaterialId: the alternative's index, a fresh id past the
		// package count for partial materials, or the submesh's own index; any other customization
		// type throws NotImplementedException.
		switch (customizationData)
		{
			case Customization.AlternativeMaterial alternativeMaterial:
				id = alternativeMaterial.MaterialIndex;
				break;
			case Customization.PlacedAssetPartialMaterial _:
				id = Interlocked.Increment(ref customMaterialId);
				break;
			case null:
				id = assetSubMesh.MaterialIndex;
				break;
			default:
				throw new NotImplementedException();
		}
		IndexCollector indexCollector = new IndexCollector(id);
		// 16-bit indices go through ushort so values above 32767 stay positive; for example, a
		// stored -1 becomes 65535.
		if (assetPackage.AssetDefinition.BufferViews[assetSubMesh.IndicesBufferViewIndex].Type == BufferContentType.Short)
		{
			List<short> shortIndices = new List<short>();
			CopyBuffer(assetPackage, shortIndices, assetSubMesh.IndicesBufferViewIndex);
			indexCollector.Indices.AddRange(shortIndices.Select((short s) => (int)(ushort)s));
		}
		else
		{
			CopyBuffer(assetPackage, indexCollector.Indices, assetSubMesh.IndicesBufferViewIndex);
		}
		// The LOD range spans the lowest to the highest listed level; with no levels the collector
		// keeps its defaults.
		if (lodLevels != null && lodLevels.Any())
		{
			indexCollector.LodStart = (uint)lodLevels.Min();
			indexCollector.LodEnd = (uint)lodLevels.Max();
		}
		assetModelData.IndexCollectors.Add(indexCollector);
		assetModelData.NumIndices = indexCollector.Indices.Count;
		AssetModelData result = new AssetModelData(default(AssetModelKey));
		if (customizationData != null)
		{
			// Stores the submesh's original material index, not the collector id, so
			// CreateModelData can find the base package of a partial material.
			result.MaterialCustomizations[0] =
				(assetSubMesh.MaterialIndex, customizationData);
		}
		if (assetSubMesh.MaterialCustomization is AssetCustomizationLinker.LinkMaterialCustomization linkCustomization)
		{
			result.LinkCustomizations[0] = linkCustomization;
		}
		result.Add(assetModelData, meshMatrix);
		return result;
	}

	protected static void CopyOptionalBuffer<T>(AssetPackage assetPackage, List<T> destination,
		int? bufferViewIndex)
	{
		if (bufferViewIndex.HasValue)
		{
			CopyBuffer(assetPackage, destination, bufferViewIndex.Value);
		}
	}

	/// <summary>
	/// Appends rather than replaces, so destination keeps any data it already holds.
	/// </summary>
	protected static void CopyBuffer<T>(AssetPackage assetPackage, List<T> destination, int bufferViewIndex)
	{
		destination.AddRange(assetPackage.GetBufferData<T>(bufferViewIndex));
	}

	/// <summary>
	/// Caches under the file name only, so two paths with the same file name for one asset and
	/// source share an entry.
	/// </summary>
	public ExportedMaterial UnpackMaterial(Guid assetId, AssetSourceType source, string filepath,
		CancellationToken cancellationToken = default(CancellationToken))
	{
		return UnpackMaterial(assetId, source, Path.GetFileName(filepath),
			() => _fileSystemProvider.OpenRead(filepath), cancellationToken);
	}

	public ExportedMaterial UnpackMaterial(Guid assetId, AssetSourceType source, AssetMaterialPackage materialPackage,
		CancellationToken cancellationToken = default(CancellationToken))
	{
		return UnpackMaterial(assetId, source, materialPackage.Filename, materialPackage.GetStream, cancellationToken);
	}

	/// <summary>
	/// Returns a clone of the cached material when present. Otherwise it unpacks the stream,
	/// converts the material, writes its textures into a new temporary directory queued for
	/// deletion, caches the result and returns a clone.
	/// </summary>
	private ExportedMaterial UnpackMaterial(Guid assetId, AssetSourceType source, string materialName,
		Func<Stream> packageStreamFactory, CancellationToken cancellationToken)
	{
		var key = (assetId, source, materialName);
		if (_materialPackageCache.TryGetValue(key, out var material))
		{
			return material.Clone();
		}
		ExchangeableMaterialPackage materialPackageData;
		using (Stream input = packageStreamFactory())
		{
			materialPackageData = ExchangeableMaterialPacker.UnpackMaterialPackage(input);
		}
		material = ExchangeableMaterialConverter.ConvertToExportedMaterialWithCoercedTransformation(materialPackageData.Material);
		// Cancellation is checked after conversion and before any directory is created.
		cancellationToken.ThrowIfCancellationRequested();
		string textureDir = Path.Combine(TempPath.GetTempPath(), "Eltador", "AssetTextures",
			Guid.NewGuid().ToString());
		_fileSystemProvider.CreateDirectory(textureDir);
		_deletionQueue.AddDirectoryDeletion(textureDir);
		TextureParams texture = material.Texture;
		StoreTexture(ref texture.BumpTexture.File);
		StoreTexture(ref texture.DiffuseTexture.File);
		StoreTexture(ref texture.MaskTexture.File);
		StoreTexture(ref texture.RoughnessTexture.File);
		// The rewritten texture paths are written back to the material before caching.
		material.Texture = texture;
		_materialPackageCache[key] = material;
		return material.Clone();

		// Resolves a texture reference against the package, first by the full stored path and then
		// by its file name; a match is written under textureDir and path is pointed at it,
		// otherwise path becomes empty. Null or empty references are left alone.
		void StoreTexture(ref string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}
			cancellationToken.ThrowIfCancellationRequested();
			if (materialPackageData.Textures.TryGetValue(path, out var textureData))
			{
				string texturePath = Path.Combine(textureDir, path);
				// Rejects names that resolve outside textureDir, such as one starting with ../,
				// which then falls through to the file-name lookup.
				if (IsInsideDirectory(textureDir, texturePath))
				{
					path = texturePath;
					_fileSystemProvider.WriteAllBytes(path, textureData);
					return;
				}
			}
			string fileName = Path.GetFileName(path);
			if (materialPackageData.Textures.TryGetValue(fileName, out textureData))
			{
				string texturePath = Path.Combine(textureDir, fileName);
				if (IsInsideDirectory(textureDir, texturePath))
				{
					path = texturePath;
					_fileSystemProvider.WriteAllBytes(path, textureData);
					return;
				}
			}
			path = string.Empty;
		}
	}

	/// <summary>
	/// Compares full paths case-insensitively against the directory with exactly one trailing
	/// separator, so a sibling such as tex2 does not count as inside tex.
	/// </summary>
	private static bool IsInsideDirectory(string directory, string path)
	{
		string baseDir = Path.GetFullPath(directory)
			.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
		return Path.GetFullPath(path).StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
	}

	protected void ClearMaterialCache()
	{
		_materialPackageCache.Clear();
	}

	/// <summary>
	/// Removes one entry so the next unpack of that material reads it again.
	/// </summary>
	public void UncacheMaterial(Guid assetId, AssetSourceType source, string materialName)
	{
		ValueTuple<Guid, AssetSourceType, string> key = (assetId, source, materialName);
		_materialPackageCache.Remove(key);
	}
}
