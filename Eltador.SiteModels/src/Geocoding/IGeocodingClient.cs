/*
 * Declares a geocoding client with two overloads: a text query yields an array of results, and a
 * point yields one result, each in the requested language.
 */
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;

namespace Eltador.SiteModels.Geocoding {
    public interface IGeocodingClient {
        Task<GeocodingResult[]> GetLocationDataAsync(string query, CultureInfo requestedResponseLanguage, CancellationToken cancellationToken = default);
        Task<GeocodingResult> GetLocationDataAsync(GeocodingPoint point, CultureInfo requestedResponseLanguage, CancellationToken cancellationToken = default);
    }
}
