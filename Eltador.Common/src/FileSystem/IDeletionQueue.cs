using System;

namespace Eltador.FileSystem
{
    /// <summary>
    /// Deletions are queued and run later by ExecuteQueuedDeletions, not at the time they are
    /// added. A false return means nothing was queued, for example when the path is missing. Being
    /// IDisposable, the queue's owner must dispose it; whether pending entries run on dispose is
    /// left to the implementation.
    /// </summary>
    public interface IDeletionQueue : IDisposable
    {
        /// <summary>
        /// Queues deletion of the specified file.
        /// </summary>
        /// <param name="file"></param>
        /// <returns>True if the deletion was queued successfully, false otherwise (e.g. if the file does not exist).</returns>
        bool AddFileDeletion(string file);

        /// <summary>
        /// Queues recursive deletion of the specified directory.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns>True if the deletion was queued successfully, false otherwise (e.g. if the directory does not exist).</returns>
        bool AddDirectoryDeletion(string directory);

        /// <summary>
        /// Executes any queued deletions if their are next in line to be executed.
        /// </summary>
        void ExecuteQueuedDeletions();
    }
}
