/*
 * Turns Revit site and sun settings into sun positions for rendering, adding the model's true
 * north offset, and computes a sun direction vector.
 */
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.Cad.Views;
using Eltador.Revit.Plugin.RenderingSync.Geometry;
using Eltador.Revit.Plugin.SiteLocations;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Eltador.Revit.Plugin.RenderingSync
{
	public class SunAndLocationParser
	{
		private readonly ModelLocationParser _modelLocationParser;

		public SunAndLocationParser(ModelLocationParser modelLocationParser)
		{
			_modelLocationParser = modelLocationParser;
		}

		/// <summary>
		/// Only the time zone offset carries information; the date and time are DateTime.MinValue.
		/// </summary>
		public SunPosition Parse(SiteLocation siteLocation)
		{
			return new PlaceAndTimeSunPosition
			{
				GeoLocation = _modelLocationParser.Parse(siteLocation),
                LocalTime = new DateTimeOffset(DateTime.MinValue, TimeSpan.FromHours(siteLocation.TimeZone)),
			};
		}

		public SunPosition Parse(SunAndShadowSettings settings)
		{
			if (settings is not null)
			{
				var trueNorthAngle = _modelLocationParser.GetTrueNorthAngleOffset(settings.Document.ActiveProjectLocation);
				if (settings.SunAndShadowType == SunAndShadowType.Lighting)
				{
					return new ExplicitSunPosition
					{
						Azimuth = settings.Azimuth + trueNorthAngle,
						Altitude = settings.Altitude,
					};
				}
				// The frame time is read as UTC and shifted to the zone plus one hour under DST:
				// zone -5 with DST and 16:00 UTC gives 12:00 at -4h.
				return new PlaceAndTimeSunPosition
				{
					GeoLocation = new GeoLocation
					{
						Longitude = settings.Longitude,
						Latitude = settings.Latitude,
						NorthAngle = trueNorthAngle,
					},
					LocalTime = new DateTimeOffset(settings.ActiveFrameTime.Ticks, TimeSpan.Zero).ToOffset(TimeSpan.FromHours(settings.TimeZone + (settings.UsesDST ? 1 : 0))),
				};
			}
			return default;
		}

		public XYZ GetSunDirection(SunAndShadowSettings settings, float trueNorthAngleOffset)
		{
			var dir = XYZ.BasisY;

			var altitude = settings.Altitude;
			dir = Transform.CreateRotation(XYZ.BasisX, altitude).OfVector(dir);

			var azimuth = settings.Azimuth;
			// Negating the azimuth turns clockwise from +Y: altitude 0 and azimuth π/2 give a 3π/2
			// turn, taking +Y to +X.
			azimuth = (2 * Math.PI) - azimuth - trueNorthAngleOffset;

			return Transform.CreateRotation(XYZ.BasisZ, azimuth).OfVector(dir);
        }
    }
}
