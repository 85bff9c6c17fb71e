/*
 * Create-or-update request for an icon.
 */
#nullable enable
using System;

using Eltador.WebServices.Options;

using Newtonsoft.Json;

namespace Eltador.AssetDeployment.Dtos.Icons;

public class EnsureIconRequest : IGuid
{
  public Guid Guid { get; set; }

  /// <summary>
  /// JsonIgnore keeps the bytes out of the JSON body; only Guid is serialized.
  /// </summary>
  [JsonIgnore]
  public byte[]? Icon { get; set; }
}
