/*
 * Result of an access-code lookup; IsValid is its only field.
 */
namespace Eltador.AssetDeployment.Dtos.AccessGroups;

public class AccessCodeStateResponse
{
  public bool IsValid { get; set; }
}
