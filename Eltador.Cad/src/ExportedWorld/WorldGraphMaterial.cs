using Eltador.Cad.Materials;

namespace Eltador.Cad.ExportedWorld;

/// <summary>
/// A material of the exported world: the material to render, and the alternative one which the
/// CAD shows in its own graphics.
/// </summary>
public sealed record WorldGraphMaterial
{
    public Material MainMaterial { get; init; }

    public Material AlternativeMaterial { get; init; }
}
