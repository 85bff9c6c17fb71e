/*
 * Resolves asset tag names and identifiers per language by sending JSON requests to a database web
 * service. Lookups from identifier to name go through a per-instance concurrent cache keyed by
 * identifier and language. ResolveTagsByIdAsync requests only identifiers that are not yet cached,
 * and GetAllTagsAsync stores every tag it receives in the same cache. Lookups from name to
 * identifier are not cached, so each non-empty call sends a request.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

using Eltador.AssetDeployment.Dtos.Legacy;
using Eltador.Network;

namespace Eltador.AssetDeployment.Clients.Legacy;

public class AssetTagClient : IAssetTagClient
{
    private readonly IWebServiceEndpoint _endpoint;
    private readonly IHttpProvider        _httpProvider;
    /// <summary>
    /// Keyed by (tag identifier, language) so one tag can hold a different name per language.
    /// UpdateCache is the only writer and only adds or overwrites entries, so nothing is ever
    /// removed.
    /// </summary>
    private readonly ConcurrentDictionary<(Guid, CultureInfo), string> _cache = new();

    public AssetTagClient(IHttpProvider httpProvider, IWebServiceEndpoint endpoint)
    {
        _endpoint     = endpoint;
        _httpProvider = httpProvider;
    }

    /// <summary>
    /// The trailing slash matters: relative URIs such as "request-tags" are then appended below
    /// "database/" instead of replacing that segment.
    /// </summary>
    private Uri DatabaseBaseUri => new(_endpoint.Uri, "api/database/");

    public async Task<ICollection<Guid>> ResolveTagsByNameAsync(ICollection<string> tags, CultureInfo language,CancellationToken cancellationToken = default)
    {
        // Null or empty input returns an empty list without a request.
        if (tags is not { Count: > 0 })
        {
            return new List<Guid>();
        }
        // CultureInfo formats as its name, such as en-GB, and is placed in the query unescaped.
        var requestUri = new Uri(DatabaseBaseUri, $"request-tag-guids/v2?language={language}");
        return await _httpProvider.PostJsonAsync<ICollection<Guid>>(requestUri, tags, cancellationToken).ConfigureAwait(false);
    }
    
    public async Task<ICollection<string>> ResolveTagsByIdAsync(ICollection<Guid> keys, CultureInfo language, CancellationToken cancellationToken = default)
    {
        if (keys is not { Count: > 0 })
        {
            return new List<string>();
        }
        // Only identifiers not yet cached for this language are sent. For example, with keys A, B
        // and C and only A cached, the request body is [B, C].
        var filter = keys
            .Where(tag => !_cache.ContainsKey((tag, language)))
            .ToList();
        if (filter.Any())
        {
            var requestUri = new Uri(DatabaseBaseUri, $"request-tag-names/v2?language={language}");
            var result = await _httpProvider.PostJsonAsync<ICollection<(Guid, string)>>(requestUri, filter, cancellationToken).ConfigureAwait(false);
            // Results go into the cache before the return value is built, because that value is
            // read only from the cache.
            UpdateCache(result, language);
        }
        // Names come out in key order. Identifiers that neither the cache nor the service could
        // resolve are dropped, so the list can be shorter than keys and positions stop matching
        // keys.
        return keys.Select(key => _cache.TryGetValue((key, language), out var tag) ? tag : null).Where(tag => tag is not null).ToList();
    }

    public async Task<IDictionary<Guid, AssetTagDto>> GetAllTagsAsync(CultureInfo language, CancellationToken cancellationToken = default)
    {
        var requestUri = new Uri(DatabaseBaseUri, $"request-tags?language={language}");
        var tags = await _httpProvider.GetJsonAsync<ICollection<(Guid, string)>>(requestUri, cancellationToken).ConfigureAwait(false);
        UpdateCache(tags, language);
        // ToDictionary throws if the service returns the same identifier twice.
        return tags.ToDictionary(c => c.Item1,c => new AssetTagDto{Name = c.Item2, Identifier = c.Item1});
    }

    private void UpdateCache(IEnumerable<(Guid, string)> tags, CultureInfo language)
    {
        foreach (var tag in tags)
        {
            var (guid, name)          = tag;
            _cache[(guid, language)] = name;
        }
    }
}
