using Eltador.AssetDeployment.Dtos.Legacy;

namespace Eltador.AssetDeployment.Dtos.Assets;

/// <summary>
/// Adds inline thumbnail bytes and outline geometry to the metadata fields.
/// </summary>
public class AssetResponse: MetadataResponse
{
  public byte[] Thumbnail { get; set; }

  public AssetGeometryDto Outline { get; set; }
}
