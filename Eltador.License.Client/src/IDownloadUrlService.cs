/*
 * Declares two ways to get DownloadUrlResponse collections: with no filter, or for a given set of
 * asset Guids. Both take an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
	public interface IDownloadUrlService
	{
		Task<ICollection<DownloadUrlResponse>> GetAllDownloadUrls(CancellationToken cancellationToken = default);

		Task<ICollection<DownloadUrlResponse>>
		                         GetDownloadUrls(ICollection<System.Guid> assetIds,
		                                                           CancellationToken cancellationToken = default);
	}
}
