using GlmSharp;

namespace Eltador.Cad.Views;

/// <summary>
/// The view is clipped by one plane: xyz is the direction orthogonal to the plane pointing
/// towards the clipping side, w the distance of the origin to the plane along it.
/// </summary>
public sealed record ExplicitSectionPlane : SectionPlane
{
    public dvec4 SectionPlane { get; init; }
}
