/*
 * Turns a glTF material into a packaged asset material: it converts the material to an
 * exchangeable material, finds and reads its texture files, then packs material and texture bytes
 * into a ".matpkg" asset named after the material. Finding a texture rewrites that texture's File
 * in place to the path that was found, so the packed material refers to the same strings used as
 * keys in the texture dictionary. Textures that cannot be found do not stop packing; they are left
 * out and reported in one logged warning. All existence checks and reads go through the injected
 * file system provider.
 */
using Eltador.AssetEditing.Gltf;
using Eltador.ContentTooling.Common.IO;
using Eltador.FileFormats;
using Eltador.FileFormats.ExchangeableMaterials;
using Eltador.FileSystem;

namespace Eltador.AssetEditing.AssetConversion;

public class MaterialPacker
{
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ILogger _logger;

    public MaterialPacker(IFileSystemProvider fileSystemProvider, ILogger logger)
    {
        _fileSystemProvider = fileSystemProvider;
        _logger = logger;
    }

    public AssetMaterialPackage PackMaterial(GltfMaterial material, string sourceDirectory)
    {
        ExchangeableMaterial exchangeableMaterial = MaterialConverter.ToExchangeableMaterial(material);

        // This call also rewrites the texture paths inside exchangeableMaterial, so it must run
        // before the material is packed below.
        Dictionary<string, byte[]> textures = ImportTextures(exchangeableMaterial, sourceDirectory);

        byte[] materialPackageBytes = ExchangeableMaterialPacker.PackMaterialPackage(exchangeableMaterial, textures);
        var materialPackage = new AssetMaterialPackage($"{material.Name}.matpkg");
        using (var stream = new MemoryStream(materialPackageBytes))
        {
            // The package copies its data from the stream here, which is why the stream can be
            // disposed right after.
            materialPackage.SetData(stream);
        }
        return materialPackage;
    }

    private Dictionary<string, byte[]> ImportTextures(ExchangeableMaterial exchangeableMaterial, string sourceDirectory)
    {
        var textures = new Dictionary<string, byte[]>();
        (ICollection<string> collectedFiles, ICollection<string> missingFiles) = CollectTexturesFilesAndCorrectMaterialPaths(exchangeableMaterial, sourceDirectory);
        foreach (string file in collectedFiles)
        {
            byte[] textureBytes = _fileSystemProvider.ReadAllBytes(file);
            // Keys come from a set, so Add never meets a duplicate even when two texture slots
            // point at the same file.
            textures.Add(file, textureBytes);
        }

        // Missing names are sorted so the warning reads the same whatever order the set holds them
        // in.
        if (missingFiles.Count > 0)
        {
            _logger.LogWarning($"When packing GLTF material '{exchangeableMaterial.Name}'" +
                $" from '{sourceDirectory}', the following textures could not be found:\n\t{string.Join("\n\t", missingFiles.Order())}");
        }

        return textures;
    }

    private (ICollection<string> CollectedFiles, ICollection<string> MissingFiles) CollectTexturesFilesAndCorrectMaterialPaths(ExchangeableMaterial exchangeableMaterial, string sourceDirectory)
    {
        var collectedFiles = new HashSet<string>();
        var missingFiles = new HashSet<string>();

        void CollectFile(ExchangeableMaterialTexture? exchangeableMaterialTexture)
        {
            // Slots that are null or have an empty File are skipped and reported neither as
            // collected nor as missing.
            if (!string.IsNullOrEmpty(exchangeableMaterialTexture?.File) &&
                FindMatchingFile(exchangeableMaterialTexture.File, out string? file, sourceDirectory, missingFiles))
            {
                exchangeableMaterialTexture.File = file;
                collectedFiles.Add(file);
            }
        }

        // Only these four slots are looked at; any other texture the material might carry is not
        // imported.
        CollectFile(exchangeableMaterial.DiffuseTexture);
        CollectFile(exchangeableMaterial.MaskTexture);
        CollectFile(exchangeableMaterial.BumpTexture);
        CollectFile(exchangeableMaterial.RoughnessTexture);

        return (collectedFiles, missingFiles);
    }

    /// <summary>
    /// Tries, in order: the path as given, the path under sourceDirectory, the bare file name under
    /// sourceDirectory, a decoded name, then the path with its separators swapped for this OS.
    /// Example on Linux with "C:\art\wood.png" and "/src": backslashes are not separators there, so
    /// the first three tries fail; swapping gives "C:/art/wood.png", whose file name "wood.png"
    /// then matches "/src/wood.png".
    /// </summary>
    private bool FindMatchingFile(string textureFile, out string? validTextureFile, string sourceDirectory, HashSet<string> missingFiles)
    {
        if (_fileSystemProvider.Exists(textureFile))
        {
            validTextureFile = textureFile;
            return true;
        }

        // If textureFile is rooted, Combine returns it unchanged, making this the same check as
        // the one above.
        string sourceDirMatchedByNestedPath = System.IO.Path.Combine(sourceDirectory, textureFile);
        if (_fileSystemProvider.Exists(sourceDirMatchedByNestedPath))
        {
            validTextureFile = sourceDirMatchedByNestedPath;
            return true;
        }

        string sourceDirMatchedByFilename = System.IO.Path.Combine(sourceDirectory, System.IO.Path.GetFileName(textureFile));
        if (_fileSystemProvider.Exists(sourceDirMatchedByFilename))
        {
            validTextureFile = sourceDirMatchedByFilename;
            return true;
        }

        // Attempt to decode the filename if it is encrypted:
        if (TextureFilenameDecoder.TryDecodeFilename(textureFile, out string decodedFilename) &&
            FindMatchingFile(decodedFilename, out validTextureFile, sourceDirectory, missingFiles))
        {
            // A failed recursive try on the decoded name adds that decoded name to missingFiles
            // before the later steps run.
            return true;
        }

        // Attempt to correct the path separator if the current OS differs from the one in the json material source file:
        if (OperatingSystem.IsWindows())
        {
            if (textureFile.Contains('/'))
            {
                // Recursion ends because the rewritten path no longer holds '/'; if it still
                // fails, the rewritten path, not the original, is what gets recorded as missing.
                return FindMatchingFile(textureFile.Replace('/', System.IO.Path.DirectorySeparatorChar), out validTextureFile, sourceDirectory, missingFiles);
            }
        }
        else
        {
            if (textureFile.Contains('\\'))
            {
                return FindMatchingFile(textureFile.Replace('\\', System.IO.Path.DirectorySeparatorChar), out validTextureFile, sourceDirectory, missingFiles);
            }
        }

        // Reached only when no step found a file and no separator swap was tried.
        missingFiles.Add(textureFile);
        validTextureFile = null;
        return false;
    }
}
