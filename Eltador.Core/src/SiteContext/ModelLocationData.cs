/*
 * Holds a model's location and address together with its elevation and north angle.
 */
namespace Eltador.SiteContext
{
    public class ModelLocationData
    {
        public GeoLocationAddress GeoLocationAddress { get; init; }

        public double Elevation { get; init; }

        public double NorthAngle { get; init; }
    }
}
