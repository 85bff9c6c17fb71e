/*
 * Category update body that carries only an optional icon Guid.
 */
#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

public class CategoryPutRequest
{
  public Guid? IconGuid { get; set; }
}
