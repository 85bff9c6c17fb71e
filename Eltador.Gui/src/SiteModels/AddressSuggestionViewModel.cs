/*
 * Holds a geocoded address and the text shown for it, both set only at initialization.
 */
using Eltador.SiteModels.Geocoding;

namespace Eltador.Gui.SiteModels
{
	public class AddressSuggestionViewModel
	{
		public AddressSuggestionViewModel()
		{
		}
		public GeocodingAddress GeoLocationAddress { get; init; }

		public string DisplayName { get; init; }
	}
}
