/*
 * An access group as returned by the service: Guid, name and access code.
 */
#nullable enable
using System;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.AccessGroups;

public class AccessGroupResponse: IGuid
{
  public Guid Guid { get; set; }

  public string? Name { get; set; }

  public string? AccessCode { get; set; }
}
