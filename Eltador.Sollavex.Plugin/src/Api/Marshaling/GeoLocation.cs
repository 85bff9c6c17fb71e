/*
 * Site location received in degrees; Unmarshal passes the latitude, longitude and north angle each
 * through Calculator.DegreeToRadian into the CAD GeoLocation model.
 */
namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    public readonly struct GeoLocation
    {
        public readonly double LatitudeDeg;
        public readonly double LongitudeDeg;
        public readonly double NorthAngleDeg;

        /// <summary>
        /// The constructor is internal; outside this assembly, values come from marshaling or
        /// default.
        /// </summary>
        internal GeoLocation(
            double latitudeDeg,
            double longitudeDeg,
            double northAngleDeg)
        {
            LatitudeDeg = latitudeDeg;
            LongitudeDeg = longitudeDeg;
            NorthAngleDeg = northAngleDeg;
        }

        public Cad.GeoLocation Unmarshal()
        {
            return new()
            {
                Latitude = Calculator.DegreeToRadian(LatitudeDeg),
                Longitude = Calculator.DegreeToRadian(LongitudeDeg),
                NorthAngle = Calculator.DegreeToRadian(NorthAngleDeg)
            };
        }
    }
}
