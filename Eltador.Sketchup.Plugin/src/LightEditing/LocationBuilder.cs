/*
 * Builds a solar context from site data by copying latitude, longitude and time zone, converting
 * the north angle from radians to degrees, and taking the time as UTC.
 */
namespace LightEditing
{
	public class LocationBuilder
	{
		public SolarContext BuildSolarContext(SiteData info)
		{
			var location = new GeoLocation
			{
				Latitude = info.Latitude,
				Longitude = info.Longitude,
				NorthAngle = AngleConverter.DegreesFromRadians(info.NorthAngle),
				TimeZone = info.TimeZone
			};

			var position = new SolarContext
			{
				Location = location,
				DateTime = info.Time.UtcDateTime
			};
			return position;
		}
	}
}
