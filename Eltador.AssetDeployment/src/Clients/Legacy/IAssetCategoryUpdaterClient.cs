/*
 * Contract for uploading category names, either one at a time or in bulk, with identifiers
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.AssetDeployment.Clients.Legacy;

public interface IAssetCategoryUpdaterClient
{
    Task<Guid> UploadCategoryAsync(string categoryName);

    Task<List<Tuple<Guid, string>>> UploadCategoriesAsync(IEnumerable<string> categoryNames);
}
