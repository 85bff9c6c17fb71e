namespace Eltador.AssetEditing.Gltf
{
  using System.IO;
  using System.Security.Cryptography;

  /// <summary>
  /// Decrypts glTF buffers that carry the "ENS_buffer" extension. They are encrypted like the asset format's
  /// BufferEncryption.Aes128 buffers: AES-128 in CBC mode with the same key. The extension holds the
  /// initialization vector and the length of the decrypted data.
  /// </summary>
  public static class GltfBufferCryptor
  {
    /// <summary>
    /// The key of BufferEncryption.Aes128 (Eltador.FileFormats.AssetFormat.Serialization.BufferBuilder).
    /// </summary>
    static readonly byte[] AesKey = [0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00];

    /// <summary>
    /// Decrypts a buffer.
    /// </summary>
    /// <param name="iv">Initialization vector stored in the buffer's extension.</param>
    /// <param name="decodedByteLength">Length of the decrypted data; the padding after it is dropped.</param>
    /// <param name="buffer">Encrypted buffer.</param>
    /// <returns>The decrypted buffer.</returns>
    public static byte[] DecryptBuffer(byte[] iv, int decodedByteLength, byte[] buffer)
    {
      using (var aes = Aes.Create())
      {
        aes.Key = AesKey;

        var decrypted = aes.DecryptCbc(buffer, iv, PaddingMode.None);

        if (decodedByteLength < 0 || decodedByteLength > decrypted.Length)
        {
          throw new InvalidDataException($"Incorrect decoded buffer length; expected: {decodedByteLength}, found: {decrypted.Length}");
        }

        return decrypted.AsSpan(0, decodedByteLength).ToArray();
      }
    }
  }
}
