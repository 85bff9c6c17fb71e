/*
 * Base for texture loaders that read files through the host API. Subclasses implement
 * TryLoadTextureFile. OnFileRead copies a native buffer into the shared Content field as a managed
 * byte array, for the subclass to pick up afterwards.
 */
using System;
using System.Runtime.InteropServices;
using Eltador.Archicad.ArchicadApi;

namespace Eltador.Archicad.Plugin.FileSystem
{
    public abstract class TextureFileLoaderBase
    {
        protected readonly IHostApi HostApi;
        protected readonly ILogger Logger;

        public class TextureContent
        {
            public byte[] Data { get; }
            public FileTypeDescription Description { get; set; }

            public TextureContent(byte[] data)
            {
                Data = data;
            }
        }

        protected TextureContent Content;
        public abstract bool TryLoadTextureFile(Materials.Textures.TextureKey textureKey, LibraryPath libraryPath, out TextureContent content);

        protected TextureFileLoaderBase(IHostApi hostApi, ILogger logger)
        {
            HostApi = hostApi;
            Logger = logger;
        }

        protected void OnFileRead(System.IntPtr ptr, uint size)
        {
            // Content is reset first, so a failed allocation below leaves it null instead of
            // holding the previous read's result.
            Content = null;
            if (ptr == System.IntPtr.Zero)
            {
                // A null pointer still produces a TextureContent, but with null Data.
                Content = new TextureContent(null);
            }
            else
            {
                try
                {
                    Content = new TextureContent(new byte[size]);
                    // checked throws OverflowException for sizes above int.MaxValue instead of
                    // wrapping. Any exception is logged and not rethrown.
                    Marshal.Copy(ptr, Content.Data, 0, checked((int)size));
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception);
                }
            }
        }
    }
}
