/*
 * Packs an asset project's model into an in-memory zip archive and stores it as the project's
 * OutputData. The main glTF is rewritten with the project's scaling factor, up axis and the
 * material overrides parsed from its material packages, then added with its buffer and the
 * packages' textures. A physics glTF, when present, is added the same way but without overrides.
 * ParseMaterials keeps one texture-name dictionary across all packages, so texture entries get
 * unique names and each material is pointed at its texture's final name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Eltador.AssetEditing.AssetConversion;
using Eltador.AssetEditing.Gltf;
using Eltador.AssetEditing.Gltf.Export;
using Eltador.FileFormats;
using Eltador.FileFormats.ExchangeableMaterials;

namespace Eltador.ContentTooling.Common.IO
{
    public class AssetOutputGenerator
    {
        private readonly AssetMaterialEncryptor _assetMaterialEncryptor;
        /// <summary>
        /// Invoked once for each glTF written; the configuration it returns is then filled in with
        /// project settings before it is used.
        /// </summary>
        private readonly Func<GltfWriterConfiguration> _gltfWriterConfigurationFactory;

        public AssetOutputGenerator(
            AssetMaterialEncryptor assetMaterialEncryptor,
            Func<GltfWriterConfiguration> gltfWriterConfigurationFactory)
        {
            _assetMaterialEncryptor = assetMaterialEncryptor;
            _gltfWriterConfigurationFactory = gltfWriterConfigurationFactory;
        }

        public void GenerateOutput(AssetProject assetProject)
        {
            using (var compressedDataStream = new MemoryStream())
            {
                // leaveOpen is true so the memory stream outlives the archive; disposing the
                // archive first writes the central directory before the stream is read.
                using (var archive = new ZipArchive(compressedDataStream, ZipArchiveMode.Create, true))
                {
                    AddMainOutputToArchive(assetProject, archive);

                    if (assetProject.ModelData.PhysGtlf != null)
                    {
                        AddPhysGltfToArchive(assetProject, archive);
                    }
                }

                // The archive left the position at the end, so the stream is rewound for SetData
                // to see the whole zip.
                compressedDataStream.Seek(0, SeekOrigin.Begin);

                var compressesData = new CompressedData();
                compressesData.SetData(compressedDataStream);
                assetProject.OutputData = compressesData;
            }
        }

        private void AddMainOutputToArchive(AssetProject assetProject, ZipArchive archive)
        {
            (ICollection<GltfMaterial> materials, Dictionary<string, byte[]> textureFiles) = ParseMaterials(assetProject);

            using (var gltfDataStream =
                new ByteListStream(assetProject.ModelData.SourceGtlf.Data))
            {
                var gltfWriterConfiguration = _gltfWriterConfigurationFactory();

                gltfWriterConfiguration.ScalingFactor = assetProject.ProjectInfo.ScalingFactor;
                gltfWriterConfiguration.UpAxis = assetProject.ProjectInfo.UpAxis;
                gltfWriterConfiguration.MaterialOverrides = materials.ToList();

                var gltfData = GltfWriter.Write(gltfDataStream, gltfWriterConfiguration);

                // GltfWriter.Write has read from this stream, so it is rewound before the buffer
                // name is looked up in the same source data.
                gltfDataStream.Seek(0, SeekOrigin.Begin);

                string bufferFileName = GltfBufferUtility.GetBufferFileName(gltfDataStream);

                // The glTF entry is named after the project id, while the buffer entry keeps the
                // file name found in the source glTF.
                AddToArchive(archive, $"{assetProject.ProjectInfo.Id}.gltf", gltfData);
                AddToArchive(archive, bufferFileName,
                    assetProject.ModelData.SourceGtlf.BufferData);
            }

            foreach (KeyValuePair<string, byte[]> file in textureFiles)
            {
                AddToArchive(archive, file.Key, file.Value);
            }
        }

        private (ICollection<GltfMaterial> materials, Dictionary<string, byte[]> textureFiles)
            ParseMaterials(AssetProject assetProject)
        {
            var materials = new List<GltfMaterial>();
            var textureFiles = new Dictionary<string, byte[]>();

            // Adds one package's textures to textureFiles and its converted material to materials.
            // A texture whose name is already taken is stored under a suffixed name, and the
            // material's references are switched to that final name.
            void SafelyAddMaterialData(ExchangeableMaterial material, Dictionary<string, byte[]> textures)
            {
                foreach (KeyValuePair<string, byte[]> texture in textures)
                {
                    string textureFileName = texture.Key;
                    if (textureFiles.ContainsKey(textureFileName))
                    {
                        // Example: with wood.png already stored, this yields wood_1.png, and the
                        // material's wood.png references are replaced by it.
                        textureFileName = GetNextUniqueFilename(textureFileName);
                        ExchangeableMaterialTextureFilesHelper
                            .ReplaceTextureFileNames(material, texture.Key, textureFileName);
                    }

                    // The encrypted name can differ from the plain one, so it is checked for
                    // clashes again. The material's references are replaced starting from the
                    // name they currently hold, which may already be the renamed one.
                    if (assetProject.ProjectInfo.IsMaterialEncryptionActive)
                    {
                        (string encryptedFilename, byte[] encryptedData) =
                            _assetMaterialEncryptor.EncryptTexture(textureFileName, texture.Value);
                        if (textureFiles.ContainsKey(encryptedFilename))
                        {
                            encryptedFilename = GetNextUniqueFilename(encryptedFilename);
                        }

                        ExchangeableMaterialTextureFilesHelper
                            .ReplaceTextureFileNames(material, textureFileName, encryptedFilename);

                        // Add cannot clash here, since this name was just checked against
                        // textureFiles; the same holds for the plain name in the branch below.
                        textureFiles.Add(encryptedFilename, encryptedData);
                    }
                    else
                    {
                        textureFiles.Add(textureFileName, texture.Value);
                    }
                }

                materials.Add(MaterialConverter.ToGltf(material));
            }

            // Always appends a counter, starting at 1, and keeps counting until the name is free:
            // with tile.png and tile_1.png taken, tile.png becomes tile_2.png. Any directory part
            // is dropped.
            string GetNextUniqueFilename(string textureFileName)
            {
                string basename = Path.GetFileNameWithoutExtension(textureFileName);
                string extension = Path.GetExtension(textureFileName);
                int counter = 1;
                do
                {
                    textureFileName = $"{basename}_{counter}{extension}";
                    counter++;
                } while (textureFiles.ContainsKey(textureFileName));

                return textureFileName;
            }

            // The first package to use a texture name keeps it; later packages with the same name
            // get the suffixed variant.
            foreach (var assetProjectMaterialPackage in assetProject.ModelData.MaterialPackages.Values)
            {
                using (Stream materialPackageStream = assetProjectMaterialPackage.GetStream())
                {
                    ExchangeableMaterialPackage materialPackage =
                        ExchangeableMaterialPacker.UnpackMaterialPackage(materialPackageStream);
                    SafelyAddMaterialData(materialPackage.Material, materialPackage.Textures);
                }
            }

            return (materials, textureFiles);
        }

        /// <summary>
        /// Same steps as the main model, without material overrides, and with the glTF entry named
        /// with a _phys suffix after the project id.
        /// </summary>
        private void AddPhysGltfToArchive(AssetProject assetProject, ZipArchive archive)
        {
            using (var gltfDataStream =
                new ByteListStream(assetProject.ModelData.PhysGtlf.Data))
            {
                var gltfWriterConfiguration = _gltfWriterConfigurationFactory();

                gltfWriterConfiguration.ScalingFactor = assetProject.ProjectInfo.ScalingFactor;
                gltfWriterConfiguration.UpAxis = assetProject.ProjectInfo.UpAxis;

                var gltfData = GltfWriter.Write(gltfDataStream, gltfWriterConfiguration);

                gltfDataStream.Seek(0, SeekOrigin.Begin);

                string bufferFileName = GltfBufferUtility.GetBufferFileName(gltfDataStream);

                AddToArchive(archive, $"{assetProject.ProjectInfo.Id}_phys.gltf", gltfData);
                AddToArchive(archive, bufferFileName,
                    assetProject.ModelData.PhysGtlf.BufferData);
            }
        }

        private static void AddToArchive(ZipArchive archive, string name, IReadOnlyCollection<byte> content)
        {
            AddToArchive(archive, name, content.ToArray());
        }

        private static void AddToArchive(ZipArchive archive, string name, byte[] content)
        {
            using (var contentStream = new MemoryStream(content))
            {
                AddToArchive(archive, name, contentStream);
            }
        }

        private static void AddToArchive(ZipArchive archive, string name, Stream contentStream)
        {
            // Disposing the entry stream finishes the entry; a zip archive in Create mode allows
            // only one open entry at a time.
            using (Stream fileStream = archive.CreateEntry(name).Open())
            {
                contentStream.CopyTo(fileStream);
            }
        }
    }
}
