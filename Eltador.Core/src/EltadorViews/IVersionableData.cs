/*
 * Read-only string name and integer version for data that carries both.
 */
namespace Eltador.EltadorViews
{
    public interface IVersionableData
    {
        string TypeName { get; }

        int Version { get; }
    }
}
