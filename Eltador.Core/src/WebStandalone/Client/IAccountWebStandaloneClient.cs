using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebStandalone.Dto;

namespace Eltador.WebStandalone.Client
{
    /// <summary>
    /// Web standalone packages in the signed-in user's account.
    /// </summary>
    public interface IAccountWebStandaloneClient
    {
        /// <summary>
        /// Reserves a package id and the address its bytes are put to.
        /// </summary>
        Task<UploadPackageTarget> RequestUploadAsync();

        Task UploadAsync(string uploadUrl, byte[] content, IProgress<ByteCountProgress> progress, CancellationToken cancellationToken);

        Task<PackageDetails> FinishUploadAsync(Guid packageId, AccountUploadPackageData data, CancellationToken cancellationToken);

        Task<ICollection<PackageDetails>> GetAllAsync();

        /// <summary>
        /// Null when the account holds no package with that id.
        /// </summary>
        Task<PackageDetails> GetAsync(Guid packageId);

        Task DeleteAsync(Guid packageId);

        Task<PackageDetails> ReplaceUploadAsync(ReplaceAccountPackageRequest request, CancellationToken cancellationToken);

        /// <summary>
        /// Moves a package uploaded under a licence into the signed-in user's account.
        /// </summary>
        Task<PackageDetails> MigrateAsync(MigrationRequest request, CancellationToken cancellationToken);
    }
}
