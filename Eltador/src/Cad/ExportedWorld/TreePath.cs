/*
 * Ordered ids from the root down to a single leaf.
 */
namespace Eltador.Cad.ExportedWorld
{
    public readonly struct TreePath
    {
        public ExportId[] PathFromRootToLeaf { get; init; }
    }
}
