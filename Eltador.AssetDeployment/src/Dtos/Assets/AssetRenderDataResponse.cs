#nullable enable
using System;
using System.Collections.Generic;

using Eltador.AssetDeployment.Dtos.Variants;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Assets;

/// <summary>
/// Render data URL for a given asset revision, with the variants that package holds.
/// </summary>
public class AssetRenderDataResponse : IGuid
{
  public Guid Guid { get; set; }

  public int Revision { get; set; }

  public string? RenderDataUrl { get; set; }

  public ICollection<RenderVariantResponse> Variants { get; set; }
}
