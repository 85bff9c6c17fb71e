using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Geolocation
{
    /// <summary>
    /// Turns a heliodon reported by the host into the plug-in's model; null when its time or
    /// time zone cannot be read.
    /// </summary>
    public static class SollavexHeliodonMapper
    {
        public static SollavexHeliodon? MapHeliodonChange(SollavexHeliodonMarshalingData data)
        {
            if (data == null)
            {
                return null;
            }

            var heliodon = HeliodonParser.Parse(data.ToRawHeliodon());
            if (heliodon == null)
            {
                return null;
            }

            return new SollavexHeliodon
            {
                InternalIndex = heliodon.Id,
                Name = heliodon.Name,
                Active = heliodon.IsActive,
                LocalTime = heliodon.LocalTime,
                Latitude = heliodon.Latitude,
                Longitude = heliodon.Longitude,
                NorthAngle = heliodon.NorthAngle
            };
        }
    }
}
