using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client
{
    /// <summary>
    /// Web standalone packages uploaded without an account, owned by a license and user id.
    /// </summary>
    public interface IOnlineWebStandaloneClient
    {
        /// <summary>
        /// Reserves a package id and the address its bytes are put to.
        /// </summary>
        Task<UploadPackageTarget> RequestUploadAsync();

        Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Associates the uploaded package with its owner.
        /// </summary>
        Task FinishUploadAsync(Guid packageId, string eltadorVersion, string projectName, UserIdentity owner, CancellationToken cancellationToken);

        /// <summary>
        /// The address the package is viewed at.
        /// </summary>
        Task<Uri> LocatePackageAsync(Guid packageId);

        Task<ICollection<Guid>> GetUploadIdsAsync(UserIdentity owner);

        Task<ICollection<PackageDetails>> GetDetailsManyAsync(IEnumerable<Guid> packageIds);

        /// <summary>
        /// Null when no package has that id.
        /// </summary>
        Task<PackageDetails> GetDetailsAsync(Guid packageId);

        Task DeleteAsync(Guid packageId, UserIdentity owner);
    }
}
