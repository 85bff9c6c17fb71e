using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.FileSystem;
using GlmSharp;

namespace Eltador.FileFormats.ExchangeableMaterials
{
    [System.Serializable]
    public class ExchangeableMaterialTexture
    {
        public string File { get; set; }
        /// <summary>
        /// Null means identity for version 1 and later. See ExplicitTextureTransformation_Sanitize.
        /// </summary>
        public float[] Transformation { get; set; }
        public bool IsInverted { get; set; }
        /// <summary>
        /// Defaults to 1 so that files without this key load with a brightness of 1 instead of 0.
        /// </summary>
        public float Brightness { get; set; } = 1;
    }

    /// <summary>
    /// Helper class to copy and read textures located in an Exchangeable Materials.
    /// </summary>
    public class ExchangeableMaterialTextureFilesHelper
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;

        public ExchangeableMaterialTextureFilesHelper(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        /// <summary>
        /// Write the texture linked to a material to the target directory specified. If there is already another file and the option is enabled the file
        /// will be overwritten.
        /// </summary>
        /// <param name="texturesBaseDirectory">The path to the directory where the textures will be copied to.</param>
        /// <param name="material">The material with the paths to the textures that will be copied to the specified structure.</param>
        /// <param name="textures">Collection of textures.</param>
        /// <param name="confirmTextureOverwrite">Function that may return true if a texture should be overwritten or false if a texture should not be overwritten.</param>
        /// <returns>True of copying has been successful or false otherwise</returns>
        public bool TryWriteMaterialTexturesToTargetDirectory(string texturesBaseDirectory, ExchangeableMaterial material,
            Dictionary<string, byte[]> textures, Func<string, bool> confirmTextureOverwrite)
        {
            // The file is written before the material paths are changed, so if the write throws,
            // the paths still point to the original files.
            void WriteTextureToFileAndReplaceFileName(KeyValuePair<string, byte[]> texture, string texturePath)
            {
                WriteTextureToFile(texturePath, texture.Value);
                ReplaceTextureFileNames(material, texture.Key, texturePath);
            }
            foreach (var texture in textures)
            {
                var (texturePath, hash) = GetTexturePathAndHash(texturesBaseDirectory, texture.Key, texture.Value);
                // Rejects keys whose file name would take the path out of the hash folder, for
                // example a key with no file name part. One rejection stops the loop, and the
                // paths of textures already written stay changed.
                if (!IsDirectlyInsideHashDirectory(texturesBaseDirectory, hash, texturePath))
                {
                    // Returns before this texture is written or renamed, so the material can be
                    // left partly rewritten.
                    return false;
                }
                if (!_fileSystemProvider.Exists(texturePath))
                {
                    _fileSystemProvider.CreateDirectory(Path.GetDirectoryName(texturePath));
                    WriteTextureToFileAndReplaceFileName(texture, texturePath);
                }
                else
                {
                    var currentFileHash = HashTexture(_fileSystemProvider.ReadAllBytes(texturePath));
                    // Same content is already on disk, so only the material path is updated and
                    // the file is not rewritten.
                    if (currentFileHash.Equals(hash))
                    {
                        ReplaceTextureFileNames(material, texture.Key, texturePath);
                    }
                    else if (confirmTextureOverwrite(texturePath))
                    {
                        // Deleted first because OpenWrite does not always truncate. A shorter new
                        // file could otherwise keep stale trailing bytes.
                        _fileSystemProvider.Delete(texturePath);
                        WriteTextureToFileAndReplaceFileName(texture, texturePath);
                    }
                    else
                    {
                        // A declined overwrite ends the whole operation and leaves later textures
                        // unprocessed.
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Get the path and hash of a textureFile.
        /// </summary>
        /// <param name="texturesBaseDirectory">The path to the directory where the textures will be copied to.</param>
        /// <param name="textureFilename">The original name of the texture file.</param>
        /// <param name="texture">The data of the texture file as a byte array.</param>
        /// <returns>The calculated texture path and hash of the given file.</returns>
        public static (string TexposerPath, string Hash) GetTexturePathAndHash(string texturesBaseDirectory, string textureFilename, byte[] texture)
        {
            var hash = HashTexture(texture);
            // Only the file name of the key is kept, so identical content with the same name
            // always maps to the same path, for example base/<32 hex chars>/stone.png.
            return (TexposerPath: Path.Combine(texturesBaseDirectory, hash, Path.GetFileName(textureFilename)), hash);
        }

        private static bool IsDirectlyInsideHashDirectory(string texturesBaseDirectory, string hash, string texturePath)
        {
            string hashDirectory = Path.GetFullPath(Path.Combine(texturesBaseDirectory, hash));
            string? parentDirectory = Path.GetDirectoryName(Path.GetFullPath(texturePath));
            // Ordinal comparison, so paths that differ only in case count as different even on
            // case-insensitive file systems.
            return string.Equals(parentDirectory, hashDirectory, StringComparison.Ordinal);
        }
        private static string HashTexture(byte[] texture)
        {
            using var sha256 = System.Security.Cryptography.SHA256.Create();
            // Keeps the first 16 of the 32 SHA-256 bytes, which gives a 32-character lowercase hex
            // folder name.
            return string.Concat(sha256.ComputeHash(texture).Take(16).Select(b => b.ToString("X2"))).ToLower();
        }

        private void WriteTextureToFile(string textureFilename, byte[] textureData)
        {
            using var readStream = new MemoryStream(textureData);
            using var fileStream = _fileSystemProvider.OpenWrite(textureFilename);
            readStream.CopyTo(fileStream);
        }

        public static void ReplaceTextureFileNames(ExchangeableMaterial material, string textureFileName, string texturePath)
        {
            void ReplaceFileName(ExchangeableMaterialTexture? texture)
            {
                // Matches by file name only, so every texture slot with the same file name is
                // pointed at the new path, even if its folder differs.
                if (Path.GetFileName(texture?.File) == Path.GetFileName(textureFileName))
                {
                    texture!.File = texturePath;
                }
            }

            ReplaceFileName(material.DiffuseTexture);
            ReplaceFileName(material.MaskTexture);
            ReplaceFileName(material.BumpTexture);
            ReplaceFileName(material.RoughnessTexture);
        }

        /// <summary>
        /// Returns a dictionary with the path as key and the bytes of every texture listed in the given
        /// ExchangeableMaterial. The paths are given as they are listed in the ExchangeableMaterial.
        /// </summary>
        /// <param name="exchangeableMaterial"></param>
        /// <returns></returns>
        public Dictionary<string, byte[]> GetMaterialTextures(ExchangeableMaterial exchangeableMaterial)
        {
            Dictionary<string, byte[]> retVal = new Dictionary<string, byte[]>();

            foreach (var filepath in CollectTexturesFiles(exchangeableMaterial))
            {
                try
                {
                    // Missing files are skipped silently, and read errors are logged and skipped,
                    // so the result can hold fewer entries than the material references.
                    if (!_fileSystemProvider.Exists(filepath))
                        continue;
                    
                    var content = _fileSystemProvider.ReadAllBytes(filepath);
                    retVal.Add(filepath, content);
                }
                catch (Exception e)
                {
                    _logger.LogException(e);
                }
            }

            return retVal;
        }

        private static ICollection<string> CollectTexturesFiles(ExchangeableMaterial exchangeableMaterial)
        {
            List<string> collectedFiles = new();

            void Collect(ExchangeableMaterialTexture exchangeableMaterialTexture)
            {
                // Null textures and null or empty paths are skipped. Distinct removes slots that
                // share the exact path string.
                string? file = exchangeableMaterialTexture?.File;
                if (file != null && file.Length > 0)
                    collectedFiles.Add(file);
            }

            Collect(exchangeableMaterial.DiffuseTexture);
            Collect(exchangeableMaterial.MaskTexture);
            Collect(exchangeableMaterial.BumpTexture);
            Collect(exchangeableMaterial.RoughnessTexture);

            return collectedFiles.Distinct().ToList();
        }
    }
}
