using System.Linq;
using Eltador.SiteModels.Geocoding;

namespace Eltador.Gui.SiteModels
{
	public static class GeocodingResultParser
	{
		/// <summary>
		/// Builds "postcode town" from the first non-empty of City, Town, Village, e.g. "1234
		/// Springfield"; without a postcode only the town is used.
		/// </summary>
		public static bool TryGetCityData(GeocodingAddress address, out string? cityData)
		{
			cityData = null;

			if (address == null)
			{
				return false;
			}

			// City or town or village
			string? cityOrTown = new string?[] { address.City, address.Town, address.Village }.FirstOrDefault(x => !string.IsNullOrEmpty(x));

			// City or town required for CityData
			if (string.IsNullOrEmpty(cityOrTown))
			{
				cityData = null;
				return false;
			}

			// Postcode added if found
			if (!string.IsNullOrEmpty(address.Postcode))
			{
				cityData = $"{address.Postcode} {cityOrTown}";
			}
			else
			{
				cityData = cityOrTown ?? "";
			}

			return true;
		}
	}
}
