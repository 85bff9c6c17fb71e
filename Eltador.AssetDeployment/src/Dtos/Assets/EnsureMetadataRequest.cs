/*
 * Create-or-update body for an asset's metadata: category, content provider, tags, access groups,
 * localized texts, state and released version.
 */
#nullable enable
using System;
using System.Collections.Generic;

using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Localization.Dto;
using Eltador.WebServices;
using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Assets;

public class EnsureMetadataRequest : IGuid
{
  public Guid Guid { get; set; }

  /// <summary>
  /// CategoryGuid is Optional&lt;Guid&gt;, while ContentProviderGuid is Optional&lt;Guid?&gt;. Only
  /// the content provider can carry a null inside its wrapper.
  /// </summary>
  public Optional<Guid> CategoryGuid { get; set; }

  public Optional<Guid?> ContentProviderGuid { get; set; }

  /// <summary>
  /// The tag and access-group collections are plain nullable references, not Optional.
  /// </summary>
  public ICollection<Guid>? TagGuids { get; set; }

  public ICollection<Guid>? AccessGroupGuids { get; set; }

  public LocalizedString? Name { get; set; }

  public LocalizedString? Description { get; set; }

  public Optional<AssetState> State { get; set; }

  public Optional<Version> ReleasedEltadorVersion { get; set; }
}
