/*
 * Converts a sun direction vector into azimuth and altitude in radians, with azimuth measured
 * relative to true north.
 */
using System;
using GlmSharp;

namespace Eltador.EltadorViews
{
    public static class SunSettingsConverter
    {
        public static AzimuthAndAltitudeSunSettings ConvertToAzimuthAndAltitude(dvec3 sunVector, double trueNorth)
        {
            var altitudeRads = Math.Asin(sunVector.y);
            // For example, vector (1, 0, 0) with trueNorth 0 gives an azimuth of π/2 and an
            // altitude of 0; negative results get 2π added once, and NaN becomes 0.
            var azimuthRads = Math.Atan2(sunVector.x, -sunVector.z) - trueNorth;
            if (azimuthRads < 0)
            {
                azimuthRads += 2 * Math.PI;
            }
            else if (double.IsNaN(azimuthRads))
            {
                azimuthRads = 0;
            }
            return new AzimuthAndAltitudeSunSettings { Altitude = altitudeRads, Azimuth = azimuthRads, };
        }
    }
}
