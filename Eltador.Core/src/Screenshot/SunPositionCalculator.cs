using Eltador.Renderer;
using GlmSharp;
using System;

namespace Eltador.Screenshot
{
	/// <summary>
	/// Provides methods to calculate sun positions.
	/// </summary>
	public class SunPositionCalculator
	{
		private const double twopi = 2 * Math.PI;

		/// <summary>
		/// Calculate a graphics engine rotation matrix that orients the sun
		/// towards the azimuth and altitude angles given by a
		/// sun position calculation algorithm.
		/// </summary>
		/// <param name="azimuth">Azimuth angle in radians.</param>
		/// <param name="altitude">Altitude angle in radians.</param>
		/// <returns>A rotation matrix that can be used to orient the sun.</returns>
		public dmat3 SunRotationFromAzimuthAltitude(double azimuth, double altitude)
		{
			// The azimuth angle increases towards the west (clockwise when viewed
			// from above), the rotation matrix follows counter-clockwise rotation
			// (standard mathematical direction).

			dmat4 yaw = dmat4.RotateZ(-(float)azimuth);
			// Subtracting 90 degrees tilts the default sun direction so altitude 0 lies on the
			// horizon and 90 degrees points straight up.
			dmat4 pitch = dmat4.RotateX((float)(altitude - Calculator.DegreeToRadian(90)));
			return new dmat3(yaw * pitch);
		}

		private double FNday(int year, int month, int day, double universalTime)
		{
			// Day count relative to the start of 2000, with integer division intended;
			// universalTime is folded in as a fraction of a day, e.g. 12 h adds 0.5.
			return -7 * (year + (month + 9) / 12) / 4 + 275 * month / 9 + day + year * 367 - 730530 + universalTime / 24.0;
		}

		/// <summary>
		/// Wraps an angle into [0, 2π); the cast truncates toward zero, so negative input ends up
		/// negative and is shifted up by 2π.
		/// </summary>
		private double FNrange(double x)
		{
			double b = x / twopi;
			double a = twopi * (b - (long)b);
			if (a < 0)
				a = twopi + a;
			return a;
		}

		private double FNsun(double d, ref double L, ref double g, ref double RA, ref double delta)
		{
			// Orbital elements are linear in the day number d: obliquity, perihelion longitude w,
			// eccentricity e and mean anomaly M, all in degrees.
			double oblecl = Calculator.DegreeToRadian(23.4393) - Calculator.DegreeToRadian(d * 3.563E-7);
			double w = 282.9404 + 4.70935E-5 * d;
			double e = 0.016709 - 1.151E-9 * d;
			double M = 356.0470 + (0.9856002585 * d);
			L = FNrange(Calculator.DegreeToRadian(w) + Calculator.DegreeToRadian(M));
			g = FNrange(Calculator.DegreeToRadian(M));
			// One step of Kepler's equation approximation for the eccentric anomaly, adequate
			// because e is about 0.0167.
			double E = M + Calculator.RadianToDegree(e * Math.Sin(g) * (1.0 + e * Math.Cos(g)));
			E = Calculator.RadianToDegree(FNrange(Calculator.DegreeToRadian(E)));
			double x = Math.Cos(Calculator.DegreeToRadian(E)) - e;
			double y = Math.Sin(Calculator.DegreeToRadian(E)) * Math.Sqrt(1.0 - e * e);
			double r = Math.Sqrt(x * x + y * y);
			double v = Calculator.RadianToDegree(Math.Atan2(y, x));
			double lonsun = v + w;
			// Only one 360 is subtracted; with w below 283 and v at most 180 the sum stays below
			// 720.
			lonsun -= (lonsun > 360) ? 360 : 0;
			x = r * Math.Cos(Calculator.DegreeToRadian(lonsun));
			y = r * Math.Sin(Calculator.DegreeToRadian(lonsun));
			double xequat = y * Math.Cos(oblecl);
			double yequat = y * Math.Sin(oblecl);
			delta = Math.Atan2(yequat, Math.Sqrt(x * x + xequat * xequat));
			RA = Calculator.RadianToDegree(Math.Atan2(xequat, x));
			// The return value is an ecliptic longitude including the equation-of-centre terms;
			// callers here use only the ref outputs.
			return FNrange(L + Calculator.DegreeToRadian(1.915 * Math.Sin(g) + 0.020 * Math.Sin(2 * g)));
		}

		/// <summary>
		/// Method to compute the vector indicating the direction from the observer
		/// to the sun.
		/// </summary>
		/// <param name="year">local year of the position to calculate</param>
		/// <param name="month">local month of the position to calculate</param>
		/// <param name="day">local day of the position to calculate</param>
		/// <param name="hour">local clock hour of the position to calculate</param>
		/// <param name="longitude">
		/// longitude of the point on a geographical coordinate system defined by
		/// the North pole and the meridian of Greenwich (=0)
		/// </param>
		/// <param name="latitude">Latitude of the position.</param>
		/// <returns>
		/// Returns a real vector oriented towards the sun; by definition, north
		/// is on the positive Y axis, east the positive X axis and up the
		/// positive Z axis. All returned vectors are normalized.
		/// </returns>
		public dvec3 CalculateSunVec(double timeZone, int year, int month, int day, double hour, double longitude, double latitude, double trueNorthOffset)
		{
			// Converts local clock time to UT; results below 0 or at least 24 are still valid
			// because FNday treats hours as a day fraction.
			double universalHour = hour % 24.0 - timeZone;
			double dayNumber = FNday(year, month, day, universalHour);
			double L = 0, g = 0, RA = 0, delta = 0;
			FNsun(dayNumber, ref L, ref g, ref RA, ref delta);
			// Local sidereal time in hours: sun mean longitude over 15 gives hours, plus 12, plus
			// UT, plus longitude over 15, east positive.
			double localMeanTime = (Calculator.RadianToDegree(L)) / 15.0 + 12.0 + universalHour + longitude / 15.0;
			double localMeanSiderealTime = (15.0 * localMeanTime) - RA;
			localMeanSiderealTime = FNrange(Calculator.DegreeToRadian(localMeanSiderealTime));
			var alpha = Math.Cos(localMeanSiderealTime) * Math.Cos(delta);
			var beta = Math.Sin(localMeanSiderealTime) * Math.Cos(delta);
			var gamma = Math.Sin(delta);
			// Rotates the hour-angle and declination direction into the local frame by latitude;
			// trueNorthOffset is not applied here.
			return new dvec3(-beta, alpha * Math.Cos(Calculator.DegreeToRadian(latitude))
						+ gamma * Math.Sin(Calculator.DegreeToRadian(latitude)),
						 alpha * Math.Sin(Calculator.DegreeToRadian(latitude))
						 - gamma * Math.Cos(Calculator.DegreeToRadian(latitude)));
		}
	}
}
