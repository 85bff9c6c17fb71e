using System;
using System.Collections.Generic;
using System.IO;

namespace Eltador.FileSystem
{
    /// <summary>
    /// Keeps files and directories to delete later, in the order they were queued. An entry that
    /// cannot be deleted yet (still in use) stays queued for the next run; disposing the queue runs
    /// it one last time.
    /// </summary>
    public class DeletionQueue : IDeletionQueue
    {
        private readonly IFileSystemProvider _fileSystemProvider;
        private readonly ILogger _logger;
        private readonly List<(string Path, bool IsDirectory)> _queue = new List<(string Path, bool IsDirectory)>();
        private readonly object _lock = new object();

        public DeletionQueue(IFileSystemProvider fileSystemProvider, ILogger logger)
        {
            _fileSystemProvider = fileSystemProvider;
            _logger = logger;
        }

        public bool AddFileDeletion(string file)
        {
            return Add(file, false, _fileSystemProvider.Exists(file));
        }

        public bool AddDirectoryDeletion(string directory)
        {
            return Add(directory, true, _fileSystemProvider.DirectoryExists(directory));
        }

        public void ExecuteQueuedDeletions()
        {
            lock (_lock)
            {
                _queue.RemoveAll(TryDelete);
            }
        }

        public void Dispose()
        {
            ExecuteQueuedDeletions();
        }

        private bool Add(string path, bool isDirectory, bool exists)
        {
            if (!exists)
            {
                return false;
            }

            lock (_lock)
            {
                if (!_queue.Contains((path, isDirectory)))
                {
                    _queue.Add((path, isDirectory));
                }
            }

            return true;
        }

        /// <summary>
        /// True when the entry is gone (deleted now or before), false when it must stay queued.
        /// </summary>
        private bool TryDelete((string Path, bool IsDirectory) entry)
        {
            try
            {
                if (entry.IsDirectory)
                {
                    if (_fileSystemProvider.DirectoryExists(entry.Path))
                    {
                        _fileSystemProvider.DeleteDirectory(entry.Path, true);
                    }
                }
                else if (_fileSystemProvider.Exists(entry.Path))
                {
                    _fileSystemProvider.Delete(entry.Path);
                }

                return true;
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException)
            {
                _logger.LogDebug($"Deletion of {entry.Path} postponed: {exception.Message}");
                return false;
            }
        }
    }
}
