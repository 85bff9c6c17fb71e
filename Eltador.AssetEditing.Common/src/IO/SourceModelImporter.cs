/*
 * Imports a model file into an asset project. The file is converted to glTF, loaded together with
 * its buffer file, and sanitized before it is stored as the source or collision model. A source
 * import also rebuilds the project's material packages from the glTF materials, packing each with
 * the texture files it references. When new material names clash with existing packages, it may
 * ask a handler what to do. The asset outline comes from the collision model when one is set,
 * otherwise from the source model's bounding box, so each import and the clear call keep the
 * outline in step.
 */
using Eltador.AssetEditing.AssetConversion;
using Eltador.FileFormats;
using Eltador.AssetEditing.Gltf;
using Eltador.ContentTooling.Localization;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.FileSystem;
using Eltador.Gui;
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;

namespace Eltador.ContentTooling.Common.IO.ModelImport
{
    /// <summary>
    /// Import source- (<see cref="ModelData.SourceGtlf"/>) and collision model (<see cref="ModelData.PhysGtlf"/>) for <see cref="AssetProject"/> instances.
    /// </summary>
    public class SourceModelImporter
    {
        private readonly IEltadorAssetConverter _assetConverter;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// Creates a new source model importer instance.
        /// </summary>
        /// <param name="assetConverter">An <see cref="AssetConversion.IEltadorAssetConverter"/> instance for model file conversion.</param>
        /// <param name="fileSystemProvider">An <see cref="IFileSystemProvider"/> for performing file system operations.</param>
        /// <param name="logger">An <see cref="ILogger"/> for logging.</param>
        public SourceModelImporter(IEltadorAssetConverter assetConverter, IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _assetConverter = assetConverter;
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        /// <summary>
        /// Import a source model file for an <see cref="AssetProject"/>.
        /// </summary>
        /// <param name="assetProject">The <see cref="AssetProject"/> import the source model to.</param>
        /// <param name="sourceModelFile">The file to be imported.</param>
        /// <param name="materialConflictResolutionHandler">An <see cref="ModelImportConflict.ModelImportConflictResolutionHandler"/> for handling material conflicts.</param>
        public void ImportSourceModel(AssetProject assetProject, string sourceModelFile, ModelImportConflict.ModelImportConflictResolutionHandler materialConflictResolutionHandler = null)
        {
            // Conversion runs first, so a conversion error (raised as a UserFriendlyException)
            // leaves the project untouched.
            string convertedModelFile = ConvertModel(sourceModelFile);

            GltfData gltfData = CreateGltfData(convertedModelFile);
            gltfData = GltfDataSanitizer.SanitizeSourceGltfData(gltfData);

            // This snapshot is taken before the packages are cleared below, so packages the user
            // chooses to keep can still be looked up by file name.
            Dictionary<string, AssetMaterialPackage> oldPackages = new Dictionary<string, AssetMaterialPackage>(assetProject.ModelData.MaterialPackages);

            using (ByteListStream stream = new ByteListStream(gltfData.Data))
            {
                string modelDirectory = Path.GetDirectoryName(convertedModelFile);
                List<GltfMaterial> gltfMaterials = GltfMaterialParser.GetMaterials(stream);

                // This stays false unless the project already has packages, the new model has
                // materials and a handler was given; in every other case the old packages are
                // simply replaced.
                bool shouldKeepNonIntersectingMaterialPackages = false;
                if (assetProject.ModelData.MaterialPackages.Any())
                {
                    if (gltfMaterials.Any())
                    {
                        if (materialConflictResolutionHandler != null)
                        {
                            // Package file names are the material name plus the package extension,
                            // so stripping the extension makes them comparable with glTF material
                            // names: a package named "Wood" plus the extension gives back "Wood".
                            List<string> existingMaterials = assetProject.ModelData.MaterialPackages.Values.Select(package => Path.GetFileNameWithoutExtension(package.Filename)).ToList();
                            IEnumerable<string> conflictingMaterials = gltfMaterials.Select(material => material.Name).Intersect(existingMaterials);
                            // The handler is called whenever both sides have materials, even when
                            // the conflicting list is empty.
                            ModelImportConflictResolution resolution = materialConflictResolutionHandler(new ModelImportConflict(conflictingMaterials.ToList()));

                            // Cancel returns before any change to the project, although the model
                            // has already been converted and read.
                            if (resolution == ModelImportConflictResolution.Cancel)
                            {
                                return;
                            }

                            shouldKeepNonIntersectingMaterialPackages = resolution == ModelImportConflictResolution.Keep;
                        }
                    }
                }

                // From here the package set is rebuilt only from the new model's materials, so old
                // packages whose names don't appear in the model are dropped, even with Keep.
                assetProject.ModelData.MaterialPackages.Clear();

                foreach (GltfMaterial gltfMaterial in gltfMaterials)
                {
                    AssetMaterialPackage materialPackage = CreateAssetMaterialPackage(gltfMaterial, modelDirectory);
                    // Packages are keyed by file name, so when two glTF materials share a name,
                    // only the first one is added.
                    if (!assetProject.ModelData.MaterialPackages.ContainsKey(materialPackage.Filename))
                    {
                        if (shouldKeepNonIntersectingMaterialPackages)
                        {
                            // With Keep, a new package whose file name matches an old one is
                            // replaced by the old package, so its existing data is preserved and
                            // the freshly packed one is discarded.
                            if (oldPackages.TryGetValue(materialPackage.Filename, out AssetMaterialPackage oldPackage))
                            {
                                materialPackage = oldPackage;
                            }
                        }

                        assetProject.ModelData.MaterialPackages.Add(materialPackage.Filename, materialPackage);
                    }
                }
            }

            // The source model is stored after the material loop, so a Cancel above leaves the
            // previous source model in place.
            assetProject.ModelData.SourceGtlf = gltfData;

            // Calculate bounding box, if not overwritten by collision model
            if (assetProject.ModelData.PhysGtlf == null)
            {
                UpdateBoundingBox(assetProject);
            }
        }

        /// <summary>
        /// Requires SourceGtlf to be non-null; callers check this before calling.
        /// </summary>
        private static void UpdateBoundingBox(AssetProject assetProject)
        {
            // GetBoundingBoxGeometry is given only the glTF bytes, not the buffer data, unlike the
            // collision path below.
            using (ByteListStream stream = new ByteListStream(assetProject.ModelData.SourceGtlf.Data))
            {
                GltfGeometry boundingBoxGeometry = GltfGeometryParser.GetBoundingBoxGeometry(stream);

                // This overwrites any existing outline, which is why callers only run it when no
                // collision model supplies one.
                assetProject.MetaData.AssetOutline = GeometryConverter.ToOutline(boundingBoxGeometry);
            }
        }

        private string ConvertModel(string sourceModelFile, EltadorAssetConverterOptions options = null)
        {
            try
            {
                // The converter returns the path of the produced glTF file, which is then read
                // back through the file system provider.
                return _assetConverter.ConvertToGltf(sourceModelFile, options);
            }
            catch (ConversionFailedException)
            {
                // Only conversion failures are mapped to the localized user message; other
                // exceptions propagate unchanged.
                throw new UserFriendlyException(Localization.Common.Conversion_Error_Text, null);
            }
        }

        private GltfData CreateGltfData(string sourceModelFile)
        {
            using (Stream stream = _fileSystemProvider.OpenRead(sourceModelFile))
            {
                // A relative buffer name is resolved against the glTF file's own directory:
                // "model.bin" next to "C:\out\model.gltf" becomes "C:\out\model.bin".
                string bufferFileName = GltfBufferUtility.GetBufferFileName(stream);
                if (!Path.IsPathRooted(bufferFileName))
                {
                    bufferFileName = Path.Combine(Path.GetDirectoryName(sourceModelFile), bufferFileName);
                }

                // A missing buffer aborts the import with an exception before anything is stored
                // in the project.
                if (!_fileSystemProvider.Exists(bufferFileName))
                {
                    throw new ArgumentException("Could not locate buffer file");
                }

                // Both files are read whole; the open stream is used only to find the buffer name.
                byte[] gltfBytes = _fileSystemProvider.ReadAllBytes(sourceModelFile);
                byte[] bufferBytes = _fileSystemProvider.ReadAllBytes(bufferFileName);
                // Only bare file names are stored, so the data does not depend on where the
                // converted files were written.
                return new GltfData(Path.GetFileName(sourceModelFile), gltfBytes, Path.GetFileName(bufferFileName), bufferBytes);
            }
        }

        private AssetMaterialPackage CreateAssetMaterialPackage(GltfMaterial gltfMaterial, string modelDirectory)
        {
            ExchangeableMaterial exchangeableMaterial = MaterialConverter.ToExchangeableMaterial(gltfMaterial);
            // GetReferencedTextures also rewrites the material's texture paths to resolved ones,
            // so it must run before packing.
            Dictionary<string, byte[]> texturePaths = GetReferencedTextures(exchangeableMaterial, modelDirectory);

            byte[] materialPackageData = ExchangeableMaterialPacker.PackMaterialPackage(exchangeableMaterial, texturePaths);

            // The file name built here is the key used in the project's material package
            // dictionary.
            AssetMaterialPackage package = new AssetMaterialPackage(gltfMaterial.Name + AssetMaterialPackage.FileExtension);
            using (MemoryStream stream = new MemoryStream(materialPackageData))
            {
                package.SetData(stream);
            }

            return package;
        }

        private Dictionary<string, byte[]> GetReferencedTextures(ExchangeableMaterial material, string serachDirectory)
        {
            // Textures are keyed by resolved path, matching the paths written into the material.
            // Add would throw on a repeated path, which GetTextureFiles prevents by returning
            // distinct paths.
            Dictionary<string, byte[]> textures = new Dictionary<string, byte[]>();

            foreach (string path in GetTextureFiles(material, serachDirectory))
            {
                byte[] data = _fileSystemProvider.ReadAllBytes(path);
                textures.Add(path, data);
            }

            return textures;
        }

        /// <summary>
        /// Import a collision model file for an <see cref="AssetProject"/>.
        /// </summary>
        /// <param name="assetProject">The <see cref="AssetProject"/> import the collision model to.</param>
        /// <param name="collisionModelFile">The file to be imported.</param>
        public void ImportCollisionModel(AssetProject assetProject, string collisionModelFile)
        {
            // CurrentFile is passed so the converted collision model keeps the faces the outline
            // is computed from.
            EltadorAssetConverterOptions options = new EltadorAssetConverterOptions { CollisionModelHandling = CollisionModelHandling.CurrentFile };
            // CurrentFile is passed so the converted collision model keeps the faces that the
            // outline is computed from.
            string convertedModelFile = ConvertModel(collisionModelFile, options);

            GltfData gltfData = CreateGltfData(convertedModelFile);
            gltfData = GltfDataSanitizer.SanitizeCollisionGltfData(gltfData);

            // The collision model is set before the outline is computed, and its presence makes
            // later source imports skip the bounding box update.
            assetProject.ModelData.PhysGtlf = gltfData;

            using (ByteListStream gltfStream = new ByteListStream(assetProject.ModelData.PhysGtlf.Data))
            {
                using (ByteListStream dataStream = new ByteListStream(assetProject.ModelData.PhysGtlf.BufferData))
                {
                    // Full geometry is parsed from both the glTF and the buffer data, so the
                    // outline follows the collision mesh rather than a bounding box.
                    var geometry = GltfGeometryParser.GetGeometry(gltfStream, dataStream);

                    assetProject.MetaData.AssetOutline = GeometryConverter.ToOutline(geometry);
                }
            }
        }

        /// <summary>
        /// Remove collision model from an <see cref="AssetProject"/>.
        /// </summary>
        /// <param name="assetProject">The <see cref="AssetProject"/> to remove the collision model from.</param>
        public void ClearCollisionModel(AssetProject assetProject)
        {
            // Once the collision model is gone, the outline falls back to the source model's
            // bounding box; with no source model, the current outline is left as it is.
            assetProject.ModelData.PhysGtlf = null;
            if (assetProject.ModelData.SourceGtlf != null)
            {
                UpdateBoundingBox(assetProject);
            }
        }

        private ICollection<string> GetTextureFiles(ExchangeableMaterial exchangeableMaterial, string serachDirectory)
        {
            List<string> textureFiles = new List<string>();

            // Only these four texture slots are considered; null slots and empty file names are
            // skipped.
            AddTextureFileIfExists(exchangeableMaterial.DiffuseTexture);
            AddTextureFileIfExists(exchangeableMaterial.MaskTexture);
            AddTextureFileIfExists(exchangeableMaterial.BumpTexture);
            AddTextureFileIfExists(exchangeableMaterial.RoughnessTexture);

            void AddTextureFileIfExists(ExchangeableMaterialTexture texture)
            {
                if (!string.IsNullOrEmpty(texture?.File))
                {
                    if (FileExists(texture.File, out string resolvedFile))
                    {
                        // The material is updated in place, so its texture entry names the file
                        // that is actually read and packed.
                        texture.File = resolvedFile;
                        textureFiles.Add(resolvedFile);
                    }
                }
            }

            bool FileExists(string initialFile, out string resolvedFile)
            {
                // Resolution order: the path as given, then joined to the model directory, then
                // just its file name in the model directory, then the decoded name run through the
                // same steps.
                if (_fileSystemProvider.Exists(initialFile))
                {
                    resolvedFile = initialFile;
                    return true;
                }

                string initialCombinedFile = Path.Combine(serachDirectory, initialFile);
                if (_fileSystemProvider.Exists(initialCombinedFile))
                {
                    resolvedFile = initialCombinedFile;
                    return true;
                }

                // This handles paths from another folder: "D:\tex\wood.png" is looked up as
                // "wood.png" in the model directory.
                string pureFileName = Path.GetFileName(initialFile);
                string pureFileNameCombinedFile = Path.Combine(serachDirectory, pureFileName);
                if (_fileSystemProvider.Exists(pureFileNameCombinedFile))
                {
                    resolvedFile = pureFileNameCombinedFile;
                    return true;
                }

                // Decoding only succeeds when the name contains one of the decoder's escape
                // sequences, and the decoded name is resolved recursively in the same order.
                if (TextureFilenameDecoder.TryDecodeFilename(initialFile, out string decodedFilename))
                {
                    if (FileExists(decodedFilename, out string decodedResolvedFile))
                    {
                        resolvedFile = decodedResolvedFile;
                        return true;
                    }
                }

                // An unresolved texture is only logged; the import carries on, and the package
                // lacks that texture.
                _logger.LogWarning($@"Unable to resolve the path of the texture for ""{initialFile}"", it will be missing");
                resolvedFile = null;
                return false;
            }

            // Distinct removes repeated paths when two slots resolve to the same file.
            return textureFiles.Distinct().ToList();
        }
    }
}
