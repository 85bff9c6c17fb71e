using System.Collections.Generic;
using System.Threading.Tasks;

namespace Eltador.Panorama.Client
{
    /// <summary>
    /// The older panorama service, which names its uploads by string view ids.
    /// </summary>
    public interface ILegacyPanoramaClient
    {
        /// <summary>
        /// The ids are sent as given, so they must already be escaped for use in an address.
        /// </summary>
        Task<IEnumerable<PanoramaServerStateData>> GetPanoramaStatesAsync(ICollection<string> viewIds);
    }
}
