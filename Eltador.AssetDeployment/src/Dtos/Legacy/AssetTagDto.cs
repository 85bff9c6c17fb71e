using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// Legacy tag with a single, unlocalized name.
/// </summary>
[Serializable]
public class AssetTagDto
{
  /// <summary>
  ///     The unique ID of the tag.
  /// </summary>
  public Guid Identifier { get; set; }

  /// <summary>
  ///     The name.
  /// </summary>
  public string? Name { get; set; }
}
