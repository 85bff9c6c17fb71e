/*
 * Describes one light: its type, RGB colour, position, direction and up vectors, and three falloff
 * values.
 */
using Eltador.Archicad.ArchicadApi.Materials.Colors;

namespace Eltador.Archicad.ArchicadApi;

[Serializable]
public struct LightParams
{
    public ModelerLightType Type;

    public ApiRgbColor LightRgb;

    public VertexParams Pos;
    public VectorParams Dir;
    public VectorParams Up;

    public double FalloffAngle1;
    public double FalloffAngle2;
    public double AngleFalloff;
}
