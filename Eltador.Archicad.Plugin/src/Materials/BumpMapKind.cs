namespace Eltador.Archicad.Plugin.Materials
{
    /// <summary>
    /// The type of a <see cref="Cad.Materials.BumpmapTexture"/>.
    /// </summary>
    public enum BumpMapKind
    {
        /// <summary>
        /// Zero is the default, so a value left unset reads as Undefined.
        /// </summary>
        Undefined = 0,
        Bump,
        Normal,
        Displacement
    }
}
