#nullable enable
using System;
using System.Collections.Generic;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Variants;

/// <summary>
/// A variant as it stands in a render-data package.
/// </summary>
public class RenderVariantResponse: IGuid
{
  public Guid Guid { get; set; }

  public IDictionary<string, string>? Attributes { get; set; }

  public int Order { get; set; }
}
