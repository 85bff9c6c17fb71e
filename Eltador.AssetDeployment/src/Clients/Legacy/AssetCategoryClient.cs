using System.Collections.Concurrent;
using System.Globalization;
using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Network;
using Newtonsoft.Json;

namespace Eltador.AssetDeployment.Clients.Legacy;

/// <inheritdoc />
public class AssetCategoryClient : IAssetCategoryClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProvider _httpProvider;
    /// <summary>
    /// Keyed by id and language, so the same category can hold a different name per language.
    /// </summary>
    private readonly ConcurrentDictionary<(Guid categoryId, CultureInfo language), string> _nameCache = new();

    public AssetCategoryClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    {
        _endpoint = endpoint;
        _httpProvider = httpProvider;
    }

    /// <summary>
    /// Relative to the endpoint URI, so what this resolves to depends on whether that URI ends with
    /// a slash.
    /// </summary>
    private Uri DatabaseBaseUri => new(_endpoint.Uri, "api/database/");

    private Uri CategoriesBaseUri => new(_endpoint.Uri, "api/categories/");

    /// <inheritdoc />
    public async Task<Guid> ResolveCategoryByNameAsync(
        string categoryName,
        CultureInfo activeLanguage,
        CancellationToken cancellationToken = default)
    {
        // Null, empty and whitespace-only names are all rejected before any cache lookup or
        // request.
        if (string.IsNullOrWhiteSpace(categoryName))
        {
            throw new ArgumentNullException(nameof(categoryName));
        }

        // Lookup if it's already cached
        var cachedId = _nameCache.FirstOrDefault(kvp =>
            kvp.Key.language.Equals(activeLanguage) && kvp.Value == categoryName).Key.categoryId;
        // Guid.Empty means nothing matched the name, so a category whose id is all zeros is never
        // served from the cache.
        if (cachedId != default)
        {
            return cachedId;
        }

        // Resolve via backend, we have to send a list and get a list and use `First`,
        // because the API is not a dictionary API, but lists.
        var uri = new Uri(DatabaseBaseUri, $"request-category-guids/v2?language={activeLanguage}");
        var categories = new List<string>
        {
            categoryName
        };
        var response = await _httpProvider
            .PostJsonAsync<ICollection<Guid>>(uri, categories, cancellationToken)
            .ConfigureAwait(false);
        // One name is sent, so only the first returned id is used; an empty reply makes First
        // throw.
        var result = response.First();

        // Cache it and return
        _nameCache[(result, activeLanguage)] = categoryName;
        return result;
    }

    /// <inheritdoc />
    public async Task<string> ResolveCategoryByIdAsync(
        Guid categoryId,
        CultureInfo activeLanguage,
        CancellationToken cancellationToken = default)
    {
        // Lookup if it's already cached
        if (_nameCache.TryGetValue((categoryId, activeLanguage), out var name))
        {
            return name;
        }

        // Resolve via backend, we have to send a list and get a list and use `First`,
        // because the API is not a dictionary API, but lists.
        var uri = new Uri(DatabaseBaseUri, $"request-category-names/v2?language={activeLanguage}");
        var categoryIds = new List<Guid>
        {
            categoryId
        };
        var response = await _httpProvider
            .PostJsonAsync<ICollection<string>>(uri, categoryIds, cancellationToken)
            .ConfigureAwait(false);
        // Only the first returned name is used; an empty reply makes First throw and nothing is
        // cached.
        var result = response.First();

        // Cache it and return
        _nameCache[(categoryId, activeLanguage)] = result;
        return result;
    }

    /// <inheritdoc />
    public async Task<ICollection<AssetCategoryDto>> GetAllCategoriesAsync(
        CultureInfo activeLanguage,
        CancellationToken cancellationToken = default)
    {
        var uri = new Uri(CategoriesBaseUri, $"?language={activeLanguage}");
        var categories = await _httpProvider
            .GetJsonAsync<ICollection<AssetCategoryDto>>(uri, cancellationToken)
            .ConfigureAwait(false);
        // Fills the name cache for this language, so later id or name lookups can skip the
        // backend.
        UpdateCache(categories.Select(c => (c.Identifier, c.Name)), activeLanguage);
        return categories;
    }

    /// <summary>
    /// Overwrites existing entries for the same id and language and never removes any.
    /// </summary>
    private void UpdateCache(IEnumerable<(Guid categoryId, string categoryName)> categories, CultureInfo activeLanguage)
    {
        foreach (var category in categories)
        {
            var identifier = category.categoryId;
            var name = category.categoryName;
            _nameCache[(identifier, activeLanguage)] = name;
        }
    }
}
