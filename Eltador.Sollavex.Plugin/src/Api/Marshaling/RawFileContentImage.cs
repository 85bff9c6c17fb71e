using System;
using System.Runtime.InteropServices;
using Eltador.Cad.Materials;
using Eltador.Sollavex.Plugin.Models;

namespace Eltador.Sollavex.Plugin.Api.Marshaling
{
    /// <summary>
    /// An encoded image file in unmanaged memory. Built from a texture it owns a copy of the bytes,
    /// which Free releases once the host call has returned; a default value means no image.
    /// </summary>
    public readonly struct RawFileContentImage
    {
        public readonly IntPtr Data;
        public readonly int Size;
        public readonly BitmapEncoding Encoding;

        public RawFileContentImage(FileContentTexture texture)
        {
            if (texture?.Content == null || texture.Content.Length == 0)
            {
                Data = IntPtr.Zero;
                Size = 0;
                Encoding = default;
                return;
            }

            Size = texture.Content.Length;
            Encoding = texture.Encoding;
            Data = Marshal.AllocHGlobal(Size);
            Marshal.Copy(texture.Content, 0, Data, Size);
        }

        public bool IsEmpty => Data == IntPtr.Zero || Size <= 0;

        public FileContentTexture Unmarshal(string fileNameHint)
        {
            if (IsEmpty)
            {
                return null;
            }

            var content = new byte[Size];
            Marshal.Copy(Data, content, 0, Size);
            return new FileContentTexture { Content = content, Encoding = Encoding, FilenameHint = fileNameHint };
        }

        public void Free()
        {
            if (Data != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(Data);
            }
        }
    }
}
