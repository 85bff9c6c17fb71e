#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// One localized value. Language is a plain string, not a CultureInfo.
/// </summary>
public class LocalizationTargetDto
{
  /// <summary>
  ///   DB-Id of the localization target
  /// </summary>
  public Guid DbId { get; set; }

  /// <summary>
  ///   Localized string value of the target
  /// </summary>
  public string? Value { get; set; }

  /// <summary>
  ///   Target language
  /// </summary>
  public string? Language { get; set; }
}
