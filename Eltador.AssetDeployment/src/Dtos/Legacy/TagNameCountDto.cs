#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// One tag facet from a query. Count covers the results of the current query only.
/// </summary>
[Serializable]
public class TagNameCountDto
{
  /// <summary>
  ///     The unique ID of the tag.
  /// </summary>
  public Guid Identifier { get; set; }

  /// <summary>
  ///     The name.
  /// </summary>
  public string? Name { get; set; }

  /// <summary>
  ///     The count of all assets belonging to that tag.
  /// </summary>
  public int Count { get; set; }
}
