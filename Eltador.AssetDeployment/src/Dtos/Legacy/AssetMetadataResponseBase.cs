using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetMetadataResponseBase
{
  /// <summary>
  ///     The current revision.
  /// </summary>
  public int Revision { get; set; }

  /// <summary>
  ///     The (projects) working title of the asset.
  /// </summary>
  public string? Name { get; set; }

  /// <summary>
  ///     The description/comment of the asset, can be empty.
  /// </summary>
  public string? Description { get; set; }

  /// <summary>
  ///     The unique ID of the assigned category.
  /// </summary>
  public Guid Category { get; set; }

  /// <summary>
  ///     A collection of unique tag IDs.
  /// </summary>
  public IList<Guid>? Tags { get; set; }

  /// <summary>
  ///     The unique ID of the content provider.
  /// </summary>
  public Guid ContentProvider { get; set; }

  /// <summary>
  ///     The geometry defining the asset outline in XZ plane of an Eltador project.
  /// </summary>
  public AssetGeometryDto? Outline { get; set; }

  /// <summary>
  /// Not marked nullable, unlike the other strings here, even though nothing in this class sets it.
  /// </summary>
  public string Language { get; set; }
}
