/*
 * Keeps a lookup from content provider id to banner icon URI. It is filled once from the content
 * provider API and reused until the offline asset settings change. In offline mode no API call is
 * made, and icon URIs are built from the configured offline directory instead. Online,
 * CacheContentProviderIconUrisAsync must run before GetProviderIconUri.
 */
using Eltador.AssetDeployment.Clients;
using Eltador.AssetDeployment.Dtos.ContentProviders;
using Eltador.EltadorSettings;
using static Eltador.EltadorSettings.Setting;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.AssetsModernApi;

public class ContentProviderProvider : IContentProviderProvider
{
    private readonly IContentProviderApiClient _contentProviderApi;
    private readonly SettingsDataProvider _settingsDataProvider;

    /// <summary>
    /// Null means the lookup is not built yet; providers without a banner map to a null Uri.
    /// </summary>
    private Dictionary<Guid, Uri> _cache;

    private bool UseOfflineAssets => _settingsDataProvider.CurrentSettingsData.GetValue<UseOfflineAssets, bool>();

    public ContentProviderProvider(IContentProviderApiClient contentProviderApi,
            SettingsDataProvider settingsDataProvider)
    {
        _contentProviderApi = contentProviderApi;
        _settingsDataProvider = settingsDataProvider;
        _settingsDataProvider.SettingsDataChanged += OnSettingsChanged;
    }

    private void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
    {
        if (e.ChangedSettings.Contains(typeof(OfflineAssetsDirectory)) ||
                e.ChangedSettings.Contains(typeof(UseOfflineAssets)))
        {
            // Only changes to the offline directory or the offline flag reset the cache.
            _cache = null; // reset on settings changed. this will cause new caching on next refresh.
        }
    }

    public async Task<Guid[]> CacheContentProviderIconUrisAsync(CancellationToken cancellationToken = default)
    {
        // cache already built or working with local assets
        if (_cache != null || UseOfflineAssets)
        {
            // In offline mode this is null unless the cache was built before switching to offline.
            return _cache?.Keys.ToArray();
        }

        ICollection<ContentProviderResponse> allProviders =
                await _contentProviderApi.GetAllAsync(cancellationToken).ConfigureAwait(false);

        // add providers that have a banner uri
        IEnumerable<ContentProviderResponse> providersWithBannerUri =
                allProviders.Where(p => p.BannerUrl != null);
        // ToDictionary throws if two providers with banners share a Guid.
        _cache = providersWithBannerUri.ToDictionary(t => t.Guid, t => new Uri(t.BannerUrl));

        // add remaining providers without a banner uri
        foreach (ContentProviderResponse emptyProvider in allProviders.Except(providersWithBannerUri))
        {
            // Providers without a banner are added with a null value so their ids still appear in
            // the returned keys.
            _cache[emptyProvider.Guid] = null;
        }

        return _cache.Keys.ToArray();
    }

    public Uri GetProviderIconUri(Guid providerId)
    {
        // when using offline assets simply calculate the file path corresponding to our predefined structure
        if (UseOfflineAssets)
        {
            // For example, offline directory D and provider P give D/ContentProviders/P; whether
            // the file exists is not checked.
            return new Uri(Path.Combine(
                    _settingsDataProvider.CurrentSettingsData.GetValue<OfflineAssetsDirectory, string>(),
                    "ContentProviders", providerId.ToString()));
        }

        if (_cache == null)
        {
            throw new InvalidOperationException("Content providers have not yet been downloaded.");
        }

        _cache.TryGetValue(providerId, out Uri iconUri);
        // Unknown ids and providers without a banner both yield null.
        return iconUri;
    }
}
