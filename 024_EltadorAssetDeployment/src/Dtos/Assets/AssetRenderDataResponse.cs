#nullable enable
using System;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Assets;

/// <summary>
/// Render data URL for a given asset revision.
/// </summary>
public class AssetRenderDataResponse : IGuid
{
  public Guid Guid { get; set; }

  public int Revision { get; set; }

  public string? RenderDataUrl { get; set; }
}
