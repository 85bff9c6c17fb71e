/*
 * Base for roughness settings; its internal constructor confines subclasses to this assembly.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public abstract class RoughnessSettings
    {
        internal RoughnessSettings() { }
    }
}
