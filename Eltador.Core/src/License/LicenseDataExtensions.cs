using Eltador.License.Dto;

namespace Eltador.License
{
    public static class LicenseDataExtensions
    {
        /// <summary>
        /// Gets the metadata field or default.
        /// </summary>
        /// <param name="data">The license data.</param>
        /// <param name="metaKey">The meta key.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Either the metadata value or default value.</returns>
        public static string GetMetadataFieldOrDefault(this LicenseData data, string metaKey, string defaultValue = null)
        {
            // Returns the first match for the key; duplicate keys after it are ignored.
            if (data?.Metadata == null)
            {
                return defaultValue;
            }

            foreach (var item in data.Metadata)
            {
                if (item.Key == metaKey)
                {
                    return item.Value;
                }
            }
            
            return defaultValue;
        }
    }
}
