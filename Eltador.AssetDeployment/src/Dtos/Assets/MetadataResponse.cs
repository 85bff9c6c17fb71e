/*
 * An asset's metadata as returned by the service. Its references are Guids, its texts are
 * localized, and its thumbnail and outline are given as URLs.
 */
#nullable enable
using System;
using System.Collections.Generic;

using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Localization.Dto;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Assets;

public class MetadataResponse: IGuid
{
  public Guid Guid { get; set; }

  public Guid CategoryGuid { get; set; }

  public Guid? ContentProviderGuid { get; set; }

  public ICollection<Guid> TagGuids { get; set; }

  public ICollection<Guid> AccessGroupGuids { get; set; }

  public LocalizedString? Name { get; set; }

  public LocalizedString? Description { get; set; }

  public AssetState State { get; set; }

  /// <summary>
  /// Revision is an int, so its default is 0 when nothing sets it.
  /// </summary>
  public int Revision { get; set; }

  /// <summary>
  /// A System.Version. The shared settings' VersionConverter reads it from a JSON string such as
  /// "1.2.3".
  /// </summary>
  public Version ReleasedEltadorVersion { get; set; }

  /// <summary>
  /// ThumbnailUrl and OutlineUrl are nullable, since an asset may have neither.
  /// </summary>
  public string? ThumbnailUrl { get; set; }

  public string? OutlineUrl { get; set; }
}
