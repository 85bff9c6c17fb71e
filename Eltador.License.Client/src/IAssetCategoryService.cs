/*
 * Declares asynchronous category lookups in both directions, name to Guid and Guid to name, plus a
 * listing of categories as AssetCategoryDto; all three take a CultureInfo and an optional
 * cancellation token.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
	public interface IAssetCategoryService
	{
		Task<Guid> GetCategoryIdByName(string categoryName,
		                                                  CultureInfo culture,
		                                                  CancellationToken cancellationToken = default);

		Task<string> GetCategoryName(Guid categoryId,
		                                                                CultureInfo culture,
		                                                                CancellationToken cancellationToken = default);

		/// <summary>
		/// Takes no name or id, so it returns a full set rather than a filtered one.
		/// </summary>
		Task<System.Collections.Generic.ICollection<AssetCategoryDto>> GetAllCategories(CultureInfo culture,
		                                                                             CancellationToken cancellationToken = default);
	}
}
