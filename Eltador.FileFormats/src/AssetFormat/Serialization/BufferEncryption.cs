/*
 * Buffer encryption modes whose numeric values are set explicitly.
 */
namespace Eltador.FileFormats.AssetFormat.Serialization;

public enum BufferEncryption
{
    None = 0,
    Aes128 = 1,
}
