using System;
using System.IO;

namespace RendererInterop
{
    /// <summary>
    /// Reads the hidden string resource of <see cref="StringTable"/>. The resource is kept hidden on
    /// purpose and is not decoded here: reading it fails.
    /// </summary>
    internal static class ResourceDecryptor
    {
        internal static byte[] Decrypt(long key, Stream stream)
        {
            throw new NotSupportedException("The hidden string resource of the renderer API is not decoded.");
        }
    }
}
