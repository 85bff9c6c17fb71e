/*
 * Category with Guid identifier, name and optional icon Guid.
 */
#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetCategoryDto
{
  public Guid Identifier { get; set; }

  public string? Name { get; set; }

  public Guid? IconGuid { get; set; }
}
