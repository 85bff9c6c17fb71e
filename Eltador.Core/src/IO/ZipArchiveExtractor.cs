using System.IO;
using System.IO.Compression;

namespace Eltador.IO
{
    /// <summary>
    /// Extracts zip packages; existing files are overwritten, and entries that would land outside
    /// the target directory are refused by <see cref="ZipFileExtensions.ExtractToDirectory(ZipArchive, string, bool)"/>.
    /// </summary>
    public class ZipArchiveExtractor : IZipArchiveExtractor
    {
        public void ExtractAll(Stream package, string targetDirectory)
        {
            Directory.CreateDirectory(targetDirectory);
            using var archive = new ZipArchive(package, ZipArchiveMode.Read, leaveOpen: true);
            archive.ExtractToDirectory(targetDirectory, overwriteFiles: true);
        }
    }
}
