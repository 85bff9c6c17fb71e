#nullable enable
using System;
using System.Collections.Generic;

using Eltador.Localization.Dto;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Variants;

/// <summary>
/// One variant of an asset. TagGuids may be null when the variant carries no tags; Order sorts the
/// variants within their asset.
/// </summary>
public class VariantResponse: IGuid
{
  public Guid Guid { get; set; }

  public Guid AssetGuid { get; set; }

  public LocalizedString? Name { get; set; }

  public ICollection<Guid>? TagGuids { get; set; }

  public IDictionary<string, string>? Attributes { get; set; }

  public int Order { get; set; }

  public string? ThumbnailUrl { get; set; }
}
