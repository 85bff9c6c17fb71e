/*
 * Saves, clones and exports asset projects through injected file-system, recycle-bin and
 * zip-extraction services. Saving serializes the project to a file, first sending any existing
 * file at that path to the recycle bin. Exporting with GenerateAsset requires asset meta info and
 * removes earlier output folders for the same id. It then writes a folder named after the working
 * title and id, holding the unpacked output data and a JSON definition.
 */
using System;
using System.IO;
using System.IO.Compression;
using Eltador.AssetEditing.AssetMetaInfoExtension;
using Eltador.AssetEditing.Common.FileSystem;
using A;

namespace Eltador.AssetEditing.Common
{
    using Eltador.AssetEditing;
    using IO;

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

        /// <summary>
        /// Example: working title "Tree" and id G give "Tree_G" followed by the asset project file
        /// extension constant.
        /// </summary>
        public string GetSuggestedAssetProjectFilename(AssetProject project)
            => $"{project.ProjectInfo.WorkingTitle}_{project.ProjectInfo.Id}{CommonConstants.AssetProjectfileExtension}";

        public void SaveAssetProject(AssetProject project, string filePath)
        {
            // An existing file is moved to the recycle bin instead of being overwritten in place,
            // and the new file is written afterwards.
            if (_fileSystemProvider.FileExists(filePath))
            {
                _fileRecycler.MoveFileToRecycleBin(filePath);
            }

            using (var fileStream = _fileSystemProvider.CreateFileWriteStream(filePath))
            {
                AssetProjectSerializer.Serialize(project, fileStream);
            }
        }

        public AssetProject CopyAssetProject(AssetProject activeProject)
        {
            // The copy is made by serializing the project into memory and deserializing it again,
            // not by copying fields.
            using (var binStream = new MemoryStream())
            {
                AssetProjectSerializer.Serialize(activeProject, binStream);
                return AssetProjectSerializer.Deserialize(binStream);
            }
        }

        public void GenerateAsset(AssetProject assetProject, string outputDirectory)
        {
            // Export needs the title and description from the meta info, and the exception thrown
            // here carries no message.
            if (!AssetMetaInfoProvider.TryGetAssetMetaInfo(assetProject, out var assetMetaInfo))
            {
                throw new ArgumentException();
            }

            var assetId = assetProject.ProjectInfo.Id;
            // This runs before the new folder is created, so a folder for the same id under an
            // older working title is removed too.
            DeleteOldAssetFolders(outputDirectory, assetId);

            var assetDir = Path.Combine(
                outputDirectory,
                $"{assetProject.ProjectInfo.WorkingTitle}_{assetId}");
            _fileSystemProvider.CreateDirectory(assetDir);

            var binaryPath = Path.Combine(assetDir, $"{assetId}.eltadorasset");
            SaveAssetBinary(binaryPath, assetProject.OutputData);

            var jsonPath = Path.Combine(assetDir, $"{assetId}.eltadorasset.json");
            SaveAssetDefinition(jsonPath, assetProject, assetMetaInfo.Title, assetMetaInfo.Description);
        }

        private void SaveAssetDefinition(
            string jsonPath,
            AssetProject assetProject,
            string name,
            string description)
        {
            var definition = AssetDefinitionCreator.CreateFromProject(assetProject, name, description);

            using (var stream = _fileSystemProvider.CreateFileWriteStream(jsonPath))
            {
                AssetDefinitionSerializer.Serialize(definition, stream);
            }
        }

        private void SaveAssetBinary(string binaryPath, AssetOutputData assetOutputData)
        {
            // The ".eltadorasset" path is created as a directory, not a file, and the output data
            // stream is unpacked into it as a zip archive.
            _fileSystemProvider.CreateDirectory(binaryPath);
            using (var outputDataStream = assetOutputData.GetStream())
            {
                _zipArchiveExtractor.ExtractZipFile(outputDataStream, binaryPath);
            }
        }

        private void DeleteOldAssetFolders(string outputDirectory, Guid assetId)
        {
            foreach (string directory in _fileSystemProvider.GetDirectories(outputDirectory))
            {
                // This matches any subdirectory whose full path contains the id text, for example
                // "Old_<id>". Each match is deleted recursively.
                if (directory.Contains(assetId.ToString()))
                {
                    _fileSystemProvider.DeleteDirectory(directory, true);
                }
            }
        }
    }
}
