/*
 * Turns a subclass's Overpass query into a request URI for an interpreter endpoint, passing the
 * query as the data parameter.
 */
using System;
using Eltador.Network;

namespace Eltador.SiteContext.OpenStreetMap
{
    public abstract class OverpassUriBuilderBase
    {
        private const string GeofabrikOverpassApiKey = "YOUR_GEOFABRIK_OVERPASS_API_KEY";
        private static readonly string OverpassUri = $"https://overpass.geofabrik.de/{GeofabrikOverpassApiKey}/api/interpreter";

        protected abstract string GetOverpassQuery();

        public Uri GetUri()
        {
            // The query is rebuilt on every call, so builder changes made after one call show up
            // in the next URI.
            var queryString = $"data={GetOverpassQuery()}";
            var uriBuilder = new UriBuilder(OutsideServices.GetAddress(OverpassUri)) { Query = queryString };
            return uriBuilder.Uri;
        }
    }
}
