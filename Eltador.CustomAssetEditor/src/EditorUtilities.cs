/*
 * Turns an AssetProject into files on disk through injected file-system, recycle-bin and
 * zip-extraction services and a debug viewport. The thumbnail methods read the viewport camera,
 * render an image and store both on the project. SaveAsset writes the project source file.
 * GenerateAsset needs meta info already attached to the project. It removes earlier output folders
 * for the same project Id, then writes unpacked output data and an XML asset definition into a new
 * "{WorkingTitle}_{Id}" folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Eltador.AssetEditing;
using Eltador.AssetEditing.Common.Gui;
using Eltador.AssetEditing.Common.IO;
using Eltador.Assets;
using Eltador.CustomAssetEditor.FileSystem;

namespace Eltador.CustomAssetEditor
{
  public class EditorUtilities
  {
    private readonly DebugViewportController debugViewportController;
    private readonly IFileSystemProvider fileSystemProvider;
    private readonly IFileRecycler fileRecycler;

    private readonly IZipArchiveExtractor zipArchiveExtractor;

    public EditorUtilities(
      DebugViewportController debugViewportController,
      IFileSystemProvider fileSystemProvider,
      IFileRecycler fileRecycler,
      IZipArchiveExtractor zipArchiveExtractor)
    {
      this.debugViewportController = debugViewportController;
      this.fileSystemProvider = fileSystemProvider;
      this.fileRecycler = fileRecycler;
      this.zipArchiveExtractor = zipArchiveExtractor;
    }

    /// <summary>
    /// Writes both the camera pose and the rendered image onto the project, and the image stream
    /// wraps the viewport's returned byte array.
    /// </summary>
    public async Task CreateThumbnailForProjectAsync(AssetProject project)
    {
      (var stream, var thumbnailConfiguration) = await GetThumbnailDataAndConfigAsync();

      project.ProjectInfo.ThumbnailConfiguration = thumbnailConfiguration;
      project.MetaData.SetThumbnail(stream);
    }

    public async Task<(Stream stream, ThumbnailConfiguration thumbnailConfiguration)> GetThumbnailDataAndConfigAsync()
    {
      // The camera is read before the render is awaited, so the stored pose is the one at call
      // time.
      var config = GetThumbnailConfig();
      var bytes = await debugViewportController.CreateThumbnailAsync();
      return (new MemoryStream(bytes), config);
    }

    public string GetSuggestedAssetProjectFilename(AssetProject project)
    {
      var name = project.ProjectInfo.WorkingTitle;
      var guid = project.ProjectInfo.Id;
      // For WorkingTitle "Rock", the result is "Rock_", then the Id in its default hyphenated
      // form, a dot and AssetProject.AssetSourceExtension.
      return $"{name}_{guid}.{AssetProject.AssetSourceExtension}";
    }

    public void SaveAsset(AssetProject project, string filePath)
    {
      // Delete existing file so that it is not flagged as update on distribution server
      if (fileSystemProvider.FileExists(filePath))
      {
        fileRecycler.MoveFileToRecycleBin(filePath);
      }

      // This runs after any old file has been moved away, so the serializer writes into a newly
      // created file.
      using (var stream = fileSystemProvider.OpenFileOrCreateNew(filePath))
      {
        AssetProjectSerializer.Serialize(project, stream);
      }
    }

    private ThumbnailConfiguration GetThumbnailConfig()
    {
      var cameraParameters = debugViewportController.GetCamera();
      return new ThumbnailConfiguration 
      { 
        CameraPosition = cameraParameters.Position, 
        CameraOrientation = cameraParameters.Orientation
      };
    }

    public void GenerateAsset(AssetProject assetProject, string outputDirectory)
    {
      // Meta info must be attached beforehand with AssetMetaInfoProvider.SetAssetMetaInfo; without
      // it, a message-less ArgumentException is thrown.
      if (!AssetMetaInfoProvider.TryGetAssetMetaInfo(assetProject, out AssetMetaInfo info))
      {
        throw new System.ArgumentException();
      }

      var guid = assetProject.ProjectInfo.Id;
      // Cleanup runs before the new root folder exists, because that folder's name also contains
      // the Id and would be deleted if cleanup ran afterwards.
      CleanupOldFilesForGuid(outputDirectory, guid);

      var rootFolderPath = System.IO.Path.Combine(outputDirectory, $"{assetProject.ProjectInfo.WorkingTitle}_{guid}");

      fileSystemProvider.CreateDirectory(rootFolderPath);

      // Despite the .zip suffix, this path becomes a directory: SaveOutputData creates it and
      // unpacks the output data into it.
      var outputDataFilePath = System.IO.Path.Combine(rootFolderPath, $"{guid}.zip");
      SaveOutputData(outputDataFilePath, assetProject.OutputData);

      var xmlFilePath = System.IO.Path.Combine(rootFolderPath, $"{guid}.xml");
      CreateAndSaveAssetDefinitionFile(xmlFilePath, assetProject, info.Title, info.Description);
    }

    private void CreateAndSaveAssetDefinitionFile(
      string fileName,
      AssetProject project,
      string assetTitle,
      string assetDescription)
    {
      var assetDefinition = AssetDefinitionCreator.CreateFromProject(project, assetTitle, assetDescription);

      using (var stream = fileSystemProvider.OpenFileOrCreateNew(fileName))
      {
        AssetDefinitionSerializer.Serialize(assetDefinition, stream);
      }
    }

    private void SaveOutputData(string fullOutputDataFilePath, AssetOutputData assetOutputData)
    {
      fileSystemProvider.CreateDirectory(fullOutputDataFilePath);
      using (var stream = assetOutputData.GetStream())
      {
        zipArchiveExtractor.ExtractToDirectory(stream, fullOutputDataFilePath);
      }
    }

    private void CleanupOldFilesForGuid(string outputDirectory, Guid guid)
    {
      // Any path containing the Id's default lowercase hyphenated text matches, so a folder named
      // after an older WorkingTitle, such as "OldName_<id>", is removed too.
      var directories = fileSystemProvider.GetDirectories(outputDirectory);

      foreach (var directory in directories)
      {
        if (directory.Contains(guid.ToString()))
        {
          fileSystemProvider.DirectoryDelete(directory, true);
        }
      }
    }
  }
}
