/*
 * Passes company directory lookups through unchanged to CompanyDirectoryProvider. The writable
 * directory is the application root, which in the standalone layout is the parent of the binaries
 * folder.
 */
using Eltador.FileSystem;
using Eltador.IO;

namespace Eltador.Host
{
    public class StandaloneCompanyDirectoryProvider : ICompanyDirectoryProvider
    {
        private readonly IApplicationDirectories _applicationDirectories;
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly CompanyDirectoryProvider _baseCompanyDirectory;
        
        public string GetCompanyDirectory(string parentPath)
        {
           return _baseCompanyDirectory.GetCompanyDirectory(parentPath);
        }
        
        public string GetLegacyCompanyDirectory(string parentPath)
        {
            return _baseCompanyDirectory.GetLegacyCompanyDirectory(parentPath);
        }
        
        /// <summary>
        /// Returns the root path as is, not a company subfolder of it.
        /// </summary>
        public string GetWritableDirectory()
        {
            return _applicationDirectories.RootPath;
        }

        public StandaloneCompanyDirectoryProvider(IApplicationDirectories applicationDirectories, IFileSystemProvider fileSystemProvider, CompanyDirectoryProvider baseCompanyDirectory)
        {
            _applicationDirectories = applicationDirectories;
            _fileSystemProvider = fileSystemProvider;
            _baseCompanyDirectory = baseCompanyDirectory;
        }
    }
}
