namespace Eltador.Cad.CustomObjects;

/// <summary>
/// A light whose distribution is given by an IES profile.
/// </summary>
public sealed record IesLight : Light
{
    public double LuminousIntensity { get; init; }
    public byte[] IesFileContent { get; init; }
    public string FilenameHint { get; init; }
}
