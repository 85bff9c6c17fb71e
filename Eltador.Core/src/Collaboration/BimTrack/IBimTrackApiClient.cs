using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.BimTrack.Integration.DTOs;

namespace Eltador.BimTrack.Integration
{
    /// <summary>
    /// Client of the BIM Track web API, on behalf of the signed-in user.
    /// </summary>
    public interface IBimTrackApiClient
    {
        /// <summary>
        /// The hubs the user belongs to.
        /// </summary>
        Task<IReadOnlyList<BimTrackHub>> GetHubsAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// The projects of a hub that the user can see.
        /// </summary>
        Task<IReadOnlyList<BimTrackProject>> GetProjectsAsync(int hubId, CancellationToken cancellationToken = default);
    }
}
