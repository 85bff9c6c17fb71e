using System;
using System.IO;
using System.Threading.Tasks;
using Eltador.CustomAssetEditor.Settings;
using Eltador.FileSystem;

namespace Eltador.CustomAssetEditor
{
    /// <summary>
    /// Locks asset projects and the whole project directory against other editor sessions through lock files
    /// held open exclusively: "&lt;project file&gt;.lock" beside a project and "directory.lock" in the project
    /// directory. Disposing a returned lock closes and deletes its file.
    /// </summary>
    public class ProjectDirectoryLockFactory
    {
        private const string DirectoryLockFileName = "directory.lock";
        private const string ProjectLockExtension = ".lock";
        private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(100);

        private readonly ISettingsManager _settingsManager;
        private readonly IFileSystemProvider _fileSystemProvider;
        private int _localDirectoryLocks;

        public ProjectDirectoryLockFactory(ISettingsManager settingsManager, IFileSystemProvider fileSystemProvider)
        {
            _settingsManager = settingsManager;
            _fileSystemProvider = fileSystemProvider;
        }

        /// <summary>
        /// True while this session holds the directory lock, so its own writes can be told from other sessions'.
        /// </summary>
        public bool LocalSessionHasLockedProjectDirectory => _localDirectoryLocks > 0;

        private string ProjectDirectory => _settingsManager.Load().ProjectDirectory;

        /// <summary>
        /// Whether any session (this one included) holds the lock of the project at <paramref name="projectFilePath"/>.
        /// </summary>
        public bool IsLocked(string projectFilePath)
        {
            var lockFile = GetProjectLockFile(projectFilePath);
            if (!_fileSystemProvider.Exists(lockFile))
            {
                return false;
            }

            // A lock file left behind by a session that ended without deleting it can be opened, so it locks nothing.
            try
            {
                using (OpenLockFile(lockFile))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// Locks one project, given as a file name in the project directory or as a full path. Fails at once if
        /// another session holds it.
        /// </summary>
        public Task<IDisposable> LockProjectAsync(string projectFile)
        {
            return Task.Run(() => Lock(GetProjectLockFile(projectFile)));
        }

        /// <summary>
        /// Locks the project directory, waiting while another session holds it. This session's own lock is taken again
        /// inside itself (a save under the editor's lock): the file stays held until the outer lock is released.
        /// </summary>
        public async Task<IDisposable> LockProjectDirectoryAsync()
        {
            if (LocalSessionHasLockedProjectDirectory)
            {
                _localDirectoryLocks++;
                return new Releaser(() => _localDirectoryLocks--);
            }

            var lockFile = Path.Combine(ProjectDirectory, DirectoryLockFileName);
            while (true)
            {
                try
                {
                    var directoryLock = Lock(lockFile);
                    _localDirectoryLocks++;
                    return new Releaser(() =>
                    {
                        directoryLock.Dispose();
                        _localDirectoryLocks--;
                    });
                }
                catch (ProjectLockException e) when (e.InnerException is IOException && !(e.InnerException is FileNotFoundException || e.InnerException is DirectoryNotFoundException))
                {
                    await Task.Delay(RetryDelay).ConfigureAwait(false);
                }
            }
        }

        private string GetProjectLockFile(string projectFile)
        {
            return Path.Combine(ProjectDirectory, projectFile) + ProjectLockExtension;
        }

        private IDisposable Lock(string lockFile)
        {
            try
            {
                var stream = OpenLockFile(lockFile);
                return new Releaser(() =>
                {
                    stream.Dispose();
                    // Best effort: another session may already hold the file again.
                    try { _fileSystemProvider.Delete(lockFile); } catch (Exception e) when (e is IOException || e is UnauthorizedAccessException) { }
                });
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new ProjectLockException(e);
            }
        }

        private Stream OpenLockFile(string lockFile)
        {
            // OpenWrite opens without sharing and without truncating.
            return _fileSystemProvider.OpenWrite(lockFile);
        }

        private sealed class Releaser : IDisposable
        {
            private Action _release;

            public Releaser(Action release)
            {
                _release = release;
            }

            public void Dispose()
            {
                _release?.Invoke();
                _release = null;
            }
        }
    }
}
