/*
 * Finds where the active model sits and what address it has. The coordinates come from the CAD
 * site location of the renderer's current source, converted from radians to degrees, when that
 * source is accessible and has a geolocation. Otherwise, unless the caller turns the fallback off,
 * they come from an IP-based lookup. The chosen point is then reverse-geocoded in the active
 * language and returned with the north angle and elevation as a ModelLocationData.
 */
using Eltador.Cad.SiteLocations;
using Eltador.EltadorSettings.Localization;
using Eltador.Renderer;
using Eltador.SiteContext.Geocoding;
using Eltador.SiteContext.ModelLocation;
using System.Threading.Tasks;

namespace Eltador.SiteContext
{
    public class ModelLocationDataProvider : IModelLocationDataProvider
    {
        private readonly ICadSiteLocations _cadSiteLocationProvider;

        private readonly IPGeoloactionClient _ipGeolocationClient;

        private readonly IGeocodingClient _geocodingClient;

        private readonly IRendererActiveDocumentObserver _rendererActiveDocumentObserver;

        private readonly ILanguagesProvider _languagesProvider;

        public ModelLocationDataProvider(ICadSiteLocations cadSiteLocationProvider, IPGeoloactionClient ipGeoloactionClient, IGeocodingClient geocodingClient, IRendererActiveDocumentObserver rendererActiveDocumentObserver, ILanguagesProvider languagesProvider)
        {
            _cadSiteLocationProvider = cadSiteLocationProvider;
            _ipGeolocationClient = ipGeoloactionClient;
            _geocodingClient = geocodingClient;
            _rendererActiveDocumentObserver = rendererActiveDocumentObserver;
            _languagesProvider = languagesProvider;
        }

        public async Task<ModelLocationData> GetModelLocationDataAsync(bool fallbackToIp = true)
        {
            // Stays null until a site geolocation or the IP lookup supplies a point; north angle
            // and elevation stay at zero when the site data does not provide them.
            GeocodingPoint? geocodingPoint = null;
            double northAngle = 0.0;
            double elevation = 0.0;
            // The CAD site lookup runs only when the source is reported as accessible; otherwise
            // the method goes straight to the IP fallback check.
            if (_rendererActiveDocumentObserver.IsSourceAccessible == true)
            {
                SiteLocation siteLocation = await _cadSiteLocationProvider.GetSiteLocationAsync(_rendererActiveDocumentObserver.Source);
                if (siteLocation?.GeoLocation != null)
                {
                    double latitude = Calculator.RadianToDegree(siteLocation.GeoLocation.Latitude);
                    double longitude = Calculator.RadianToDegree(siteLocation.GeoLocation.Longitude);
                    geocodingPoint = new GeocodingPoint(latitude, longitude);
                    northAngle = siteLocation.GeoLocation.NorthAngle;
                }
                // Elevation is read even when the site has no geolocation, so a point from the IP
                // lookup can still carry the model's elevation.
                elevation = siteLocation?.Elevation ?? 0.0;
            }
            if (!geocodingPoint.HasValue)
            {
                if (!fallbackToIp)
                {
                    // Returning null tells the caller that no site geolocation was found and the
                    // IP fallback was declined.
                    return null;
                }
                IPGeolocationResult iPGeolocationResult = await _ipGeolocationClient.GetGeolocationFromIpAsync();
                // Unlike the CAD path, no radian conversion is applied to the IP result's
                // coordinates.
                geocodingPoint = new GeocodingPoint(iPGeolocationResult.Latitude, iPGeolocationResult.Longitude);
            }
            GeocodingResult geocodingResult = await _geocodingClient.GetLocationDataAsync(geocodingPoint.Value, _languagesProvider.ActiveLanguage);
            return new ModelLocationData
            {
                GeoLocationAddress = new GeoLocationAddress
                {
                    GeoLocation = geocodingPoint.Value,
                    Address = geocodingResult.Address
                },
                NorthAngle = northAngle,
                Elevation = elevation
            };
        }
    }
}
