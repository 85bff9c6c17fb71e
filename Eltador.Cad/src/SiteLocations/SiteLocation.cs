namespace Eltador.Cad.SiteLocations
{
    /// <summary>
    /// Represents a site location.
    /// </summary>
    public sealed class SiteLocation
    {
        /// <summary>
        /// Gets the geographical location.
        /// </summary>
        public GeoLocation? GeoLocation { get; init; }
        
        /// <summary>
        /// Gets the elevation in within a CAD file. This is usually a property pulled right out of the file.
        /// </summary>
        public double Elevation { get; init; }
    }
}
