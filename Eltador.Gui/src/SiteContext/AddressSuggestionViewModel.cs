/*
 * Pairs a display string with the GeoLocationAddress it represents; both are init-only.
 */
using Eltador.SiteContext;

namespace Eltador.Gui.SiteContext
{
    public class AddressSuggestionViewModel
    {
        public string DisplayName { get; init; }

        public GeoLocationAddress GeoLocationAddress { get; init; }
    }
}
