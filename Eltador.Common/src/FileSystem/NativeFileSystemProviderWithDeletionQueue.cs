using System;
using System.IO;

namespace Eltador.FileSystem
{
    /// <summary>
    /// The native file system, whose deletions of files or directories that are still in use are
    /// handed to the shared <see cref="IDeletionQueue"/> instead of failing.
    /// </summary>
    public class NativeFileSystemProviderWithDeletionQueue : NativeFileSystemProvider, IFileSystemProvider
    {
        private readonly IDeletionQueue _deletionQueue;

        public NativeFileSystemProviderWithDeletionQueue(ILogger logger, IDeletionQueue deletionQueue)
            : base(logger)
        {
            _deletionQueue = deletionQueue;
        }

        public new void Delete(string filename)
        {
            try
            {
                base.Delete(filename);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                if (!_deletionQueue.AddFileDeletion(filename))
                {
                    throw;
                }
            }
        }

        public new void DeleteDirectory(string path, bool recursive)
        {
            try
            {
                base.DeleteDirectory(path, recursive);
            }
            catch (Exception exception) when (recursive && (exception is IOException || exception is UnauthorizedAccessException))
            {
                if (!_deletionQueue.AddDirectoryDeletion(path))
                {
                    throw;
                }
            }
        }
    }
}
