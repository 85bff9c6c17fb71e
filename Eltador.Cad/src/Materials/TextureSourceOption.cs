namespace Eltador.Cad.Materials;

/// <summary>
/// Indicates which texture source to prefer.
/// </summary>
public enum TextureSourceOption
{
    /// <summary>
    /// Prefer pixel data texture, but do not use both at once.
    /// </summary>
    Default,
    /// <summary>
    /// Prefer encoded texture, but do not use both at once.
    /// </summary>
    PreferEncodedTexture
}
