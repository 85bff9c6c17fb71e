/*
 * Declares conversions between tag names and tag Guids in both directions, and a culture-specific
 * dictionary of tags keyed by Guid.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace LicenseClient
{
	public interface IAssetTagService
	{
		/// <summary>
		/// Takes and returns collections, so a batch of names resolves in one call; both directions
		/// also take a culture.
		/// </summary>
		Task<ICollection<Guid>> ResolveAssetTagIds(ICollection<string> tagNames,
		                                                          CultureInfo culture,
		                                                          CancellationToken cancellationToken = default);

		Task<ICollection<string>> ResolveAssetTagNames(ICollection<Guid> tagIds,
		                                                            CultureInfo culture,
		                                                            CancellationToken cancellationToken = default);

		Task<IDictionary<Guid, Eltador.AssetManagement.AssetTagDto>> GetAssetTagDictionary(CultureInfo culture,
		                                                                                CancellationToken cancellationToken = default);
	}
}
