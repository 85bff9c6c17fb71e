namespace Eltador.Archicad.ArchicadApi.Materials;

public enum BumpMapKind
{
    /// <summary>
    /// Undefined is the default value 0.
    /// </summary>
    Undefined,
    Bump,
    Normal,
    Displacement,
}
