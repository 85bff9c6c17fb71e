using Eltador.Cad.SiteLocations;
using Eltador.Sollavex.Plugin.Api.Marshaling;

namespace Eltador.Sollavex.Plugin.Api
{
    /// <summary>
    /// The site location of the current document: the host's geo location (when it has one) and the
    /// lowest elevation of the document.
    /// </summary>
    public class WrappedSiteLocationApi : IWrappedSiteLocationApi
    {
        private readonly IHostApi _hostApi;
        private readonly ICadDispatcher _cadDispatcher;

        public WrappedSiteLocationApi(IHostApi hostApi, ICadDispatcher cadDispatcher)
        {
            _hostApi = hostApi;
            _cadDispatcher = cadDispatcher;
        }

        public SiteLocation GetSiteLocation()
        {
            return _cadDispatcher.Invoke(() =>
            {
                var hasGeoLocation = _hostApi.TryGetGeoLocation(out GeoLocation geoLocation);
                return new SiteLocation
                {
                    GeoLocation = hasGeoLocation ? geoLocation.Unmarshal() : null,
                    Elevation = _hostApi.GetLowestElevation()
                };
            });
        }
    }
}
