/*
 * Declares batched asset queries keyed by Guid, which return per-id counts and per-id names as
 * dictionaries, and a single call that opens a stream for a path.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface IAssetLookupService
	{
		Task<Dictionary<System.Guid, int>> GetAssetCounts(ICollection<System.Guid> assetIds,
		                                                                                 CancellationToken cancellationToken = default);

		Task<Dictionary<System.Guid, string>> GetAssetNames(ICollection<System.Guid> assetIds,
		                                                                                    CancellationToken cancellationToken = default);

		/// <summary>
		/// Unlike the two batch calls, this one takes a path string, not asset ids.
		/// </summary>
		Task<System.IO.Stream> OpenFileStream(string        path,
                                                               CancellationToken cancellationToken = default);
	}
}
