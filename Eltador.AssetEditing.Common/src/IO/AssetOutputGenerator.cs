/*
 * Packs an asset project into an in-memory zip archive and stores it as the project's output data.
 * GenerateOutput always writes the blueprint glTF, its buffer and every material texture file, and
 * adds the PhysGtlf model only when the project has one. Each material package is unpacked and its
 * texture files are gathered into one dictionary keyed by name. A file is renamed when its name
 * collides or when encryption gives it a new one, and the material's texture references are
 * updated to match before the materials go to the glTF writer as overrides. All archive writes go
 * through the CreateEntry overloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Eltador.AssetEditing.Gltf;
using Eltador.AssetEditing.Gltf.Export;
using Eltador.ExchangeableMaterials;
using Eltador.ExchangeableMaterials.Exchange;

namespace Eltador.AssetEditing.Common.IO
{
    public class AssetOutputGenerator
    {
        private readonly AssetMaterialEncryptor _assetMaterialEncryptor;
        private readonly Func<GltfWriterConfiguration> _gltfWriterConfigurationFactory;

        public AssetOutputGenerator(AssetMaterialEncryptor assetMaterialEncryptor, Func<GltfWriterConfiguration> gltfWriterConfigurationFactory)
        {
            _assetMaterialEncryptor = assetMaterialEncryptor;
            _gltfWriterConfigurationFactory = gltfWriterConfigurationFactory;
        }

        public void GenerateOutput(AssetProject assetProject)
        {
            using (var stream = new MemoryStream())
            {
                // The archive is opened with leaveOpen set to true, so disposing it completes the
                // zip without closing the memory stream, which is still read below.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    AddBlueprintGltf(assetProject, archive);
                    if (assetProject.ModelData.PhysGtlf != null)
                        AddGltf(assetProject, archive);
                }
                // Rewinds the stream so SetData reads the finished archive from its first byte.
                stream.Seek(0, SeekOrigin.Begin);
                var assetOutputData = new AssetOutputData();
                assetOutputData.SetData(stream);
                assetProject.OutputData = assetOutputData;
            }
        }

        private void AddBlueprintGltf(AssetProject assetProject, ZipArchive archive)
        {
            // Materials are built before the glTF is written because the writer needs them as
            // overrides; their texture entries are added only after both glTF entries.
            var (gltfMaterials, materialFileDict) = CreateMaterials(assetProject);

            using (var stream = new ByteListStream(assetProject.ModelData.SourceGtlf.Data))
            {
                var gltfWriterConfiguration = _gltfWriterConfigurationFactory.Invoke();
                gltfWriterConfiguration.ScalingFactor = assetProject.ProjectInfo.ScalingFactor;
                gltfWriterConfiguration.UpAxis = assetProject.ProjectInfo.UpAxis;
                gltfWriterConfiguration.MaterialOverrides = gltfMaterials.ToList();

                var jsonBytes = GltfWriter.Write(stream, gltfWriterConfiguration);
                // GetBufferFileName reads the same source stream, so it is rewound after the
                // writer has read from it.
                stream.Seek(0, SeekOrigin.Begin);

                var bufferFileName = GltfBufferUtility.GetBufferFileName(stream);

                CreateEntry(archive, $"{assetProject.ProjectInfo.Id}/{SharedIOConstants.BlueprintGltfFileName}", jsonBytes);
                // The buffer entry uses the returned name as it is, at the archive root rather
                // than under the project Id folder.
                CreateEntry(archive, bufferFileName, assetProject.ModelData.SourceGtlf.BufferData);
            }

            foreach (var kvp in materialFileDict)
            {
                CreateEntry(archive, kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// The single dictionary is shared across all packages, so texture names stay unique across
        /// every material, and materials are returned in package order.
        /// </summary>
        private (ICollection<GltfMaterial>, Dictionary<string, byte[]>) CreateMaterials(AssetProject assetProject)
        {
            var gltfMaterials = new List<GltfMaterial>();
            var materialFileDict = new Dictionary<string, byte[]>();

            foreach (var package in assetProject.ModelData.MaterialPackages.Values)
            {
                using (var packageStream = package.GetStream())
                {
                    var (material, files) = ExchangeableMaterialPacker.UnpackMaterialPackage(packageStream);

                    CopyMaterial(assetProject, material, files, ref gltfMaterials, ref materialFileDict);
                }
            }

            return (gltfMaterials, materialFileDict);
        }

        private void CopyMaterial(
            AssetProject assetProject, ExchangeableMaterial material, IDictionary<string, byte[]> files,
            ref List<GltfMaterial> gltfMaterials, ref Dictionary<string, byte[]> materialFileDict)
        {
            foreach (var kvp in files)
            {
                var fileName = kvp.Key;

                // Check for file name conflict and resolve
                if (materialFileDict.ContainsKey(fileName))
                {
                    // For example, if an earlier package already stored "wood.png", this file
                    // becomes "wood_1.png", and this material's textures that pointed at
                    // "wood.png" are pointed at the new name.
                    fileName = GetNewFileName(fileName, ref materialFileDict);
                    RenameMaterialTextures(material, kvp.Key, fileName);
                }

                // With encryption on, the possibly renamed name is passed to the encryptor. The
                // name it returns is checked again for a collision, and the textures are moved
                // from the plain name to that final name.
                if (assetProject.ProjectInfo.IsMaterialEncryptionActive)
                {
                    var (encryptedFileName, encryptedBytes) = _assetMaterialEncryptor.EncryptTexture(fileName, kvp.Value);

                    if (materialFileDict.ContainsKey(encryptedFileName))
                        encryptedFileName = GetNewFileName(encryptedFileName, ref materialFileDict);

                    RenameMaterialTextures(material, fileName, encryptedFileName);

                    // Dictionary.Add throws on a duplicate key, and the checks above ensure the
                    // key is new.
                    materialFileDict.Add(encryptedFileName, encryptedBytes);
                }
                else
                {
                    materialFileDict.Add(fileName, kvp.Value);
                }
            }

            // The material is converted only after all its files are renamed, so the glTF material
            // refers to the names actually stored in the archive.
            gltfMaterials.Add(MaterialConverter.ToGltf(material));
        }

        /// <summary>
        /// Checks only the diffuse, mask, bump and roughness textures, skips any that are null, and
        /// changes only those whose File equals the old name exactly.
        /// </summary>
        internal static void RenameMaterialTextures(ExchangeableMaterial material, string oldTextureName, string newTextureName)
        {
            void RenameTexture(ExchangeableMaterialTexture texture)
            {
                if (texture?.File == oldTextureName)
                    texture.File = newTextureName;
            }

            RenameTexture(material.DiffuseTexture);
            RenameTexture(material.MaskTexture);
            RenameTexture(material.BumpTexture);
            RenameTexture(material.RoughnessTexture);
        }

        /// <summary>
        /// Appends "_n" before the extension, starting at 1, until the name is free. For example,
        /// "a.png" with "a_1.png" taken gives "a_2.png". Any directory part of the input is not
        /// kept in the result.
        /// </summary>
        private string GetNewFileName(string fileName, ref Dictionary<string, byte[]> materialFileDict)
        {
            var rawFileName = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);

            var iterator = 1;
            do
            {
                fileName = $"{rawFileName}_{iterator}{extension}";
                iterator++;
            } while (materialFileDict.ContainsKey(fileName));

            return fileName;
        }

        /// <summary>
        /// Follows the same steps as the blueprint without material overrides; its JSON name adds a
        /// dot and GltfFileExtension after PhysGltfFileName.
        /// </summary>
        private void AddGltf(AssetProject assetProject, ZipArchive archive)
        {
            using(var stream = new ByteListStream(assetProject.ModelData.PhysGtlf.Data))
            {
                var gltfWriterConfiguration = _gltfWriterConfigurationFactory.Invoke();
                gltfWriterConfiguration.ScalingFactor = assetProject.ProjectInfo.ScalingFactor;
                gltfWriterConfiguration.UpAxis = assetProject.ProjectInfo.UpAxis;

                var jsonBytes = GltfWriter.Write(stream, gltfWriterConfiguration);
                stream.Seek(0, SeekOrigin.Begin);

                var bufferFileName = GltfBufferUtility.GetBufferFileName(stream);

                CreateEntry(archive, $"{assetProject.ProjectInfo.Id}/{SharedIOConstants.PhysGltfFileName}.{ SharedIOConstants.GltfFileExtension}", jsonBytes);
                CreateEntry(archive, bufferFileName, assetProject.ModelData.PhysGtlf.BufferData);
            }
        }

        private static void CreateEntry(ZipArchive archive, string fileName, IReadOnlyCollection<byte> bytes)
        {
            CreateEntry(archive, fileName, bytes.ToArray());
        }
        
        private static void CreateEntry(ZipArchive archive, string fileName, byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
            {
                CreateEntry(archive, fileName, stream);
            }
        }

        /// <summary>
        /// Copies from the stream's current position. The entry stream is disposed before returning
        /// because a ZipArchive in Create mode allows only one open entry at a time.
        /// </summary>
        private static void CreateEntry(ZipArchive archive, string fileName, Stream stream)
        {
            using (var entryStream = archive.CreateEntry(fileName).Open())
            {
                stream.CopyTo(entryStream);
            }
        }
    }
}
