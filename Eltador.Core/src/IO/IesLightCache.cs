using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Eltador.FileSystem;

namespace Eltador.IO
{
    public partial class IesLightCache
    {
        /// <summary>
        /// One shared SHA256 instance; it keeps internal state, so concurrent hashing on it needs
        /// care.
        /// </summary>
        private static readonly SHA256 Hasher = SHA256.Create();
        internal const string FileNameFallback = "IesProfile";

        private readonly ILogger _logger;
        private readonly IFileSystemProvider _fileSystemProvider;
        /// <summary>
        /// Remembers files written by this instance so each cache file is written once per run;
        /// guarded by its own lock.
        /// </summary>
        private readonly HashSet<string> _writtenIesFiles = new HashSet<string>();

        public IesLightCache(ILogger logger, IFileSystemProvider fileSystemProvider)
        {
            _logger = logger;
            _fileSystemProvider = fileSystemProvider;
        }

        /// <summary>
        /// Writes the .ies data to a file in the temporary IES file cache, if not already existing.
        /// </summary>
        /// <param name="iesData">The IES light profile data.</param>
        /// <param name="iesFileName">
        /// The original file name of the IES light profile.
        /// 
        /// Note: Only the file name is used. Any path in this parameter is being removed, as the original source may reside in a protected location.
        /// </param>
        /// <returns>Path of the file in the IES file cache.</returns>
        public string WriteIesProfileToTemp(byte[] iesData, string iesFileName)
        {
            var cachePath = GetIesTempFilePath(iesData, iesFileName);

            CreateFileIfNotExist(iesData, cachePath);

            return cachePath;
        }

        private void CreateFileIfNotExist(byte[] iesData, string path)
        {
            // The write happens under the lock so two threads never write the same file at once.
            lock (_writtenIesFiles)
            {
                if (!_writtenIesFiles.Contains(path))
                {
                    try
                    {
                        _fileSystemProvider.WriteAllBytes(path, iesData);
                        // Recorded only after a successful write, so a failed write is retried on
                        // the next call.
                        _writtenIesFiles.Add(path);
                    }
                    catch (System.Exception ex)
                    {
                        // Write failures are logged as warnings and the cache path is still
                        // returned to the caller.
                        _logger.LogException(ex, $"Exception on writing ies file to '{path}'", LogLevel.Warning);
                    }
                }
            }
        }
    }
}
