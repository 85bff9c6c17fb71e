/*
 * Describes the bitmap file types the plugin recognises and finds them by extension or by MIME
 * type. Both value records compare their text without regard to case, so lookups in the fixed
 * table match whatever the case of the input.
 */
namespace Eltador.Archicad.Plugin.FileSystem;

public record FileExtension (string Value)
{
    public override string ToString() => Value;

    public static explicit operator FileExtension (string value) => new(value);
    public static implicit operator string (FileExtension extension) => extension.Value;

    /// <summary>
    /// Two values are equal only when both have the same record type and their values match
    /// ignoring case, so ".JPG" equals ".jpg".
    /// </summary>
    public virtual bool Equals (FileExtension? other) => other is not null && (ReferenceEquals(this, other) || (EqualityContract == other.EqualityContract && string.Equals(Value, other.Value, StringComparison.OrdinalIgnoreCase)));
    /// <summary>
    /// Uses the same case-insensitive comparer as Equals, so equal values hash alike.
    /// </summary>
    public override int GetHashCode() => Value == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(Value);
}

public record FileTypeDescription(FileExtension Extension, Mimetype Mimetype, Eltador.Cad.Materials.BitmapEncoding Encoding)
{
    // Note that the type descriptor does not require set extension or mimetype
    // if extension is empty, then the file type is unknown, but the mimetype could be a valid known type
    public bool IsValid() => !string.IsNullOrEmpty(Extension);
}

public class Filetypes
{
    /// <summary>
    /// Only the .png entry carries a MIME type, so a lookup by MIME type can only succeed for
    /// image/png.
    /// </summary>
    private static readonly IReadOnlyList<FileTypeDescription> SupportedFiletypes = new List<FileTypeDescription> {
            new ((FileExtension)".bmp",    null,           Cad.Materials.BitmapEncoding.BMP),
            new ((FileExtension)".jpg",    null,           Cad.Materials.BitmapEncoding.JPG),
            new ((FileExtension)".jpeg",   null,           Cad.Materials.BitmapEncoding.JPG),
            new ((FileExtension)".jpe",   null,           Cad.Materials.BitmapEncoding.JPG),
            new ((FileExtension)".jfif",   null,           Cad.Materials.BitmapEncoding.JPG),
            new ((FileExtension)".gif",    null,           Cad.Materials.BitmapEncoding.GIF),
            new ((FileExtension)".png",   (Mimetype)@"image/png",   Cad.Materials.BitmapEncoding.PNG),
        };

    public static Filetypes Configuration { get; } = new();

    /// <summary>
    /// Returns the first matching entry or null. Several extensions map to the JPG encoding, each
    /// as its own entry.
    /// </summary>
    public FileTypeDescription? this[FileExtension ext] => SupportedFiletypes.FirstOrDefault(f => object.Equals(f.Extension, ext));
    public FileTypeDescription? this[Mimetype mime] => SupportedFiletypes.FirstOrDefault(f => object.Equals(f.Mimetype, mime));

    public bool IsSupported(FileExtension extension) => SupportedFiletypes.Any(f => object.Equals(f.Extension, extension));
}
