/*
 * Looks up an IES light profile by name, giving its bytes and file path.
 */
namespace Eltador.Archicad.Plugin.FileSystem;

public interface IIesFileLocatorSession
{
    bool TryGetIesFileContent(string iesProfileName, out byte[] iesFileContent, out string iesFilePath);
}
