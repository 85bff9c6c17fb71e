/*
 * Declares a second client contract for querying materials, reading their metadata and fetching
 * packages. It takes plain parameters with a CultureInfo rather than request objects, and returns
 * packages as Streams.
 */
using Eltador.MaterialDeployment.Adapter.DTOs;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.MaterialDeployment.Adapter.Clients
{
    public interface IMaterialDeploymentClient
    {
        /// <summary>
        /// Every filter other than the culture defaults to null, so callers pass only the ones they
        /// need.
        /// </summary>
        Task<MaterialQueryMetaData> QueryAsync(CultureInfo isoCode, string text = null, Guid? category = null,
            string clientVersion = null, ICollection<string> accessCodes = null,
            CancellationToken cancellationToken = default);

        Task<MaterialMetaData> GetMetaAsync(Guid materialGuid, CultureInfo isoCode, CancellationToken cancellationToken = default);
        /// <summary>
        /// Batch overloads here take and return IEnumerable, whereas IMaterialClient's batch
        /// methods use ICollection.
        /// </summary>
        Task<IEnumerable<MaterialMetaData>> GetMetaAsync(IEnumerable<Guid> materialGuids, CultureInfo isoCode, CancellationToken cancellationToken = default);
        Task<Stream> GetMaterialPackageAsync(Guid materialGuid, CancellationToken cancellationToken = default);
        Task<IEnumerable<Stream>> GetMaterialPackageAsync(IEnumerable<Guid> materialGuids, CancellationToken cancellationToken = default);
    }
}
