/*
 * Geocoding contract. The forward lookup turns a query string into an array of results, and the
 * reverse lookup turns a point into a single result, each in the requested language.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.SiteContext.Geocoding
{
    public interface IGeocodingClient
    {
        Task<GeocodingResult[]> GetLocationDataAsync(
            string query,
            CultureInfo requestedResponseLanguage,
            CancellationToken cancellationToken = default);

        Task<GeocodingResult> GetLocationDataAsync(
            GeocodingPoint point,
            CultureInfo requestedResponseLanguage,
            CancellationToken cancellationToken = default);
    }
}
