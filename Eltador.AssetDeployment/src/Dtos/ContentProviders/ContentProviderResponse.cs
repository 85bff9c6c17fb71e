using System;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.ContentProviders;

/// <summary>
/// IconGuid is null when the provider has no icon; BannerUrl is null when it has no banner.
/// </summary>
public class ContentProviderResponse: IGuid
{
  public Guid Guid { get; set; }

  public string? Name { get; set; }

  public Guid? IconGuid { get; set; }

  public string? BannerUrl { get; set; }
}
