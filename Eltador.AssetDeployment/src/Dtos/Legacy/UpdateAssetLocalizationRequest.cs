/*
 * Older localization update for an asset, and the reply with a success flag and optional messages.
 */
#nullable enable
using System.Collections.Generic;

namespace Eltador.AssetDeployment.Dtos.Legacy;

public class UpdateAssetLocalizationRequest
{
  /// <summary>
  /// Name and description targets are separate sequences, each nullable.
  /// </summary>
  public IEnumerable<LocalizationTargetDto>? NameLocalizations { get; set; }

  public IEnumerable<LocalizationTargetDto>? DescriptionLocalizations { get; set; }
}

public class UpdateAssetLocalizationResponse
{
  public bool Success { get; set; }

  public List<string>? Messages { get; set; }
}
