/*
 * Reads a document's site location through the wrapped site location API, running the call on the
 * CAD dispatcher for that document.
 */
using System.Threading.Tasks;

using Eltador.Cad.Documents;
using Eltador.Cad.SiteLocations;
using Eltador.Sollavex.Plugin.Api;
using Eltador.Sollavex.Plugin.Dispatching;

namespace Eltador.Sollavex.Plugin
{
    public class SollavexSiteLocations : ICadSiteLocations
    {
        private readonly ICadDispatcher _cadDispatcher;
        private readonly IWrappedSiteLocationApi _siteLocationApi;

        public SollavexSiteLocations(IWrappedSiteLocationApi siteLocationApi, ICadDispatcher cadDispatcher)
        {
            _cadDispatcher = cadDispatcher;
            _siteLocationApi = siteLocationApi;
        }

        /// <summary>
        /// The API call takes no document, so the document only tells the dispatcher which document
        /// to invoke on.
        /// </summary>
        public Task<SiteLocation> GetSiteLocationAsync(ICadDocument document) =>
            _cadDispatcher.InvokeAsync(document, () => _siteLocationApi.GetSiteLocation());
    }
}
