#nullable enable
using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Assets;

/// <summary>
/// CategoryHits and TagHits map a Guid to its count. TotalCount can be larger than Values.Count.
/// </summary>
public class QueryAssetResponse
{
  public int TotalCount { get; set; }

  public IDictionary<Guid, int> CategoryHits { get; set; }

  public IDictionary<Guid, int> TagHits { get; set; }

  public ICollection<AssetResponse> Values { get; set; }
}
