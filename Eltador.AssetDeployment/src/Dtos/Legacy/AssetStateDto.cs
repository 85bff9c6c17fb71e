/*
 * Pairs an asset Guid with its AssetState.
 */
#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

public class AssetStateDto
{
  public Guid AssetId { get; set; }

  public AssetState State { get; set; }
}
