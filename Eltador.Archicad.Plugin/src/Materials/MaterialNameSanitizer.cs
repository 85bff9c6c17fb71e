using System.Text;

namespace Eltador.Archicad.Plugin.Materials;

// Handles sanitization of material names.
// Names are truncated to a fixed number of UTF-8 bytes; incomplete trailing characters are dropped.
public static class MaterialNameSanitizer
{
    /// <summary>
    /// Truncates to 246 UTF-8 bytes. A multi-byte character cut at the limit decodes to an empty
    /// string and is dropped, so the result never holds a broken character. Encoding throws if the
    /// name cannot be encoded.
    /// </summary>
    public static string Sanitize(string materialName)
    {
        var decoderFallback = new DecoderReplacementFallback(string.Empty);
        var utf8 = Encoding.GetEncoding("utf-8", EncoderFallback.ExceptionFallback, decoderFallback);
        const int oldMaxMaterialNameLengthInBytes = 246;

        return utf8.GetString((
                from b in utf8.GetBytes(materialName)
                select b).Take(oldMaxMaterialNameLengthInBytes)
            .ToArray());
    }
}
