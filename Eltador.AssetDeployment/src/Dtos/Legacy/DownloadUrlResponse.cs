/*
 * Maps an identifier Guid to a download URL string.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class DownloadUrlResponse
{
  public Guid Identifier { get; set; }

  public string Url { get; set; }
}
