#nullable enable
using System;

using Eltador.Localization.Dto;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Categories;

/// <summary>
/// Name may be null. IconGuid and IconUrl are null when the category has no icon.
/// </summary>
public class CategoryResponse: IGuid
{
  public Guid Guid { get; set; }

  public LocalizedString? Name { get; set; }

  public Guid? IconGuid { get; set; }

  public string? IconUrl { get; set; }
}
