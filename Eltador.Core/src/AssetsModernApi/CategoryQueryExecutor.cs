/*
 * Fetches asset categories from the category API and downloads each distinct icon URL once, all
 * concurrently. It attaches each icon's content, decoded as UTF-8 text, to the resulting
 * AssetCategory as IconPath.
 */
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Dtos.Categories;
using Eltador.Network;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi;

public class CategoryQueryExecutor : ICategoryQueryExecutor
{
    private readonly ICategoryApiClient _categoryApiClient;
    private readonly IHttpProvider _httpProvider;

    public CategoryQueryExecutor(ICategoryApiClient categoryApiClient, IHttpProvider httpProvider)
    {
        _categoryApiClient = categoryApiClient;
        _httpProvider = httpProvider;
    }

    /// <summary>
    /// A null id list requests all categories, otherwise only the given ids. Categories with a
    /// blank IconUrl get a null IconPath.
    /// </summary>
    public virtual async Task<ICollection<AssetCategory>>
            QueryCategoriesAsync(IEnumerable<Guid> categoryIds, CancellationToken cancellationToken = default)
    {
        ICollection<CategoryResponse> responses =
                await (categoryIds == null
                               ? _categoryApiClient.GetAllAsync(cancellationToken)
                               : _categoryApiClient.GetRangeAsync(categoryIds, cancellationToken)).ConfigureAwait(false);

        Dictionary<string, string>
                iconLookup = await DownloadIconGeometryPathsAsync(responses, cancellationToken).ConfigureAwait(false);

        return responses.Select(r =>
        {
            string iconData = null;
            if (!string.IsNullOrWhiteSpace(r.IconUrl))
            {
                iconLookup.TryGetValue(r.IconUrl, out iconData);
            }

            return new AssetCategory { Guid = r.Guid, IconPath = iconData, Name = r.Name };
        }).ToArray();
    }

    private async Task<Dictionary<string, string>>
            DownloadIconGeometryPathsAsync(ICollection<CategoryResponse> responses, CancellationToken cancellationToken)
    {
        // URLs are deduplicated, so categories that share an icon cause one download.
        List<Task<(string url, byte[] content)>> tasks = new();
        foreach (string iconUrl in responses.Where(r => !string.IsNullOrWhiteSpace(r.IconUrl)).Select(r => r.IconUrl)
                                            .Distinct())
        {
            tasks.Add(DownloadIconGeometryAsync(iconUrl, cancellationToken));
        }

        // The lookup is keyed by URL; if any download throws, Task.WhenAll rethrows and the whole
        // category query fails.
        return (await Task.WhenAll(tasks).ConfigureAwait(false)).ToDictionary(result => result.url,
                result => Encoding.UTF8.GetString(result.content));
    }

    private async Task<(string url, byte[] content)>
            DownloadIconGeometryAsync(string iconUrl, CancellationToken cancellationToken)
    {
        var response = await _httpProvider.GetAsync(new Uri(iconUrl), cancellationToken).ConfigureAwait(false);
        // A non-success HTTP status throws here, before the body is read.
        response.EnsureSuccessStatusCode();
        return (iconUrl, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
    }
}
