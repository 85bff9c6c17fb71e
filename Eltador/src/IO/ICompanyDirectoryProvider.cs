/*
 * Resolves legacy and current company directories under a parent path, plus a writable directory.
 */
namespace Eltador.IO
{
    public interface ICompanyDirectoryProvider
    {
        string GetLegacyCompanyDirectory(string parentPath);

        string GetCompanyDirectory(string parentPath);

        string GetWritableDirectory();
    }
}
