namespace Eltador.EltadorViews
{
    /// <summary>
    /// A sun direction as azimuth and altitude, both in radians.
    /// </summary>
    public class AzimuthAndAltitudeSunSettings
    {
        public double Azimuth { get; set; }

        public double Altitude { get; set; }
    }
}
