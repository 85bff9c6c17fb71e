// Stands in for GeographicLib's GeodesicData (package not served here): the end points, azimuths (degrees) and
// distance (metres) of one geodesic, as Geodesic.Direct and Geodesic.Inverse return them.
namespace GeographicLib
{
    public class GeodesicData
    {
        public double lat1;
        public double lon1;
        public double azi1;
        public double lat2;
        public double lon2;
        public double azi2;
        public double s12;
    }
}
