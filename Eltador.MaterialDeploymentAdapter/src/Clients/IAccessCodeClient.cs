/*
 * Contract for checking an access code's validity, so callers can substitute implementations.
 */
using Eltador.MaterialDeployment.Adapter.DTOs;
using Eltador.WebServices;

namespace Eltador.MaterialDeployment.Adapter.Clients;

public interface IAccessCodeClient
{
   Task<AccessCodeStateResponse> GetStateAsync(string accessCode, CancellationToken cancellationToken = default);
}
