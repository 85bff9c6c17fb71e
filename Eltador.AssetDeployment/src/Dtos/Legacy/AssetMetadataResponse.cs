using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// Carries the thumbnail bytes inline; the lightweight variant sends a URL instead.
/// </summary>
[Serializable]
public class AssetMetadataResponse : AssetMetadataResponseBase
{
  /// <summary>
  /// 	A JPEG byte array containing the thumbnail data.
  /// </summary>
  public byte[] Thumbnail { get; set; }
}
