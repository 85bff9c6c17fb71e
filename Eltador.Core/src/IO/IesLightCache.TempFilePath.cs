using System;
using System.IO;

namespace Eltador.IO
{
    public partial class IesLightCache
    {
        /// <summary>
        /// The cache file of an IES profile in the temporary folder: its original file name (or
        /// the fallback name) with the SHA256 of its content, so equal profiles share one file.
        /// </summary>
        private static string GetIesTempFilePath(byte[] iesData, string iesFileName)
        {
            var fileName = Path.GetFileName(iesFileName ?? string.Empty);
            if (string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(fileName)))
            {
                fileName = FileNameFallback + ".ies";
            }

            byte[] hash;
            lock (Hasher)
            {
                hash = Hasher.ComputeHash(iesData);
            }

            var cacheFileName = Path.GetFileNameWithoutExtension(fileName) + "_" + Convert.ToHexString(hash) + Path.GetExtension(fileName);
            return Path.Combine(Path.GetTempPath(), cacheFileName);
        }
    }
}
