/*
 * Shared asset metadata with a thumbnail URL in place of thumbnail bytes.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class LightweightAssetMetadataResponse : AssetMetadataResponseBase
{
  public string ThumbnailDownloadUrl { get; set; }
}
