/*
 * Lists five bitmap encodings numbered 0 to 4, so the default is JPG.
 */
namespace Eltador.Cad.Materials;

public enum BitmapEncoding
{
    JPG,
    PNG,
    BMP,
    GIF,
    TIF,
}
