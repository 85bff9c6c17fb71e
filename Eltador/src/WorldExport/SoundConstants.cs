namespace Eltador.WorldExport
{
    public static class SoundConstants
    {
        /// <summary>
        /// Full-volume distance 1.0 lies below zero-volume distance 20.0; keep that order.
        /// </summary>
        public const double VolumeFallback = 90.0;
        // ReSharper disable once InconsistentNaming
        public const double DistanceAtFullVolumeFallback = 1.0;
        // ReSharper disable once InconsistentNaming
        public const double DistanceAtZeroVolumeFallback = 20.0;
    }
}
