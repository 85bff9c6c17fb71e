/*
 * Looks up asset tag names and identifiers for a given culture from a remote service through the
 * transport, and caches names per identifier and culture. Name lookups request only the
 * identifiers not yet cached, store the returned pairs, then answer from the cache. Fetching the
 * full tag dictionary also fills the cache. Resolving names to identifiers is not cached and
 * requests the service on every non-empty call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Eltador.AssetManagement;

namespace LicenseClient
{
    public class AssetTagCache : IAssetTagService
    {
        private readonly ClientSettings settings;

        private readonly HttpTransport transport;

        /// <summary>
        /// The key pairs identifier with culture, so one tag caches a separate name per culture;
        /// entries are never removed.
        /// </summary>
        private readonly ConcurrentDictionary<(Guid, CultureInfo), string> nameCache = new ConcurrentDictionary<(Guid, CultureInfo), string>();

        public AssetTagCache(HttpTransport transport, ClientSettings settings)
        {
            this.settings = settings;
            this.transport = transport;
        }

        /// <summary>
        /// Rebuilt from the settings URI on each access, so request URIs follow the current value
        /// of settings.Uri.
        /// </summary>
        private Uri BaseUri => new Uri(settings.Uri, StringTable.GetString(5221));

        public async Task<ICollection<Guid>> ResolveAssetTagIds(ICollection<string> names, CultureInfo culture, CancellationToken cancellationToken = default)
        {
            // Null or empty input returns an empty list without any request.
            if (names == null || !names.Any())
            {
                return new List<Guid>();
            }
            Uri uri = new Uri(BaseUri, string.Format(StringTable.GetString(7996), culture));
            return await transport.PostAsync<ICollection<Guid>>(uri, names, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }

        public async Task<ICollection<string>> ResolveAssetTagNames(ICollection<Guid> ids, CultureInfo culture, CancellationToken cancellationToken = default)
        {
            Predicate<Guid> isMissing = (Guid id) => !nameCache.ContainsKey((id, culture));
            if (ids == null || !ids.Any())
            {
                return new List<string>();
            }
            // For ids {A, B} with A already cached for this culture, only B is posted.
            List<Guid> missingIds = ids.Where((Guid id) => isMissing(id)).ToList();
            if (missingIds.Any())
            {
                Uri uri = new Uri(BaseUri, string.Format(StringTable.GetString(7929), culture));
                ICollection<(Guid, string)> tags = await transport.PostAsync<ICollection<(Guid, string)>>(uri, missingIds, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
                StoreNames(tags, culture);
            }
            // Identifiers still missing after the fetch are dropped, so the result can be shorter
            // than ids and does not line up with it by position.
            return ids
                .Select((Guid id) => nameCache.TryGetValue((id, culture), out var name) ? name : null)
                .Where((string name) => name != null)
                .ToList();
        }

        public async Task<IDictionary<Guid, AssetTagDto>> GetAssetTagDictionary(CultureInfo culture, CancellationToken cancellationToken = default)
        {
            Uri uri = new Uri(BaseUri, string.Format(StringTable.GetString(7878), culture));
            ICollection<(Guid, string)> tags = await transport.GetAsync<ICollection<(Guid, string)>>(uri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            StoreNames(tags, culture);
            // ToDictionary throws if the service returns the same identifier twice.
            IDictionary<Guid, AssetTagDto> result = (from tag in tags
                select new AssetTagDto
                {
                    Name = tag.Item2, 
                    Identifier = tag.Item1
                }).ToDictionary((AssetTagDto dto) => dto.Identifier);
            return result;
        }
        private void StoreNames(IEnumerable<(Guid, string)> tags, CultureInfo culture)
        {
            foreach (var (id, name) in tags)
            {
                // The indexer overwrites, so a later pair for the same identifier and culture
                // replaces the earlier name.
                nameCache[(id, culture)] = name;
            }
        }

    }
}
