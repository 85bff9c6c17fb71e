/*
 * Declares asynchronous package calls. They cover fetching an upload target, uploading bytes to a
 * URL with progress reporting and cancellation, creating a package with name, description and
 * state, listing ids by state, reading details, getting a download URI and changing a package's
 * state.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Eltador.WebStandalone;

namespace LicenseClient
{
    public interface IPackageService2
    {
        Task<Eltador.WebStandalone.UploadPackageTarget> GetUploadTarget();
        Task UploadPackage(string uploadUrl, byte[] data, System.IProgress<CopyProgress> progress, System.Threading.CancellationToken cancellationToken);
        Task CreatePackage(System.Guid packageId, string name, string description, PackageState state, System.Threading.CancellationToken cancellationToken);
        Task<ICollection<Guid>> ListPackageIds(PackageState state);
        Task<Eltador.WebStandalone.PackageDetails> GetPackageDetails(System.Guid packageId);
        /// <summary>
        /// Batch form of GetPackageDetails: it takes any enumerable of ids and returns a collection
        /// of details.
        /// </summary>
        Task<ICollection<Eltador.WebStandalone.PackageDetails>> GetPackagesDetails(IEnumerable<Guid> packageIds);
        Task<System.Uri> GetPackageDownloadUri(System.Guid packageId);
        Task SetPackageState(System.Guid packageId, PackageState state);
    }
}
