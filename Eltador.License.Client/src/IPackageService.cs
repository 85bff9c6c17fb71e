/*
 * Declares package operations: getting an upload target, uploading raw bytes to a URL with
 * progress reporting, and fetching package details by several keys. It also covers listing and
 * deleting packages and obtaining an upload URI for a project request.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.WebStandalone;

namespace LicenseClient
{
	public interface IPackageService
	{
		Task<UploadPackageTarget> GetUploadTarget();

		/// <summary>
		/// The URL comes before the data here, the reverse of IPanoramaClient.UploadPanorama.
		/// </summary>
		Task UploadPackage(string                                                 uploadUrl,
		                                       byte[]                                                 data,
		                                       IProgress<CopyProgress> progress,
		                                       System.Threading.CancellationToken                     cancellationToken = default);

		Task<PackageDetails> GetPackageDetailsFromSource(Guid             packageId,
		                                                      ProjectSettings settings,
		                                                      CancellationToken cancellationToken = default);

		Task<PackageDetails> GetPackageDetails(GuidMapping request,
		                                                       System.Threading.CancellationToken     cancellationToken = default);

		Task<PackageDetails> GetPackageDetailsById(Guid id);

		Task<ICollection<PackageDetails>> GetAllPackages();

		Task DeletePackage(Guid id);

		/// <summary>
		/// The cancellation token has no default, so every caller must pass one.
		/// </summary>
		Task<Uri> GetPackageUploadUri(ProjectRequest request,
		                                                                   System.Threading.CancellationToken     cancellationToken);
	}
}
