/*
 * Implements the site-model provider interface by building a new OpenStreetmapProvider for each
 * request, from the stored HTTP provider, the logger and the given import configuration, and
 * returning that provider's task.
 */
using Eltador.SiteModels.DataTypes;
using Support;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.SiteModels.OpenStreetMap
{
  public class InstancedSiteModelProvider : ISiteModelProvider
  {
    private readonly HttpDataProvider _httpProvider;
    private readonly ILogger _logger;

    public InstancedSiteModelProvider(HttpDataProvider httpProvider, ILogger logger)
    {
      _httpProvider = httpProvider;
      _logger = logger;
    }

    /// <summary>
    /// Since a provider is built per call, no state from one import configuration is kept for the
    /// next.
    /// </summary>
    public Task<List<SiteModelPseudo3dData>> GetSiteModelInstancesAsync(MapImportConfiguration mapImportConfiguration, CancellationToken cancellationToken = default(CancellationToken))
    {
      return new OpenStreetmapProvider(_httpProvider, mapImportConfiguration, _logger)
        .GetSiteModelInstancesAsync(cancellationToken);
    }
  }
}
