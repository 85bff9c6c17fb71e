/*
 * Holds the heliodon values read from native memory as init-only properties, and passes them on as
 * a RawHeliodon.
 */
using GlmSharp;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Geolocation
{
    /// <summary>
    /// A heliodon as the host reports it, copied out of native memory by SollavexHeliodonMarshaler.
    /// </summary>
    public class SollavexHeliodonMarshalingData
    {
        public int Id { get; init; }
        public string Name { get; init; }
        public bool IsActive { get; init; }
        public int Month { get; init; }
        public int Day { get; init; }
        public string Time { get; init; }
        public bool IsDaylightSavings { get; init; }
        public double Latitude { get; init; }
        public bool IsNorth { get; init; }
        public double Longitude { get; init; }
        public bool IsEast { get; init; }
        public dmat4 NorthAngle { get; init; }
        public string TimeZone { get; init; }

        /// <summary>
        /// Passes every property unchanged and in declaration order as positional arguments, so
        /// this order must follow the RawHeliodon constructor's parameter order.
        /// </summary>
        public RawHeliodon ToRawHeliodon() =>
            new(Id, Name, IsActive, Month, Day, Time, IsDaylightSavings, Latitude, IsNorth, Longitude, IsEast, NorthAngle, TimeZone);
    }
}
