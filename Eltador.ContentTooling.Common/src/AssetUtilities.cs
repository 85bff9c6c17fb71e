/*
 * Writes asset projects to disk: it saves or clones them through the serializer and publishes
 * their generated output as asset folders. GenerateAsset names the folder after the sanitized
 * working title and project id. It deletes the previous output subfolder of the same asset, found
 * by ListAssetDirectories. It then unzips the output data and writes a JSON definition named after
 * the id. An asset folder is recognised by a GUID after its last underscore plus a matching JSON
 * file.
 */
using Eltador.Assets;
using Eltador.ContentTooling.Common.FileSystem;
using Eltador.ContentTooling.Common.IO;
using Eltador.FileFormats;
using Eltador.FileSystem;
using Eltador.IO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Eltador.ContentTooling.Common
{
    public class AssetUtilities
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly IFileRecycler _fileRecycler;
        private readonly IZipArchiveExtractor _zipArchiveExtractor;

        public AssetUtilities(IFileSystemProvider fileSystemProvider, IFileRecycler fileRecycler, IZipArchiveExtractor zipArchiveExtractor)
        {
            _fileSystemProvider = fileSystemProvider;
            _fileRecycler = fileRecycler;
            _zipArchiveExtractor = zipArchiveExtractor;
        }

        public string GetSuggestedAssetProjectFilename(AssetProject project)
        {
            // A title that sanitizes to empty falls back to "Asset"; a title "Chair" gives
            // "Chair_<id>.assetpkg".
            var name = FilenameSanitizer.RemoveInvalidFilenameChars(project.ProjectInfo.WorkingTitle);
            if (string.IsNullOrEmpty(name))
            {
                name = "Asset";
            }

            var assetId = project.ProjectInfo.Id;
            return $"{name}_{assetId}.assetpkg";
        }

        public string GetAssetDefinitionPath(AssetProject project, string outputDirectory)
        {
            // The folder is the suggested filename without ".assetpkg": output "out" and title
            // "Chair" give out/Chair_<id>/<id>.json.
            return Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(GetSuggestedAssetProjectFilename(project)), $"{project.ProjectInfo.Id}.json");
        }

        public void SaveAssetProject(AssetProject project, string filePath)
        {
            // An existing file is moved to the recycle bin before the new one is written.
            if (_fileSystemProvider.Exists(filePath))
            {
                _fileRecycler.MoveFileToRecycleBin(filePath);
            }

            using (var stream = _fileSystemProvider.OpenWrite(filePath))
            {
                AssetProjectSerializer.Serialize(project, stream);
            }
        }

        public AssetProject CopyAssetProject(AssetProject activeProject)
        {
            using (var memoryStream = new MemoryStream())
            {
                // Only state the serializer writes carries over into the returned copy.
                AssetProjectSerializer.Serialize(activeProject, memoryStream);
                return AssetProjectSerializer.Deserialize(memoryStream);
            }
        }

        public void GenerateAsset(AssetProject assetProject, string outputDirectory)
        {
            // Missing meta info aborts with ArgumentException before anything on disk changes.
            if (!AssetMetaInfoProvider.TryGetAssetMetaInfo(assetProject, out var assetMetaInfo))
            {
                throw new ArgumentException();
            }

            var assetId = assetProject.ProjectInfo.Id;

            //Delete existing ones with the same asset id
            var assetDir = ListAssetDirectories(outputDirectory).SingleOrDefault(t => t.Item1 == assetId);
            if (assetDir.Item2 != null)
            {
                // Only the <id> output subfolder is deleted; the definition JSON beside it is
                // written again below.
                var subDirectory = Path.Combine(assetDir.Item2, assetId.ToString());
                _fileSystemProvider.DeleteDirectoryIfExists(subDirectory);
            }

            var assetDefinitionPath = GetAssetDefinitionPath(assetProject, outputDirectory);
            var assetCategoryDirectory = Path.GetDirectoryName(assetDefinitionPath);

            var assetOutputDirectory = Path.Combine(assetCategoryDirectory, $"{assetId}");

            // Only the parent is created here; WriteAssetOutput creates the output subfolder
            // itself.
            _fileSystemProvider.CreateDirectory(assetCategoryDirectory);

            WriteAssetOutput(assetOutputDirectory, assetProject.OutputData);
            WriteAssetDefinition(assetDefinitionPath, assetProject, assetMetaInfo.Title, assetMetaInfo.Description, assetMetaInfo.Category);
        }


        /// <summary>
        /// Lazy iterator: the directory listing and file checks happen only as the caller
        /// enumerates.
        /// </summary>
        public IEnumerable<(Guid, string)> ListAssetDirectories(string outputDirectory)
        {
            var directories = _fileSystemProvider.GetDirectories(outputDirectory);
            foreach (var directory in directories)
            {
                // Folders without a parsable GUID after the last underscore are skipped;
                // "Chair_<guid>" parses, "Chair" does not.
                if (!TryGetAssetDirectoryGuid(directory, out var guid))
                {
                    continue;
                }

                // A folder also needs <guid>.json inside it to count as an asset.
                if (!_fileSystemProvider.Exists(Path.Combine(directory, $"{guid}.json")))
                {
                    continue;
                }

                yield return (guid, directory);
            }
        }

        public void DeleteAllAssets(string directory)
        {
            foreach (var asset in ListAssetDirectories(directory))
            {
                var (assetGuid, assetDefinitionDirectory) = asset;
                // Deletes the whole folder recursively, definition included, unlike GenerateAsset,
                // which removes only the output subfolder.
                _fileSystemProvider.DeleteDirectory(assetDefinitionDirectory, true);
            }
        }

        private void WriteAssetDefinition(string assetDefinitionFilename, AssetProject assetProject, string assetTitle, string assetDescription, Guid assetCategory)
        {
            var assetDefinition = AssetDefinitionCreator.CreateFromProject(assetProject, assetTitle, assetDescription);
            // The category GUID is stored on the definition in its string form.
            assetDefinition.Category = assetCategory.ToString();

            using (var outputStream = _fileSystemProvider.Create(assetDefinitionFilename))
            {
                AssetDefinitionSerializer.Serialize(assetDefinition, outputStream);
            }
        }

        private void WriteAssetOutput(string assetOutputDirectory, CompressedData assetOutputData)
        {
            _fileSystemProvider.CreateDirectory(assetOutputDirectory);

            using (var inputStream = assetOutputData.GetStream())
            {
                _zipArchiveExtractor.ExtractAll(inputStream, assetOutputDirectory);
            }
        }

        private static bool TryGetAssetDirectoryGuid(string directory, out Guid guid)
        {
            var directoryName = Path.GetFileName(directory);
            // A name without an underscore splits into itself, so a folder named only by a GUID
            // also parses.
            return Guid.TryParse(directoryName.Split('_').Last(), out guid);
        }
    }
}
