/*
 * Lists three asset states with explicit values, so reordering members cannot change their
 * numbers.
 */
namespace Eltador.AssetManagement
{
    public enum AssetState
    {
        Draft = 0,
        Production = 1,
        Deprecated = 2
    }
}
