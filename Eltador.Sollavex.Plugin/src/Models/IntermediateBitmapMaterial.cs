namespace Eltador.Sollavex.Plugin.Models
{
    /// <summary>
    /// An intermediate material with its raw bitmaps from the host's render queue.
    /// </summary>
    public class IntermediateBitmapMaterial
    {
        public IntermediateMaterial Data { get; set; }

        public BitmapTexture DiffuseTexture { get; set; }

        public BitmapTexture BumpTexture { get; set; }

        public BitmapTexture RoughnessTexture { get; set; }

        public BitmapTexture MaskTexture { get; set; }
    }
}
