/*
 * Reply to an icon upload: the icon's Guid and the URL to upload to.
 */
using System;

using Eltador.WebServices.Options;

namespace Eltador.AssetDeployment.Dtos.Icons;

public class UploadIconResponse: IGuid
{
  public Guid Guid { get; set; }

  public string? IconUploadUrl { get; set; }
}
