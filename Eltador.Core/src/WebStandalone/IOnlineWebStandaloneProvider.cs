using Eltador.WebStandalone.Dto;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.WebStandalone
{
    /// <summary>
    /// An online web standalone provider that synchronizes web standalone resources
    /// between the app and a remote service.
    /// </summary>
    public interface IOnlineWebStandaloneProvider
    {
        event EventHandler<PackageUploadedEventArgs> PackageUploaded;

        /// <summary>
        /// Progress is reported as byte counts; the upload can be cancelled through the token.
        /// </summary>
        Task<UploadResult> UploadAsync(UploadPackageData data, IProgress<Eltador.ByteCountProgress> progress, CancellationToken cancellationToken);

        Task<ICollection<UserIdentifiedPackageDetails>> GetAllAsync();

        /// <summary>
        /// Returns null when no package has that id.
        /// </summary>
        Task<PackageDetails?> GetAsync(Guid packageId);

        /// <summary>
        /// The user identity is needed in addition to the package id.
        /// </summary>
        Task DeleteAsync(Guid packageId, UserIdentity userIdentity);
    }
}
