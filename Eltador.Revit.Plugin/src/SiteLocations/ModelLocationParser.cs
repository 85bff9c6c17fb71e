/*
 * Turns a Revit site location into a GeoLocation with a true-north offset, and derives the model
 * elevation from the document's levels.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Eltador.Cad;
using Eltador.UnitConversion;
using LengthUnitConverter = Eltador.UnitConversion.LengthUnitConverter;

namespace Eltador.Revit.Plugin.SiteLocations
{
	public class ModelLocationParser
	{
		private readonly ILogger _logger;


		public ModelLocationParser(ILogger logger)
		{
			_logger = logger;
		}


		public GeoLocation Parse(SiteLocation siteLocation)
		{
			return new GeoLocation
			{
				Latitude = siteLocation.Latitude,
				Longitude = siteLocation.Longitude,
				NorthAngle = GetTrueNorthAngleOffset(siteLocation.Document.ActiveProjectLocation)
			};
		}

		public float GetTrueNorthAngleOffset(ProjectLocation location)
		{
			// A missing project location, or any error while reading its position, yields 0, so a
			// north angle is always produced.
			if (location == null) return 0;
			try
			{
				return (float)RevitMultiVersion.GetProjectPosition(location, XYZ.Zero).Angle;
			}
			catch (Exception e)
			{
				_logger.LogException(e, "Error reading project position");
				return 0;
			}
		}

		public double GetModelElevation(Document document)
		{
			var levels = new FilteredElementCollector(document)
			           .OfClass(typeof(Level))
			           .ToElements()
			           .OfType<Level>()
			           .ToList();
			// With no levels the elevation is 0. Otherwise the lowest level elevation in feet is
			// converted to meters; for example, levels at -3.28 ft and 10 ft give about -1.0 m.
			if (!levels.Any()) return 0.0;
			// The model elevation is the minimum level elevation.
			return LengthUnitConverter.FootToMeter(levels.Min(l => l.Elevation));
		}
	}
}
