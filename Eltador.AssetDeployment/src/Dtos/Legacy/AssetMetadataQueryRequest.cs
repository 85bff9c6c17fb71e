/*
 * Older-style paged asset query with free text, one category, tags, access codes and client
 * version.
 */
using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetMetadataQueryRequest
{
  public string? Query { get; set; }

  public Guid? Category { get; set; }

  public IEnumerable<Guid>? Tags { get; set; }

  public IEnumerable<string>? AccessCodes { get; set; }

  /// <summary>
  /// ClientVersion is a plain string here, not a typed version.
  /// </summary>
  public string? ClientVersion { get; set; }

  public int PageIndex { get; set; }

  public int PageSize { get; set; }
}
