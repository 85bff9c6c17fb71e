/*
 * Create-or-update body for an access group. Name and AccessCode are Optional<string?>, so the
 * wrapper and a null inside it are separate states.
 */
#nullable enable
using System;

using Eltador.WebServices;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.AccessGroups;

public class EnsureAccessGroupRequest: IGuid
{
  public Guid Guid { get; set; }

  public Optional<string?> Name { get; set; }

  public Optional<string?> AccessCode { get; set; }
}
