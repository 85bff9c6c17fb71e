// Stands in for GeographicLib's Geodesic (package not served here): the direct and inverse geodesic problems on
// an ellipsoid, solved with Vincenty's iterative formulae (sub-millimetre on WGS84 away from antipodal points).
using System;

namespace GeographicLib
{
    public class Geodesic
    {
        private const int MaxIterations = 200;
        private const double Tolerance = 1e-12;

        private readonly double _a;
        private readonly double _f;
        private readonly double _b;

        /// <summary>The WGS84 ellipsoid: equatorial radius 6378137 m, flattening 1/298.257223563.</summary>
        public static Geodesic WGS84 { get; } = new(6378137.0, 1.0 / 298.257223563);

        public Geodesic(double a, double f)
        {
            _a = a;
            _f = f;
            _b = (1 - f) * a;
        }

        /// <summary>
        /// From a start point (degrees), an azimuth (degrees clockwise from north) and a distance (metres) to the end
        /// point.
        /// </summary>
        public GeodesicData Direct(double lat1, double lon1, double azi1, double s12)
        {
            double alpha1 = ToRadians(azi1);
            double sinAlpha1 = Math.Sin(alpha1), cosAlpha1 = Math.Cos(alpha1);
            double tanU1 = (1 - _f) * Math.Tan(ToRadians(lat1));
            double cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1), sinU1 = tanU1 * cosU1;
            double sigma1 = Math.Atan2(tanU1, cosAlpha1);
            double sinAlpha = cosU1 * sinAlpha1;
            double cosSqAlpha = 1 - sinAlpha * sinAlpha;
            var (a, b) = SeriesCoefficients(cosSqAlpha);

            double sigma = s12 / (_b * a);
            double sinSigma = 0, cosSigma = 1, cos2SigmaM = 1;
            for (int i = 0; i < MaxIterations; i++)
            {
                cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
                sinSigma = Math.Sin(sigma);
                cosSigma = Math.Cos(sigma);
                double next = s12 / (_b * a) + DeltaSigma(b, sinSigma, cosSigma, cos2SigmaM);
                bool done = Math.Abs(next - sigma) < Tolerance;
                sigma = next;
                if (done)
                    break;
            }

            sinSigma = Math.Sin(sigma);
            cosSigma = Math.Cos(sigma);
            cos2SigmaM = Math.Cos(2 * sigma1 + sigma);
            double tmp = sinU1 * sinSigma - cosU1 * cosSigma * cosAlpha1;
            double lat2 = Math.Atan2(sinU1 * cosSigma + cosU1 * sinSigma * cosAlpha1,
                                     (1 - _f) * Math.Sqrt(sinAlpha * sinAlpha + tmp * tmp));
            double lambda = Math.Atan2(sinSigma * sinAlpha1, cosU1 * cosSigma - sinU1 * sinSigma * cosAlpha1);
            double c = _f / 16 * cosSqAlpha * (4 + _f * (4 - 3 * cosSqAlpha));
            double l = lambda - (1 - c) * _f * sinAlpha *
                       (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));

            return new GeodesicData
            {
                lat1 = lat1,
                lon1 = lon1,
                azi1 = azi1,
                lat2 = ToDegrees(lat2),
                lon2 = NormalizeLongitude(lon1 + ToDegrees(l)),
                azi2 = ToDegrees(Math.Atan2(sinAlpha, -tmp)),
                s12 = s12
            };
        }

        /// <summary>
        /// From two points (degrees) to the distance between them (metres) and the azimuths (degrees clockwise from
        /// north) at both ends.
        /// </summary>
        public GeodesicData Inverse(double lat1, double lon1, double lat2, double lon2)
        {
            double l = ToRadians(NormalizeLongitude(lon2 - lon1));
            double tanU1 = (1 - _f) * Math.Tan(ToRadians(lat1));
            double cosU1 = 1 / Math.Sqrt(1 + tanU1 * tanU1), sinU1 = tanU1 * cosU1;
            double tanU2 = (1 - _f) * Math.Tan(ToRadians(lat2));
            double cosU2 = 1 / Math.Sqrt(1 + tanU2 * tanU2), sinU2 = tanU2 * cosU2;

            double lambda = l;
            double sinLambda = 0, cosLambda = 1, sinSigma = 0, cosSigma = 1, sigma = 0, cosSqAlpha = 1, cos2SigmaM = 0;
            // Vincenty's iteration can fail to converge for nearly antipodal points. After
            // MaxIterations the last λ is used, with no error or flag. GeographicLib's inverse
            // solution converges for every pair of points.
            for (int i = 0; i < MaxIterations; i++)
            {
                sinLambda = Math.Sin(lambda);
                cosLambda = Math.Cos(lambda);
                double x = cosU2 * sinLambda;
                double y = cosU1 * sinU2 - sinU1 * cosU2 * cosLambda;
                sinSigma = Math.Sqrt(x * x + y * y);
                if (sinSigma == 0)
                    return new GeodesicData { lat1 = lat1, lon1 = lon1, lat2 = lat2, lon2 = lon2 };

                cosSigma = sinU1 * sinU2 + cosU1 * cosU2 * cosLambda;
                sigma = Math.Atan2(sinSigma, cosSigma);
                double sinAlpha = cosU1 * cosU2 * sinLambda / sinSigma;
                cosSqAlpha = 1 - sinAlpha * sinAlpha;
                // On the equator cos²α is 0 and the term drops out.
                cos2SigmaM = cosSqAlpha != 0 ? cosSigma - 2 * sinU1 * sinU2 / cosSqAlpha : 0;
                double c = _f / 16 * cosSqAlpha * (4 + _f * (4 - 3 * cosSqAlpha));
                double next = l + (1 - c) * _f * sinAlpha *
                              (sigma + c * sinSigma * (cos2SigmaM + c * cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM)));
                bool done = Math.Abs(next - lambda) < Tolerance;
                lambda = next;
                if (done)
                    break;
            }

            var (a, b) = SeriesCoefficients(cosSqAlpha);
            double s12 = _b * a * (sigma - DeltaSigma(b, sinSigma, cosSigma, cos2SigmaM));
            double azi1 = Math.Atan2(cosU2 * sinLambda, cosU1 * sinU2 - sinU1 * cosU2 * cosLambda);
            double azi2 = Math.Atan2(cosU1 * sinLambda, -sinU1 * cosU2 + cosU1 * sinU2 * cosLambda);

            return new GeodesicData
            {
                lat1 = lat1,
                lon1 = lon1,
                azi1 = ToDegrees(azi1),
                lat2 = lat2,
                lon2 = lon2,
                azi2 = ToDegrees(azi2),
                s12 = s12
            };
        }

        private (double A, double B) SeriesCoefficients(double cosSqAlpha)
        {
            double uSq = cosSqAlpha * (_a * _a - _b * _b) / (_b * _b);
            double a = 1 + uSq / 16384 * (4096 + uSq * (-768 + uSq * (320 - 175 * uSq)));
            double b = uSq / 1024 * (256 + uSq * (-128 + uSq * (74 - 47 * uSq)));
            return (a, b);
        }

        private static double DeltaSigma(double b, double sinSigma, double cosSigma, double cos2SigmaM)
        {
            return b * sinSigma * (cos2SigmaM + b / 4 * (cosSigma * (-1 + 2 * cos2SigmaM * cos2SigmaM) -
                                                        b / 6 * cos2SigmaM * (-3 + 4 * sinSigma * sinSigma) *
                                                        (-3 + 4 * cos2SigmaM * cos2SigmaM)));
        }

        private static double NormalizeLongitude(double degrees)
        {
            degrees = Math.IEEERemainder(degrees, 360);
            return degrees == -180 ? 180 : degrees;
        }

        private static double ToRadians(double degrees) => degrees * Math.PI / 180;

        private static double ToDegrees(double radians) => radians * 180 / Math.PI;
    }
}
