/*
 * Create-or-update body for a content provider. Both Name and IconGuid are Optional with nullable
 * contents.
 */
#nullable enable
using System;

using Eltador.WebServices;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.ContentProviders;

public class EnsureContentProviderRequest: IGuid
{
  public Guid Guid { get; set; }

  public Optional<string?> Name { get; set; }

  public Optional<Guid?> IconGuid { get; set; }
}
