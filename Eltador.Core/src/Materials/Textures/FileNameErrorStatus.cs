/*
 * None = 0 is first, so a default status means no error.
 */
namespace Eltador.Materials.Textures
{
    public enum FileNameErrorStatus
    {
        None,
        FilenameAlreadyExists,
        UnsupportedFormat
    }
}
