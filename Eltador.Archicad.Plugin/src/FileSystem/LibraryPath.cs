/*
 * Splits a file path into its name without extension and its extension, using System.IO.Path; for
 * example, "tex/wood.jpg" gives "wood" and an extension built from ".jpg".
 */
using System.IO;

namespace Eltador.Archicad.Plugin.FileSystem;

public class LibraryPath
{
    public FileExtension Extension { get; }
    public PathString FilePath { get; }
    public string FileNameWithExtension => $"{FileNameWithoutExtension}{Extension}";
    public string FileNameWithoutExtension { get; }

    public LibraryPath(PathString filePath)
    {
        FilePath = filePath;
        FileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
        Extension = new FileExtension(Path.GetExtension(filePath));
    }
}
