using System;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// A host sun setting (heliodon) as the plug-in uses it: place and local time; InternalIndex
    /// is the host's own index, which stays the same when the heliodon is edited.
    /// </summary>
    public class SollavexHeliodon
    {
        public required int InternalIndex { get; init; }
        public required string Name { get; init; }
        public required bool Active { get; init; }
        public required DateTimeOffset LocalTime { get; init; }
        public required double Latitude { get; init; }
        public required double Longitude { get; init; }
        public required double NorthAngle { get; init; }
    }
}
