/*
 * Abstract base for height settings that any class can subclass through its protected constructor.
 */
#nullable disable
namespace Eltador.Cad.Materials
{
    public abstract class HeightSettings
    {
        protected HeightSettings() { }
    }
}
