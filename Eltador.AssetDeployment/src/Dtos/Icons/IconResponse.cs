/*
 * An icon keyed by Guid, with its bytes inline.
 */
using System;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Icons;

public class IconResponse : IGuid
{
  public Guid Guid { get; set; }

  public byte[]? Icon { get; set; }
}
