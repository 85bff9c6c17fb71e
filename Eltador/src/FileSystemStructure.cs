/*
 * Tells a development build's file layout apart from an installed one.
 */
namespace Eltador
{
    public enum FileSystemStructure
    {
        DevBuild,

        InstalledEltador
    }
}
