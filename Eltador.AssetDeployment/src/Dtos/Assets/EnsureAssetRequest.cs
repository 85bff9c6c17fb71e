/*
 * Asset create-or-update request that adds render data, thumbnail and outline to the metadata
 * fields.
 */
#nullable enable
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.WebServices.Options;

using Newtonsoft.Json;

namespace Eltador.AssetDeployment.Dtos.Assets;

public class EnsureAssetRequest: EnsureMetadataRequest
{
  /// <summary>
  /// JsonIgnore keeps these three members out of the JSON body.
  /// </summary>
  [JsonIgnore]
  public byte[]? RenderData { get; set; }

  [JsonIgnore]
  public byte[]? Thumbnail { get; set; }

  [JsonIgnore]
  public AssetGeometryDto? Outline { get; set; }
}
