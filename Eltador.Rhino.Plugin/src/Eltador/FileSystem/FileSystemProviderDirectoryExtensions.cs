namespace Eltador.FileSystem
{
    public static class FileSystemProviderDirectoryExtensions
    {
        /// <summary>
        /// Deletes the directory with its contents; a missing directory is no error.
        /// </summary>
        public static void DeleteDirectoryIfExists(this IFileSystemProvider fileSystemProvider, string path)
        {
            if (fileSystemProvider.DirectoryExists(path))
            {
                fileSystemProvider.DeleteDirectory(path, true);
            }
        }
    }
}
