/*
 * Light kind ids. Undefined is 0 and the rest step by 100 from 9200 to 10300. PointLight and
 * SpotLight are aliases of Point and Spot, not extra kinds.
 */
namespace Eltador.Archicad.ArchicadApi;

public enum ModelerLightType
{
    Undefined,

    Direction = 9200,

    Spot = 9300,

    Point = 9400,

    Sun = 9500,

    Eye = 9600,

    Ambient = 9700,

    Camera = 9800,

    PointLight = Point,
    SpotLight = Spot,
    LineLight = 9900,
    AreaLight = 10000,
    CircleLight = 10100,
    IesLight = 10200,
    IesLinearLight = 10300,
}
