using Eltador.Network;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.SiteContext.DataTypes;

namespace Eltador.SiteContext.OpenStreetMap
{
    /// <summary>
    /// Entry point for external services. Provides SiteContext geometry instances for SiteContext geometries supported
    /// in the external 3D DCC.
    /// </summary>
    public class InstancedSiteContextProvider : ISiteContextProvider
    {
        private readonly IHttpProvider _httpProvider;
        private readonly ILogger _logger;

        /// <summary>
        /// This is registered as a single instance and holds only the HTTP provider and logger.
        /// </summary>
        public InstancedSiteContextProvider(IHttpProvider httpProvider, ILogger logger)
        {
            _httpProvider = httpProvider;
            _logger = logger;
        }

        /// <summary>
        /// Loads site context instances for bounding box asynchronously.
        /// </summary>
        /// <param name="mapImportConfiguration">Bounding box, geometry selection and location of the import region.</param>
        /// <param name="cancellationToken">Token to cancel async loading operation.</param>
        public Task<List<SiteContextPseudo3dData>> GetSiteContextInstancesAsync(MapImportConfiguration mapImportConfiguration, CancellationToken cancellationToken = default)
        {
            // Each call builds a new OpenStreetmapProvider for its own configuration, so separate
            // imports never share a provider instance.
            return new OpenStreetmapProvider(_httpProvider, mapImportConfiguration, _logger).GetSiteContextInstancesAsync(cancellationToken);
        }
    }
}
