/*
 * Sun position as azimuth and altitude plus a position option. The date and time are split into
 * ushort parts, and summer time is a single byte.
 */
namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct SunAngleSettings
{
    public double sunAzimuth;
    public double sunAltitude;
    public API_SunAngleSettings_SunPositionOption sunPosOpt;
    public ushort year;
    public ushort month;
    public ushort day;
    public ushort hour;
    public ushort minute;
    public ushort second;
    public byte summerTime;
}
