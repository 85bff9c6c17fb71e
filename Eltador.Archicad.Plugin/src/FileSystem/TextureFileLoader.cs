/*
 * Loads a texture file and works out its type, first from the path's extension and, failing that,
 * from a header inside the content. TryLoadTextureFile reads the whole file when it exists and
 * passes it to TextureContent, whose Init chooses the description and the bytes to keep.
 */
namespace Eltador.Archicad.Plugin.FileSystem;

public class TextureFileLoader
{
    public class TextureContent
    {
        public byte[] Data { get; }
        public FileTypeDescription Description { get; }

        public TextureContent(PathString path, byte[] data)
        {
            (Description, Data) = Init(path, data);
        }

        /// <summary>
        /// An extension that is missing or not in the table gives no description, which sends
        /// non-null content on to header parsing.
        /// </summary>
        private static (FileTypeDescription? Description, byte[] Data) Init(PathString path, byte[] content)
        {
            FileTypeDescription? description = null;
            var ext = System.IO.Path.GetExtension(path);
            if (!string.IsNullOrEmpty(ext))
                description = Filetypes.Configuration[(FileExtension)ext];

            if (description == null && content != null)
                return ReadFromFileContent(content);

            return (description, content);
        }
    }

    private readonly Eltador.FileSystem.IFileSystemProvider _fileSystem;

    public TextureFileLoader(Eltador.FileSystem.IFileSystemProvider fileSystem)
    {
        _fileSystem = fileSystem;
    }

    public bool TryLoadTextureFile(PathString path, out TextureContent content)
    {
        if(_fileSystem.Exists(path))
        {
            content = new TextureContent(path, _fileSystem.ReadAllBytes(path));
            return true;
        }

        content = null;
        return false;
    }

    /// <summary>
    /// Expects a UTF-8 MIME type ended by a zero byte, followed by the data. For "image/png", a
    /// zero and four bytes, the result is the png entry and those four bytes. With no zero byte, a
    /// zero first byte or an unknown type, the content is returned unchanged with no description.
    /// </summary>
    static (FileTypeDescription? Description, byte[] Data) ReadFromFileContent(byte[] fileContent)
    {
        var position = Array.IndexOf(fileContent, (byte)0);

        if (position <= 0)
            return (null, fileContent);

        var mime = (Mimetype)System.Text.Encoding.UTF8.GetString(fileContent, 0, position);
        var desc = Filetypes.Configuration[mime];
        if (desc == null)
            return (null, fileContent);

        var start  = position + 1;
        var length = fileContent.Length - start;
        var data   = new byte[length];

        Array.Copy(fileContent, start, data, 0, length);

        return (desc, data);
    }
}
