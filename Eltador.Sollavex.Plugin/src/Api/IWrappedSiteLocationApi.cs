using Eltador.Cad.SiteLocations;
namespace Eltador.Sollavex.Plugin.Api
{
    public interface IWrappedSiteLocationApi
    {
        /// <summary>
        /// Gets the sitelocation of the current document
        /// </summary>
        SiteLocation GetSiteLocation();
    }
}
