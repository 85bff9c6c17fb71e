#nullable enable
using System;
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// Id identifies the upload this request completes. Description may be null or empty. Thumbnail is
/// not nullable but has no initializer, so it stays null unless set. PlaceholderGeometry uses the
/// same XZ outline shape as AssetMetadataResponseBase.Outline.
/// </summary>
[Serializable]
public class AssetUploadCompletionRequest
{
  public Guid Id { get; set; }

  /// <summary>
  ///   The (projects) working title of the asset.
  /// </summary>
  public string? Name { get; set; }

  /// <summary>
  ///   The description/comment of the asset, can be empty.
  /// </summary>
  public string? Description { get; set; }

  /// <summary>
  ///   The unique ID of the assigned category.
  /// </summary>
  public Guid Category { get; set; }

  /// <summary>
  ///   A collection of unique tag IDs.
  /// </summary>
  public IEnumerable<Guid>? Tags { get; set; }

  /// <summary>
  ///   The unique ID of the content provider.
  /// </summary>
  public Guid ContentProvider { get; set; }

  /// <summary>
  ///   The geometry defining the asset outline in XZ plane of an Eltador project.
  /// </summary>
  public AssetGeometryDto? PlaceholderGeometry { get; set; }

  /// <summary>
  ///     A JPEG byte array containing the thumbnail data.
  /// </summary>
  public byte[] Thumbnail { get; set; }
}
