using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

/// <summary>
/// Identifier together with Revision names one stored version of an asset.
/// </summary>
[Serializable]
public class AssetRevisionDto
{
  /// <summary>
  ///     The asset ID
  /// </summary>
  public Guid Identifier { get; set; }

  /// <summary>
  ///     The revision.
  /// </summary>
  public int Revision { get; set; }
}
