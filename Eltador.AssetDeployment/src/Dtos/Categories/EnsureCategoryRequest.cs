/*
 * Create-or-update body for a category. The icon is Optional<Guid?>, so a null inside the wrapper
 * is its own state.
 */
#nullable enable
using System;

using Eltador.Localization.Dto;
using Eltador.WebServices;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Categories;

public class EnsureCategoryRequest: IGuid
{
  public Guid Guid { get; set; }

  public LocalizedString? Name { get; set; }

  public Optional<Guid?> IconGuid { get; set; }
}
