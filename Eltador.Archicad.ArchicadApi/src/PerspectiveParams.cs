/*
 * Perspective settings stored inside ProjectionInfoParams, including embedded sun settings and
 * camera and target coordinates. The flag uses the Bool type from Eltador.Marshaling.
 */
using Eltador.Marshaling;

namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct PerspectiveParams
{
    public double azimuth;
    public SunAngleSettings sunAngSets;
    public double viewCone;
    public double rollAngle;
    public double distance;
    public double cameraZ;
    public double targetZ;
    public Bool isTwoPointPersp;
    public API_Coord pos;
    public API_Coord target;
}
