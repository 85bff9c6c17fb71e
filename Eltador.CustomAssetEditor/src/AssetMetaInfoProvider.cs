using System.IO;

using Eltador.AssetEditing;

using Newtonsoft.Json;

namespace Eltador.CustomAssetEditor
{
  /// <summary>
  /// This class has static methods in order to setup and retrieve the asset's meta information stored as an asset's attachment.
  /// </summary>
  public static class AssetMetaInfoProvider
  {
    /// <summary>
    /// The attachment key under which meta information is stored; reading and writing must use the
    /// same name.
    /// </summary>
    private const string attachmentName = "MetaInfo.json";
    private static readonly JsonSerializer jsonSerializer = new JsonSerializer();

    /// <summary>
    /// Try to load meta information from the provided asset project.
    /// </summary>
    public static bool TryGetAssetMetaInfo(AssetProject assetProject, out AssetMetaInfo assetMetaInfo)
    {
      assetMetaInfo = default;

      // Returns false without touching the stream when no attachment exists, leaving the output at
      // its default (null title and description).
      if (assetProject.Attachments.TryGetValue(attachmentName, out AssetAttachment description))
      {
        using (var reader = new StreamReader(description.GetStream()))
        using (var metaReader = new JsonTextReader(reader))
        {
          // A malformed attachment throws here rather than returning false.
          assetMetaInfo = jsonSerializer.Deserialize<AssetMetaInfo>(metaReader);
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Add meta information to the provided asset project.
    /// </summary>
    public static void SetAssetMetaInfo(AssetProject assetProject, AssetMetaInfo metaInfo)
    {
      using (var memoryStream = new MemoryStream())
      using (var streamWriter = new StreamWriter(memoryStream))
      using (var metaWriter = new JsonTextWriter(streamWriter))
      {
        jsonSerializer.Serialize(metaWriter, metaInfo);
        // The writer buffers text, so it must be flushed and the stream rewound before the data is
        // handed on, or the attachment would get empty or partial content.
        streamWriter.Flush();
        memoryStream.Position = 0;

        // An existing attachment is overwritten in place, so a project never holds two meta
        // entries.
        if (assetProject.Attachments.TryGetValue(attachmentName, out AssetAttachment attachment))
        {
          attachment.SetData(memoryStream);
        }
        else
        {
          var newAttachment = new AssetAttachment(attachmentName);
          newAttachment.SetData(memoryStream);
          assetProject.Attachments.Add(attachmentName, newAttachment);
        }
      }
    }
  }
}
