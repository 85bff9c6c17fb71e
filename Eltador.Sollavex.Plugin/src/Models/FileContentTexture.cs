using Eltador.Cad.Materials;

namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An encoded image file held in memory.
    /// </summary>
    public class FileContentTexture : IWriteTexture, IExportTexture
    {
        public byte[] Content { get; set; }

        public BitmapEncoding Encoding { get; set; }

        public string FilenameHint { get; set; }
    }
}
