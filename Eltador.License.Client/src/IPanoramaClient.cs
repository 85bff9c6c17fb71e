/*
 * Declares panorama server calls. They cover tracking or cancelling a request, reading server
 * states, and creating, reading, listing, replacing and checking account panoramas. They also
 * cover getting upload data, downloading and uploading bytes, getting a migration URI and sending
 * migration updates.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.Panorama;

namespace LicenseClient
{
	public interface IPanoramaClient
	{
		Task<OngoingPanoramaRequest> GetOngoingRequest(PanoramaMetaData metaData);

		Task CancelPanoramaRequest(string requestId);

		/// <summary>
		/// Takes Guid ids, while IPanoramaStateService.GetServerStates takes string ids.
		/// </summary>
		Task<ICollection<PanoramaServerStateData>> GetServerStatesByIds(ICollection<Guid> ids);

		Task<AccountPanoramaUploadData> GetUploadData();

		Task<AccountPanoramaServerStateData> CreateAccountPanorama(AccountPanoramaMetaData metaData);

		Task<AccountPanoramaServerStateData> GetAccountPanorama(Guid id);

		Task<ICollection<AccountPanoramaServerStateData>> GetAllAccountPanoramas(CancellationToken cancellationToken = default);

		Task<byte[]> DownloadPanoramaBytes(string url);

		Task<bool> PanoramaExists(Guid id);

		Task<AccountPanoramaUploadData> GetPanoramaUploadData(Guid id);

		Task<AccountPanoramaServerStateData> ReplaceAccountPanorama(AccountPanoramaReplaceRequest request);

		/// <summary>
		/// The data comes before the URL, the opposite of IPackageService.UploadPackage, and the
		/// token has no default.
		/// </summary>
		Task UploadPanorama(byte[]                             data,
		                                       string                             uploadUrl,
		                                       IProgress<CopyProgress> progress,
		                                       CancellationToken                   cancellationToken);

		/// <summary>
		/// Neither migration call gives its cancellation token a default.
		/// </summary>
		Task<Uri> GetMigrationUri(MigrationRequest     request,
		                                                                  CancellationToken cancellationToken);

		Task UpdateMigration(MigrationUpdateRequest  request,
		                                                                CancellationToken cancellationToken);
	}
}
