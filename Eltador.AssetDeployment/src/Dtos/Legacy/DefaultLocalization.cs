#nullable enable
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// Uses properties, while the class below uses public fields; Newtonsoft serializes both.
/// </summary>
public class DefaultAssetLocalizationDto
{
  /// <summary>
  ///   ID
  /// </summary>
  public Guid Id { get; set; }

  /// <summary>
  ///   Projects title
  /// </summary>
  public string? Name { get; set; }

  public string? Description { get; set; }
}

/// <summary>
/// Public fields: Id defaults to Guid.Empty when not set.
/// </summary>
public class DefaultLocalizationDto
{
  /// <summary>
  ///   ID
  /// </summary>
  public Guid Id;

  /// <summary>
  ///   Projects title
  /// </summary>
  public string? Name;
}
