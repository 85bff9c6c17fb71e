/*
 * An icon keyed by Guid and given by URL instead of bytes.
 */
using System;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Icons;

public class LightweightIconResponse: IGuid
{
  public Guid Guid { get; set; }

  public string? IconUrl { get; set; }
}
