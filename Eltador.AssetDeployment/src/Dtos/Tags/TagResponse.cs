/*
 * A tag as returned by the service: its Guid and localized name.
 */
using System;

using Eltador.Localization.Dto;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Tags;

public class TagResponse: IGuid
{
  public Guid Guid { get; set; }

  public LocalizedString Name { get; set; }
}
