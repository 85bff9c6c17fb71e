using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Eltador.SiteModels.DataTypes;

namespace Eltador.SiteModels
{
    /// <summary>
    /// Interface that indicates a site model provider.
    /// </summary>
    public interface ISiteModelProvider
    {

        /// <summary>
        /// Gets all site model instances at the specified area.
        /// </summary>
        /// <param name="mapImportConfiguration">
        /// The configuration describing the area and geometry to import.
        /// </param>
        /// <param name="cancellationToken">
        /// A cancellation token that can be used to cancel the work.
        /// </param>
        /// <returns>
        /// A task exposing a list of site model instances that have been obtained from the provider.
        /// </returns>
        Task<List<SiteModelPseudo3dData>> GetSiteModelInstancesAsync(
            MapImportConfiguration mapImportConfiguration,
            CancellationToken cancellationToken = default);
    }
}
