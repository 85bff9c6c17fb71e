/*
 * Tags a dispatch request with its origin, either internal or external.
 */
namespace Eltador.Threading
{
    public enum DispatchSource
    {
        Internal,
        External,
    }
}
