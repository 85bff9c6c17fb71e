#nullable enable
using System;
using System.Collections.Generic;

using Eltador.WebServices;

namespace Eltador.AssetDeployment.Dtos.Assets;

/// <summary>
/// CategoryHits and TagHits map a Guid to its count. TotalCount can be larger than Values.Count;
/// PageSize and Page describe the page Values holds.
/// </summary>
public class QueryAssetResponse : PaginationResult<AssetResponse>
{
  public IDictionary<Guid, int> CategoryHits { get; set; }

  public IDictionary<Guid, int> TagHits { get; set; }
}
