/*
 * Base for texture sources; its internal constructor confines subclasses to this assembly.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public abstract class TextureSource
    {
        internal TextureSource() {}
    }
}
