/*
 * Reply to an asset upload: the asset's Guid and one upload URL each for render data, thumbnail
 * and outline.
 */
#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Assets;

public class UploadAssetResponse
{
  public Guid Guid { get; set; }

  public string? RenderDataUploadUrl { get; set; }

  public string? ThumbnailUploadUrl { get; set; }

  public string? OutlineUploadUrl { get; set; }
}
