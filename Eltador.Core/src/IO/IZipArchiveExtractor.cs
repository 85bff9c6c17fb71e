/*
 * Declares extraction of a package stream's whole content into a target directory.
 */
using System.IO;

namespace Eltador.IO
{
    public interface IZipArchiveExtractor
    {
        void ExtractAll(Stream package, string targetDirectory);
    }
}
