/*
 * Reads the document sun into SunSettings and returns null when the sun is missing or disabled; a
 * manual azimuth and altitude are added only under manual control.
 */
using System;

namespace Access
{
	public class SunSettingsReader
	{
		
		
		public SunSettingsReader()
		{
		}

		public SunSettings ReadSun(Rhino.RhinoDoc doc)
		{
			Rhino.Render.Sun sun = doc.Lights.Sun;
			if (sun == null || !sun.Enabled)
			{
				return null;
			}

			// The time zone is the local-minus-UTC gap of the sun's time, e.g. 14:00 local against
			// 12:00 UTC gives 2 hours.
			var location = new GeoLocation
			{
				Latitude = sun.Latitude,
				Longitude = sun.Longitude,
				NorthAngle = AngleConverter.ToRadians(90.0 - sun.North),
				TimeZone = (sun.GetDateTime(DateTimeKind.Local) - sun.GetDateTime(DateTimeKind.Utc)).TotalHours
			};

			ManualSunPosition explicitSun;
			if (!sun.ManualControl)
			{
				explicitSun = null;
			}
			else
			{
				explicitSun = new ManualSunPosition();
				explicitSun.Azimuth = AngleConverter.ToRadians(sun.Azimuth);
				explicitSun.Altitude = AngleConverter.ToRadians(sun.Altitude);
			}
			var sunExplicitParams = explicitSun;

			return new SunSettings
			{
				Location = location,
				DateTime = sun.GetDateTime(DateTimeKind.Local),
				ExplicitSun = sunExplicitParams
			};
		}
	}
}
