namespace Eltador.Archicad.ArchicadApi.Materials;

/// <summary>
/// Index of a material in the host. The host counts from 1; 0 and below mark a failed read or write.
/// Equal indices of the same kind compare equal.
/// </summary>
public abstract record MaterialIndex
{
    public int Index { get; set; }

    public bool IsValid() => Index > 0;
}
