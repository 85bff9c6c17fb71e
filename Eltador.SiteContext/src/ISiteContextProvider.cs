/*
 * Produces the site context instances for a map import configuration; the cancellation token
 * defaults to CancellationToken.None.
 */
using Eltador.SiteContext.DataTypes;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.SiteContext
{
    public interface ISiteContextProvider
    {
        Task<List<SiteContextPseudo3dData>> GetSiteContextInstancesAsync(MapImportConfiguration mapImportConfiguration, CancellationToken cancellationToken = default);
    }
}
