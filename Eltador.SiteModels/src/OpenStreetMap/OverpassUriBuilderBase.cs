/*
 * Serves as the base for Overpass URI builders: subclasses supply the query text, and GetUri
 * prefixes it with "data=" and sets it as the query string of a fixed interpreter endpoint.
 */
using System;

namespace Eltador.SiteModels.OpenStreetMap
{
    public abstract class OverpassUriBuilderBase
    {
        private const string OverpassApiKey = "YOUR_OVERPASS_API_KEY";
        protected abstract string GetOverpassQuery();

        protected OverpassUriBuilderBase()
        {

        }

        private static readonly string OverpassRoot = "https://lz4.overpass-api.de/api/interpreter";

        public Uri GetUri()
        {
            string query = "data=" + GetOverpassQuery();
            var uri = new UriBuilder(OverpassRoot) { Query = query }.Uri;

            return uri;
        }
    }
}
