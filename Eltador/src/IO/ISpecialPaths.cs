/*
 * Exposes the resources and data directory locations as path strings.
 */
namespace Eltador.IO
{
    public interface ISpecialPaths
    {
        string ResourcesDirectory { get; }
        string DataDirectory { get; }
    }
}
