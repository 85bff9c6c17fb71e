/*
 * Moves a material's texture files between disk and in-memory byte arrays. GetMaterialTextures
 * reads each distinct file the material references into a dictionary keyed by the path as stored.
 * WriteMaterialTexturesToTempFiles recreates a target folder and writes each entry into it. It
 * then points the material's matching texture references at the newly written files and queues the
 * folder for later deletion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Eltador.AssetEditing.Common.FileSystem;
using Eltador.ExchangeableMaterials;
using Eltador.Logging;

namespace Eltador.AssetEditing.Common.Gui.Materials
{
  public class ExchangeableMaterialTextureFilesHelper
  {
    private readonly IFileSystemProvider _fileSystemProvider;
    private readonly ITempDirectoryDeletionQueue _deletionQueue;
    private readonly ILogger _logger;

    public ExchangeableMaterialTextureFilesHelper(IFileSystemProvider fileSystemProvider,
      ITempDirectoryDeletionQueue deletionQueue, ILogger logger)
    {
      _fileSystemProvider = fileSystemProvider;
      _deletionQueue = deletionQueue;
      _logger = logger;
    }

    public void WriteMaterialTexturesToTempFiles(string texturesDirectory, ExchangeableMaterial material,
      Dictionary<string, byte[]> textures)
    {
      // Any existing folder is deleted recursively first, so files from an earlier write do not
      // remain.
      if (_fileSystemProvider.DirectoryExists(texturesDirectory))
        _fileSystemProvider.DeleteDirectory(texturesDirectory, true);
      
      _fileSystemProvider.CreateDirectory(texturesDirectory);
      bool texturesDirectoryCreated = _deletionQueue.QueueRemoveTempDirectory(texturesDirectory);

      foreach (var texture in textures)
      {
        string textureAbsolutePath = WriteTextureToTempFile(texturesDirectory, texture.Key, texture.Value);
        SetAbsoluteTexturePaths(material, texture.Key, textureAbsolutePath);
      }
    }

    private string WriteTextureToTempFile(string texturesDirectory, string textureName, byte[] textureDatat)
    {
      // The dictionary key becomes the file name inside the folder. A key of "d.png" with folder T
      // gives T\d.png.
      string texturePath = Path.Combine(texturesDirectory, textureName);
      using (var textureDataStream = new MemoryStream(textureDatat))
      using (var writeStream = _fileSystemProvider.OpenFileWriteStream(texturePath))
        textureDataStream.CopyTo(writeStream);

      return texturePath;
    }

    private void SetAbsoluteTexturePaths(ExchangeableMaterial material, string textureFileName, string texturePath)
    {
      // Only references whose File equals the key exactly are rewritten, and null textures are
      // skipped. Slots that share one file are all redirected.
      void SetAbsoluteTexturePath(ExchangeableMaterialTexture texture)
      {
        if (texture?.File == textureFileName)
          texture.File = texturePath;
      }

      SetAbsoluteTexturePath(material.DiffuseTexture);
      SetAbsoluteTexturePath(material.MaskTexture);
      SetAbsoluteTexturePath(material.BumpTexture);
      SetAbsoluteTexturePath(material.RoughnessTexture);
    }

    public Dictionary<string, byte[]> GetMaterialTextures(ExchangeableMaterial exchangeableMaterial)
    {
      var textures = new Dictionary<string, byte[]>();

      foreach (string textureFile in CollectTexturesFiles(exchangeableMaterial))
      {
        try
        {
          // Missing files are skipped without a log entry, and read failures are logged and
          // skipped, so the result can hold fewer entries than the material references.
          if (!_fileSystemProvider.FileExists(textureFile))
            continue;

          byte[] textureData = _fileSystemProvider.ReadAllBytes(textureFile);

          textures.Add(textureFile, textureData);
        }
        catch (Exception ex)
        {
          _logger.Error(ex);
        }
      }

      return textures;
    }

    private ICollection<string> CollectTexturesFiles(ExchangeableMaterial exchangeableMaterial)
    {
      var collectedFiles = new List<string>();

      void CollectFile(ExchangeableMaterialTexture exchangeableMaterialTexture)
      {
        if (!String.IsNullOrEmpty(exchangeableMaterialTexture?.File))
          collectedFiles.Add(exchangeableMaterialTexture.File);
      }

      CollectFile(exchangeableMaterial.DiffuseTexture);
      CollectFile(exchangeableMaterial.MaskTexture);
      CollectFile(exchangeableMaterial.BumpTexture);
      CollectFile(exchangeableMaterial.RoughnessTexture);

      // Distinct keeps a file shared by several slots from being read twice and from making
      // Dictionary.Add throw on a duplicate key. Null or empty names were already left out.
      return collectedFiles.Distinct().ToList();
    }
  }
}
