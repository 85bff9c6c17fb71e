namespace Eltador.Archicad.ArchicadApi.Marshaling;

/// <summary>
/// One-byte native flags (GS_OFF / GS_ON): nonzero reads as true, true is written as 1.
/// </summary>
public static class MarshalingExtensions
{
    public static bool ToBool(this sbyte value) => value != 0;

    public static sbyte ToSByte(this bool value) => value ? (sbyte)1 : (sbyte)0;
}
