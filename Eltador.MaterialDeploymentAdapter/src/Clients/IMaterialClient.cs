/*
 * Declares asynchronous operations for material metadata, material packages and file downloads,
 * each returning a Task and taking an optional cancellation token. Metadata lookups take a
 * CultureInfo for the language, while package lookups take only material GUIDs.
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
    public interface IMaterialClient
    {
        Task<MaterialQueryMetaData> QueryMetadataAsync(QueryRequest request, CancellationToken cancellationToken = default);
        /// <summary>
        /// Returns a collection, so one access code can yield several material metadata entries.
        /// </summary>
        Task<ICollection<MaterialMetaDataResponse>> GetByAccessCodeAsync(string accessCode, CultureInfo language, CancellationToken cancellationToken = default);
        Task<MaterialMetaDataResponse> GetMetaAsync(Guid materialGuid, CultureInfo language, CancellationToken cancellationToken = default);
        /// <summary>
        /// Batch form of the lookup above; the request object replaces the single GUID and
        /// language.
        /// </summary>
        Task<ICollection<MaterialMetaDataResponse>> GetMetaAsync(GetMetaDataRequest request, CancellationToken cancellationToken = default);
        Task<MaterialPackageResponse> GetMaterialPackageAsync(Guid materialGuid, CancellationToken cancellationToken = default);
        Task<ICollection<MaterialPackageResponse>> GetMaterialPackageAsync(ICollection<Guid> materialGuids, CancellationToken cancellationToken = default);
        /// <summary>
        /// The byte-array form returns the whole file content at once, while the stream form below
        /// returns a Stream.
        /// </summary>
        Task<byte[]> DownloadFileAsByteArrayAsync(Uri downloadUri, CancellationToken cancellationToken = default);
        Task<Stream> DownloadFileAsStreamAsync(Uri downloadUri, CancellationToken cancellationToken = default);
    }
}
