/*
 * Color source that carries no data; only its type tells it apart.
 */
namespace Eltador.Cad.Materials
{
    public sealed class PerObjectColor : ColorSource 
    {}
}
