using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// TotalHits counts all matches, not only the current page. The lists sum up the tags and
/// categories found in the results.
/// </summary>
[Serializable]
public class QueryMetaDataDto
{
  /// <summary>
  ///     The total amount of hits in the database.
  /// </summary>
  public int TotalHits { get; set; }

  /// <summary>
  ///     A summary about present tags in the results
  /// </summary>
  public IList<TagNameCountDto> TagHits { get; set; }

  /// <summary>
  ///     A summary about present categories in the results
  /// </summary>
  public IList<CategoryNameCountDto> CategoryHits { get; set; }
}
