/*
 * Abstract camera base; its internal constructor confines subclasses to this assembly.
 */
#nullable disable
namespace Eltador.Cad.Views
{
    public abstract class Camera
    {
        internal Camera() { }
    }
}
