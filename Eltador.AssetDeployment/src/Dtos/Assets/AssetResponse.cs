using System.Collections.Generic;

using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.AssetDeployment.Dtos.Variants;

namespace Eltador.AssetDeployment.Dtos.Assets;

/// <summary>
/// Adds inline thumbnail bytes, outline geometry and the asset's variants to the metadata fields.
/// </summary>
public class AssetResponse: MetadataResponse
{
  public byte[] Thumbnail { get; set; }

  public AssetGeometryDto Outline { get; set; }

  public ICollection<VariantResponse> Variants { get; set; }
}
