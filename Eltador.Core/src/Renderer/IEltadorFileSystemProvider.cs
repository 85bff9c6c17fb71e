/*
 * Copies a file of a given SettingsFileType and returns a string.
 */
namespace Eltador.Renderer
{
    public interface IEltadorFileSystemProvider
    {
        string CopyFileToEltador(string filePath, Eltador.EltadorSettings.SettingsFileType fileType);
    }
}
