/*
 * Result of a format version check; Successful is a public field, not a property.
 */
using System;

namespace Eltador.AssetDeployment.Dtos.Legacy;

[Serializable]
public class AssetFormatVersionValidationResponse
{
  public bool Successful;
}
