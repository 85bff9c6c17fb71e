/*
 * Project details for an asset: its Guid, format version, working title and comment.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetProjectInformation
{
  public Guid AssetId { get; set; }

  public int ProjectFormatVersion { get; set; }

  public string? WorkingTitle { get; set; }

  public string? Comment { get; set; }
}
