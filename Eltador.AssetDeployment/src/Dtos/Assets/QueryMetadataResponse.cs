/*
 * One page of metadata results plus TotalCount across all pages.
 */
#nullable enable
using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Assets;

public class QueryMetadataResponse
{
  public int PageIndex { get; set; }

  public int PageSize { get; set; }

  public int TotalCount { get; set; }

  /// <summary>
  /// Both hit maps are nullable; each maps a category or tag Guid to a count.
  /// </summary>
  public IDictionary<Guid, int>? CategoryHits { get; set; }

  public IDictionary<Guid, int>? TagHits { get; set; }

  public ICollection<MetadataResponse> Values { get; set; }
}
