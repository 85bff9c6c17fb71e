#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// One category facet from a query. IconGuid is null when the category has no icon. Count applies
/// to the current result set.
/// </summary>
[Serializable]
public class CategoryNameCountDto
{
  /// <summary>
  ///     The unique ID of the category.
  /// </summary>
  public Guid Identifier { get; set; }

  public Guid? IconGuid { get; set; }

  /// <summary>
  ///     The name.
  /// </summary>
  public string? Name { get; set; }

  /// <summary>
  ///     The count of all assets belonging to that category.
  /// </summary>
  public int Count { get; set; }
}
