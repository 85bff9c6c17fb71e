/*
 * Maps an identifier Guid to the URI to upload to.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class UploadUrlResponse
{
  public Guid Identifier { get; set; }

  public string TargetUri { get; set; }
}
