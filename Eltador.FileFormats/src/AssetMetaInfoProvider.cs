/*
 * Reads and writes an asset project's meta info as JSON kept in the project's Attachments
 * dictionary under the key MetaInfo.json. Reading returns false and the default value when no such
 * attachment exists. Writing serializes into memory, then either replaces the existing
 * attachment's data or adds a new attachment under that key.
 */
using System.IO;
using Newtonsoft.Json;

namespace Eltador.FileFormats;

public static class AssetMetaInfoProvider
{
    public const string MetaInfoFileName = "MetaInfo.json";

    private static readonly JsonSerializer JsonSerializer = new();

    public static bool TryGetAssetMetaInfo(AssetProject assetProject, out AssetMetaInfo assetMetaInfo)
    {
        assetMetaInfo = default;
        if (assetProject.Attachments.TryGetValue(MetaInfoFileName, out var metaInfoAttachment))
        {
            using var sr = new StreamReader(metaInfoAttachment.GetStream());
            using var reader = new JsonTextReader(sr);
            assetMetaInfo = JsonSerializer.Deserialize<AssetMetaInfo>(reader);
            return true;
        }
        return false;
    }

    public static void SetAssetMetaInfo(AssetProject assetProject, AssetMetaInfo metaInfo)
    {
        using var ms = new MemoryStream();
        using var sw = new StreamWriter(ms);
        using var writer = new JsonTextWriter(sw);
        JsonSerializer.Serialize(writer, metaInfo);
        // StreamWriter holds written text in its buffer, so flushing and rewinding to position 0
        // lets SetData read the complete JSON from its start.
        sw.Flush();
        ms.Position = 0;
        if (assetProject.Attachments.TryGetValue(MetaInfoFileName, out var metaInfoAttachment))
        {
            metaInfoAttachment.SetData(ms);
        }
        else
        {
            var attachment = new AssetAttachment(MetaInfoFileName);
            attachment.SetData(ms);
            assetProject.Attachments.Add(MetaInfoFileName, attachment);
        }
    }
}
