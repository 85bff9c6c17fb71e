/*
 * Access-code lookup reply; IsValid reports whether the code is accepted.
 */
namespace Eltador.MaterialDeployment.Adapter.DTOs;

public class AccessCodeStateResponse
{
    public bool IsValid { get; set; }
}
