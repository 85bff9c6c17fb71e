using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.AccessGroups;

namespace Eltador.AssetDeployment.Clients;

/// <summary>
/// Represents a client for administrating access codes.
/// </summary>
public interface IAccessCodeClient
{
    /// <summary>
    /// Returns the state of the access code.
    /// </summary>
    /// <param name="accessCode">The access code.</param>
    /// <param name="cancellationToken">An instance of a <see cref="CancellationToken"/> to allow cancellation of the operation.</param>
    /// <returns>A <see cref="Task"/> that represents the asynchronous operation.</returns>
    Task<AccessCodeStateResponse> GetStateAsync(string accessCode, CancellationToken cancellationToken = default);
}
